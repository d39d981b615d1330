using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Core.Helpers.SmartAssistant.Chat 
{
    [XamlFilePath("SmartAssistant\\Chat\\SmartAssistantResources.xaml")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SmartAssistantResources : ResourceDictionary
    {
        public SmartAssistantResources()
        {
            // Loads the compiled XAML; the merged ColorResources must supply Gray20 and Dark100.
            InitializeComponent();
        }
    }
}
