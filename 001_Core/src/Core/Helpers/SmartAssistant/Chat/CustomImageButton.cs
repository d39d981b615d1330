/*
 * Subclasses the Xamarin.Forms ImageButton without adding any members or behavior.
 */
using Xamarin.Forms;

namespace Core.Helpers.SmartAssistant.Chat
{
    public class CustomImageButton : ImageButton
    {
    }
}
