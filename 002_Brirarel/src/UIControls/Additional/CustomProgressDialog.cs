using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Brirarel.UIControls.Additional
{
	/// <summary>
	/// A titled dialog with a spinner beside its message, shown while an operation runs; the caller
	/// dismisses it when the operation ends.
	/// </summary>
	public class CustomProgressDialog : AppCompatDialog
	{
		private const int PaddingDp = 16;

		private readonly string _title;
		private readonly string _message;

		public CustomProgressDialog(Context context, string title, string message)
			: base(context)
		{
			_title = title;
			_message = message;
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetTitle(_title);

			var padding = (int) TypedValue.ApplyDimension(ComplexUnitType.Dip, PaddingDp, Context.Resources.DisplayMetrics);
			var layout = new LinearLayout(Context) { Orientation = Orientation.Horizontal };
			layout.SetPadding(padding, padding, padding, padding);
			layout.AddView(new ProgressBar(Context));

			var messageView = new TextView(Context) { Text = _message, Gravity = GravityFlags.CenterVertical };
			messageView.SetPadding(padding, 0, 0, 0);
			layout.AddView(messageView);

			SetContentView(layout);
		}
	}
}
