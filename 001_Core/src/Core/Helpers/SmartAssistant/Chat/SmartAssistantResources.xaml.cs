/*
 * Resource dictionary compiled from its XAML at build time; constructing it loads the resources
 * declared in that markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Core.Helpers.SmartAssistant.Chat 
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SmartAssistantResources : ResourceDictionary
    {
        public SmartAssistantResources()
        {
            // Adds the XAML-declared resources to this dictionary; without this call it stays
            // empty.
            InitializeComponent();
        }
    }
}
