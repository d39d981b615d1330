/*
 * Code-behind for a XAML resource dictionary that also exposes a few colors as static fields for
 * use from code.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Core.Helpers.GUI.Styles
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ColorResources : ResourceDictionary
	{
		public ColorResources()
		{
			
			InitializeComponent();

		}
		/// <summary>
		/// FromRgba takes each component from 0 to 1, so alpha 0.5 makes this color half
		/// transparent.
		/// </summary>
		public static Color LightGray50 = Color.FromRgba(0.89, 0.89, 0.9, 0.5);

		public static Color Green100 = Color.FromRgba(0.29, 0.84, 0.39, 1);

		public static Color MediumOrange = Color.FromHex("#f27042");

		public static Color Accent100 = Color.FromHex("#FF6B00");

		public static Color Gray100 = Color.FromHex("#8F92A1");
	}
}
