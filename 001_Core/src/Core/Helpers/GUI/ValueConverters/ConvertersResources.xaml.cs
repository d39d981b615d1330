using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Core.Helpers.GUI.ValueConverters
{
    /// <summary>
    /// The value converters the views look up by key; App merges it into its resources.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConvertersResources : ResourceDictionary
    {
        public ConvertersResources()
        {
            InitializeComponent();
        }
    }
}
