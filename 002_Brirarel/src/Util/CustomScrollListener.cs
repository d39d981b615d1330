using System;
using Android.Support.V7.Widget;

namespace Brirarel.Util
{
	/// <summary>
	/// Turns a RecyclerView's scroll state changes into an event.
	/// </summary>
	public class CustomScrollListener : RecyclerView.OnScrollListener
	{
		public event EventHandler<ScrollStateChangedArgs> ScrollStateChanged;

		public override void OnScrollStateChanged(RecyclerView recyclerView, int newState)
		{
			base.OnScrollStateChanged(recyclerView, newState);
			ScrollStateChanged?.Invoke(this, new ScrollStateChangedArgs(newState));
		}
	}
}
