/*
 * Chooses a chat bubble layout for each list item, by author, attached image and quick actions.
 */
using Xamarin.Forms;
using Core.Helpers.SmartAssistant.Communication;

namespace Core.Helpers.SmartAssistant.Chat{
    public class MessagesTemplateSelector : DataTemplateSelector{
        public DataTemplate AssistantMessageTemplate { get; set; }
        public DataTemplate UserMessageTemplate { get; set; }
        public DataTemplate AssistantMessageWithImageTemplate { get; set; }
        public DataTemplate AssistantQuickCommandsTemplate { get; set; }
        public DataTemplate UserMessageWithImageTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container){
            MessageVm message = item as MessageVm;

            // Non-message items, including null, get the plain user layout.
            if (message == null)
                return UserMessageTemplate;

            if (message.Author == MessageAuthor.User){
                // The object cast makes this a reference null check, bypassing any == overload.
                if ((object)message.AttachedImage != null)
                    return UserMessageWithImageTemplate;

                return UserMessageTemplate;
            }

            // Any non-user author counts as assistant; an image outranks quick actions, so a
            // message with both uses the image layout.
            if ((object)message.AttachedImage != null)
                return AssistantMessageWithImageTemplate;

            if (message.ContainsQuickActions)
                return AssistantQuickCommandsTemplate;

            return AssistantMessageTemplate;
        }
    }
}
