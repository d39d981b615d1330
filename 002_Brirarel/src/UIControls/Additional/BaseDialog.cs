using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Widget;
using Brirarel.UIControls.Adapters;

namespace Brirarel.UIControls.Additional
{
	/// <summary>
	/// A titled dialog listing items in the adapter their list type calls for; picking an item
	/// closes the dialog and hands the item to ListItemClick.
	/// </summary>
	public abstract class BaseDialog : AppCompatDialog
	{
		private readonly string _title;
		private readonly ListAdapter _adapter;

		protected BaseDialog(Activity context, string title, List<ListItem> items, ListViewType listViewType)
			: base(context)
		{
			_title = title;
			_adapter = ListAdapter.CreateListAdapter(context, items, listViewType);
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetTitle(_title);

			var listView = new ListView(Context) { Adapter = _adapter };
			listView.ItemClick += (sender, e) => ListItemClick(_adapter.GetItemAtPosition(e.Position));
			SetContentView(listView);
		}

		/// <summary>
		/// Closes the dialog; subclasses act on the item after calling this.
		/// </summary>
		protected virtual void ListItemClick(ListItem selectedItem)
		{
			Dismiss();
		}
	}
}
