using Xamarin.Forms;

namespace Core.Helpers.SmartAssistant.Model.QuickCommands
{
    /// <summary>
    /// A cell of a chat menu. Command holds the menu entry the cell stands for; the chat runs that
    /// entry when the cell is picked.
    /// </summary>
    public class MenuViewCell : ViewCell
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(
            nameof(Command), typeof(object), typeof(MenuViewCell), null);

        public object Command
        {
            get => GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }
    }
}
