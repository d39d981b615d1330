using System;

namespace Brirarel.Util
{
	/// <summary>
	/// The scroll state a list has moved to (RecyclerView.ScrollStateIdle when it came to rest).
	/// </summary>
	public class ScrollStateChangedArgs : EventArgs
	{
		public ScrollStateChangedArgs(int newScrollState)
		{
			NewScrollState = newScrollState;
		}

		public int NewScrollState { get; }
	}
}
