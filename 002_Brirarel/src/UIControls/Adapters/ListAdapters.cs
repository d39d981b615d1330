/*
 * Holds list entries and binds them to Android list rows. ListItem carries the name, icon,
 * optional description, Guid and type for one row. ListAdapter keeps the caller's list and reuses
 * or inflates a row from the layout its subclass names. It then fills the icon and name, and each
 * subclass adds its own extra: a description text or a spinner icon. CreateListAdapter picks the
 * subclass from a ListViewType. GetItem and GetItemId give back only the position, so callers read
 * the entry itself through GetItemAtPosition.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Activity = Android.App.Activity;

namespace Brirarel.UIControls.Adapters
{
    public class ListItem
    {
        public string Name;
        public int IconId;
        /// <summary>
        /// Guid.Empty unless a Guid-taking constructor sets it; SpinnerListAdapter picks its second
        /// icon from whether Id is still Empty.
        /// </summary>
        public Guid Id = Guid.Empty;

        public int Tag;

        public string Description;

        public ListItemType Type;

        /// <summary>
        /// Each constructor sets only its own fields. Here Type keeps its enum default, Id stays
        /// Guid.Empty and Description is filled only by this overload; Tag is never set by any
        /// constructor.
        /// </summary>
        public ListItem(string name, string description, int iconId)
        {
            Name = name;
            IconId = iconId;
            Description = description;
        }

        public ListItem(string name, int iconId, Guid id)
        {
            Name = name;
            IconId = iconId;
            Id = id;
        }

        public ListItem(string name, int iconId, ListItemType type)
        {
            Type = type;
            Name = name;
            IconId = iconId;
        }

        public ListItem(string name, int iconId, Guid id, ListItemType type)
        {
            Type = type;
            Name = name;
            IconId = iconId;
            Id = id;
        }
    }

    public class BaseListAdapter : ListAdapter
    {
        public BaseListAdapter(Activity context, List<ListItem> items) : base(context, items)
        {
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var itemView = base.GetView(position, convertView, parent);
            // The base call fills icon and name; Description goes into the ItemFrameSimple row's
            // Description view, and a null Description is passed on as is.
            SetItemText(itemView, Items[position].Description, Resource.Id.Description);
            return itemView;
        }

        protected override int GetListItemsResource()
        {
            return Resource.Layout.ItemFrameSimple;
        }
    }

    public abstract class ListAdapter : BaseAdapter
    {
        private readonly Activity _context;
        /// <summary>
        /// The constructor replaces this initial list with the caller's own list, so later adds or
        /// removes by the caller change Count and what GetView reads.
        /// </summary>
        public List<ListItem> Items = new List<ListItem>();

        protected ListAdapter(Activity context, List<ListItem> items)
        {
            _context = context;
            Items = items;
        }

        /// <summary>
        /// Each known ListViewType maps to one subclass and any other value falls back to
        /// BaseListAdapter. For example, Spinner gives ItemFrameSpinner rows with the extra spinner
        /// icon.
        /// </summary>
        public static ListAdapter CreateListAdapter(Activity context, List<ListItem> items,
            ListViewType type)
        {
            switch (type)
            {
                case ListViewType.Servers:
                    return new ServersListAdapter(context, items);
                case ListViewType.Views:
                    return new ViewsListAdapter(context, items);
                case ListViewType.Spinner:
                    return new SpinnerListAdapter(context, items);
                default:
                    return new BaseListAdapter(context, items);
            }
        }

        protected abstract int GetListItemsResource();

        public override int Count => Items.Count;

        /// <summary>
        /// Returns the position, not the ListItem; GetItemAtPosition is the way to reach the entry.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            return position;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public ListItem GetItemAtPosition(int position)
        {
            return Items[position];
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Throws for a position outside 0 to Count - 1.
            var item = Items[position];
            // The icon is set before the name; subclasses call this first and then write their
            // extra text or icon over the same row.
            var itemView = GetItemView(convertView, parent);
            SetItemIcon(itemView, item);
            SetItemText(itemView, item.Name, Resource.Id.Name);
            return itemView;
        }

        /// <summary>
        /// The row must contain a TextView with viewId; otherwise the as-cast gives null and the
        /// call throws.
        /// </summary>
        protected void SetItemText(View itemView, string text, int viewId)
        {
            (itemView.FindViewById(viewId) as TextView).SetText(text, TextView.BufferType.Normal);
        }

        private LinearLayout GetItemView(View convertView, ViewGroup parent)
        {
            // A recycled convertView is reused as is. A new row is inflated with the parent, so it
            // gets fitting layout params, but with attachToRoot false, because the list view adds
            // it itself. The layout's root must be a LinearLayout, or the result is null.
            return (convertView ?? _context.LayoutInflater.Inflate(GetListItemsResource(),
                parent, false)) as LinearLayout;
        }

        private void SetItemIcon(View itemView, ListItem item)
        {
            (itemView.FindViewById(Resource.Id.Icon) as ImageView).SetImageResource(item.IconId);
        }
    }

    public class SpinnerListAdapter : ListAdapter
    {
        public SpinnerListAdapter(Activity context, List<ListItem> items) : base(context, items)
        {
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var itemView = base.GetView(position, convertView, parent);
            SetSpinnerIcon(itemView, Items[position]);
            return itemView;
        }

        protected override int GetListItemsResource()
        {
            return Resource.Layout.ItemFrameSpinner;
        }

        private void SetSpinnerIcon(View itemView, ListItem item)
        {
            // Entries with Id equal to Guid.Empty get flatten, any other Id gets stretch.
            var iconId =  item.Id == Guid.Empty ? Resource.Drawable.flatten : Resource.Drawable.stretch;
            (itemView.FindViewById(Resource.Id.SpinnerIcon) as ImageView).SetImageResource(iconId);
        }
    }

    public class ServersListAdapter : ListAdapter
    {
        public ServersListAdapter(Activity context, List<ListItem> items) : base(context, items)
        {
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var itemView = base.GetView(position, convertView, parent);
            // ItemFrameExtended rows show Description under the name in SubName.
            SetItemText(itemView, Items[position].Description, Resource.Id.SubName);
            return itemView;
        }

        protected override int GetListItemsResource()
        {
            return Resource.Layout.ItemFrameExtended;
        }
    }

    public class ViewsListAdapter : ListAdapter
    {
        public ViewsListAdapter(Activity context, List<ListItem> items) : base(context, items)
        {
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var itemView = base.GetView(position, convertView, parent);
            SetItemText(itemView, Items[position].Description, Resource.Id.SubName);
            return itemView;
        }

        protected override int GetListItemsResource()
        {
            return Resource.Layout.ItemFrameExpandable;
        }
    }

    public class OptionListItem : ListItem
    {
        public readonly Action Click;

        /// <summary>
        /// Click is stored for whoever handles the option; none of the adapters here read it. Type,
        /// Name and IconId are set once more after the base constructor with the same values.
        /// </summary>
        public OptionListItem(string name, int iconId, ListItemType type, Action click) : base(name, iconId, type)
        {
            Type = type;
            Name = name;
            IconId = iconId;
            Click = click;
        }
    }
}
