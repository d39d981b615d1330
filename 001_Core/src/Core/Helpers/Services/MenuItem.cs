/*
 * Plain data for one action-sheet entry: an icon, text, optional subtext and two flags.
 */
using Xamarin.Forms;

namespace Core.Helpers.Services
{
	public class MenuItem
	{
		public ImageSource Icon { get; set; }
		public string Text { get; set; }
		public string SubText { get; set; }
		public bool IsSubTextActive { get; set; }
		public bool IsRedirecting { get; set; }
	}
}
