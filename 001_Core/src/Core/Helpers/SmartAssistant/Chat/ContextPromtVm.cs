/*
 * Adapts a CardAction into a view model by copying its text and action type into bound properties,
 * which only the constructor sets.
 */
using Core.Helpers.GUI;
using Core.Helpers.SmartAssistant.Communication.Dto;

namespace Core.Helpers.SmartAssistant.Chat
{
    public class ContextPromtVm : BaseViewModel
    {
        public ContextPromtVm (CardAction cardAction)
        {
            TextMessage = cardAction.Text;
            ActionType = cardAction.Type;
        }

        public string TextMessage
        {
            // Both accessors go through BaseViewModel's property helpers, keyed by this property's
            // expression.
            get => NotifyPropertyGet(() => TextMessage);
            private set => NotifyPropertySet(() => TextMessage, value);
        }

        public ActionType ActionType
        {
            get => NotifyPropertyGet(() => ActionType);
            private set => NotifyPropertySet(() => ActionType, value);
        }
    }
}
