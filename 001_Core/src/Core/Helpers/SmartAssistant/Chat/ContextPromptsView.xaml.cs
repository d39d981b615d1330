/*
 * A Xamarin.Forms view exposes a collection of prompt view models and a skill-selection command as
 * bindable properties, and scrolls its wrapper back to the top whenever a different collection is
 * assigned.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Core.Helpers.SmartAssistant.Chat
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContextPromptsView : ContentView
    {
        /// <summary>
        /// The change callback runs only when a different collection instance is assigned, not when
        /// items are added to or removed from the same collection.
        /// </summary>
        public static readonly BindableProperty ContextPromptsSourceProperty =
            BindableProperty.CreateAttached(
                nameof(ContextPromptsSource),
                typeof(ObservableCollection<ContextPromtVm>),
                typeof(ContextPromptsView),
                null,
                BindingMode.TwoWay,
                propertyChanged: ContextPromptsSourceChanged);

        public static readonly BindableProperty SelectSkillCommandProperty =
            BindableProperty.CreateAttached(nameof(SelectSkillCommand), typeof(ICommand), typeof(ContextPromptsView), null, BindingMode.TwoWay);

        public ContextPromptsView()
        {
            // This must run before the scroll wrapper is used in the change callback.
            InitializeComponent();
        }

        public ObservableCollection<ContextPromtVm> ContextPromptsSource
        {
            get => (ObservableCollection<ContextPromtVm>) GetValue(ContextPromptsSourceProperty);
            set => SetValue(ContextPromptsSourceProperty, value);
        }

        public ICommand SelectSkillCommand
        {
            get => (ICommand) GetValue(SelectSkillCommandProperty);
            set => SetValue(SelectSkillCommandProperty, value);
        }

        /// <summary>
        /// The callback must return void, so it is async void, and any exception from scrolling is
        /// caught and ignored.
        /// </summary>
        private static async void ContextPromptsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            try
            {
                // The scroll goes to (0, 0) with no animation, so a newly assigned list starts at
                // its top.
                if (bindable is ContextPromptsView cpv)
                    await cpv.ContextPromtsScrolledWrapper.ScrollToAsync(0, 0, false);
            }
            catch (Exception)
            {
            }
        }
    }
}
