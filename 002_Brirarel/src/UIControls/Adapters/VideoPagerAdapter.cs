/*
 * Pages through a fixed list of ready-made views. Each page view doubles as its own key object, so
 * IsViewFromObject compares the view with that key directly.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Support.V4.View;
using Android.Views;

namespace Brirarel.UIControls.Adapters
{
    public class VideoPagerAdapter : PagerAdapter
    {
        public List<View> Pages { get; }

        public override bool IsViewFromObject(View view, Java.Lang.Object objectValue)
        {
            return view.Equals(objectValue);
        }

        public VideoPagerAdapter(List<View> pages)
        {
            Pages = pages;
        }

        public override int Count => Pages.Count;

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object objectValue)
        {
            // Only View keys are removed; other objects are ignored.
            if (objectValue is View view)
            {
                container.RemoveView(view);
            }
        }

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            var view = Pages.ElementAt(position);
            // The page is added to the container and returned as its key.
            container.AddView(view, 0);
            return view;
        }
    }
}
