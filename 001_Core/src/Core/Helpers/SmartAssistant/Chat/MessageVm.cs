using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Core.Helpers.GUI;
using Core.Helpers.SmartAssistant.Communication;
using Xamarin.Forms;

namespace Core.Helpers.SmartAssistant.Chat
{
    /// <summary>
    /// One chat bubble: the text, who wrote it, an attached picture and the quick commands offered
    /// under it. Tapping the picture raises OpeningPhotoFullScreen with this message.
    /// </summary>
    public class MessageVm : BaseViewModel
    {
        public MessageVm()
        {
            OpenPhotoFullScreenCommand = new Command(OpenPhotoFullScreen);
        }

        public event EventHandler<MessageVm> OpeningPhotoFullScreen;

        public ICommand OpenPhotoFullScreenCommand { get; }

        public string Text
        {
            get => NotifyPropertyGet(() => Text);
            set => NotifyPropertySet(() => Text, value);
        }

        public MessageAuthor Author
        {
            get => NotifyPropertyGet(() => Author);
            set => NotifyPropertySet(() => Author, value);
        }

        /// <summary>
        /// Null when the message carries no picture.
        /// </summary>
        public ImageSource AttachedImage
        {
            get => NotifyPropertyGet(() => AttachedImage);
            set => NotifyPropertySet(() => AttachedImage, value);
        }

        /// <summary>
        /// Set when the assistant asks for the microphone after this message has been spoken.
        /// </summary>
        public bool NeedTurnOnSpeechRecognition { get; set; }

        /// <summary>
        /// Null when the message offers no quick commands.
        /// </summary>
        public ObservableCollection<QuickCommandVm> QuickCommands
        {
            get => NotifyPropertyGet(() => QuickCommands);
            set
            {
                NotifyPropertySet(() => QuickCommands, value);
                OnPropertyChanged(nameof(ContainsQuickActions));
            }
        }

        public bool ContainsQuickActions => QuickCommands?.Count > 0;

        /// <summary>
        /// A message without a picture has nothing to open.
        /// </summary>
        private void OpenPhotoFullScreen()
        {
            if (AttachedImage == null)
            {
                return;
            }

            OpeningPhotoFullScreen?.Invoke(this, this);
        }
    }
}
