/*
 * Exposes one localization key as a bindable Value that is translated again on every read; calling
 * ChangeLanguage tells bindings to re-read it.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace Core.Helpers.Localization
{
    public class LocalizationData : INotifyPropertyChanged
    {
        private readonly string _localizationKey;

        public LocalizationData(string key)
        {
            this._localizationKey = key;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public object Value
        {
            get
            {
                return LocalizationManager.Instance.Translate(this._localizationKey);
            }
        }

        public void ChangeLanguage()
        {
            // Without this event, bound views keep showing the old translation.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
        }
    }
}
