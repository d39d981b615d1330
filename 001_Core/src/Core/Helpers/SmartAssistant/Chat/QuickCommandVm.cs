/*
 * Holds what one quick command displays and runs: its icon, text, description and command, plus
 * two plain values that are set without going through the base class helpers.
 */
namespace Core.Helpers.SmartAssistant.Chat {
    #region

    using System.Windows.Input;
    using Communication.Dto;
    using GUI;

    #endregion

    public class QuickCommandVm : BaseViewModel {
        /// <summary>
        /// ActionType and YandexMetricaCommand are plain auto-properties, so assigning them calls
        /// no NotifyPropertySet, unlike the members below.
        /// </summary>
        public ActionType ActionType { get; set; }
        public string YandexMetricaCommand { get; set; }
        /// <summary>
        /// No field in this class backs these properties; each get and set goes through the base
        /// class helpers, keyed by the property expression.
        /// </summary>
        public QuickCommandIconType QuickCommandIconType { get => NotifyPropertyGet(() => QuickCommandIconType); set => NotifyPropertySet(() => QuickCommandIconType, value); }

        public string QuickCommandIcon { get => NotifyPropertyGet(() => QuickCommandIcon); set => NotifyPropertySet(() => QuickCommandIcon, value); }

        public ICommand QuickCommand { get => NotifyPropertyGet(() => QuickCommand); set => NotifyPropertySet(() => QuickCommand, value); }

        public string Text { get => NotifyPropertyGet(() => Text); set => NotifyPropertySet(() => Text, value); }

        public string Description { get => NotifyPropertyGet(() => Description); set => NotifyPropertySet(() => Description, value); }
    }
}
