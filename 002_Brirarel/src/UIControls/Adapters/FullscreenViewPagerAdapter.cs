using System.Collections.Generic;
using Android.Support.V4.View;
using Android.Views;
using Brirarel.Views;

namespace Brirarel.UIControls.Adapters
{
	/// <summary>
	/// Pages of the fullscreen pager, one prebuilt player view per camera. Swiping to another camera
	/// is off while the current page is zoomed, so a drag moves the zoomed picture instead.
	/// </summary>
	public class FullscreenViewPagerAdapter : PagerAdapter, IPagingAvailabilityProvider
	{
		private readonly List<VideoPlayerView> _pages;

		public FullscreenViewPagerAdapter(List<VideoPlayerView> pages)
		{
			_pages = pages;
		}

		/// <summary>
		/// The page on show, kept by the pager's owner as pages are selected.
		/// </summary>
		public int CurrentPageIndex { get; set; }

		public override int Count => _pages.Count;

		public bool IsPagingEnabled()
		{
			if (CurrentPageIndex < 0 || CurrentPageIndex >= _pages.Count)
			{
				return true;
			}

			return !_pages[CurrentPageIndex].IsZoomed;
		}

		public override bool IsViewFromObject(View view, Java.Lang.Object objectValue)
		{
			// InstantiateItem gives the page itself as its key object.
			return view == objectValue;
		}

		public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
		{
			var page = _pages[position];
			// A page has one parent at a time, so DestroyItem removes it before it comes back.
			container.AddView(page);
			return page;
		}

		public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object objectValue)
		{
			if (objectValue is View page)
			{
				container.RemoveView(page);
			}
		}
	}
}
