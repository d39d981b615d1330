// Stands in for Android.Views' menus of Mono.Android: a menu keeps its items as added or inflated
// from the app's menu XML (id, title, checked, visible); a submenu's items join the menu itself. An
// item picked by its id goes to the menu's owner (a popup menu's listener).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;

namespace Android.Views
{
    public interface IMenu : Android.Runtime.IJavaObject
    {
        IMenuItem Add(int groupId, int itemId, int order, string title);
        IMenuItem FindItem(int id);
        IMenuItem GetItem(int index);
        int Size();
        void Clear();
        bool PerformIdentifierAction(int id, int flags);
    }

    public interface IMenuItem : Android.Runtime.IJavaObject
    {
        int ItemId { get; }
        bool IsChecked { get; }
        IMenuItem SetCheckable(bool checkable);
        IMenuItem SetChecked(bool @checked);
        IMenuItem SetTitle(string title);
        IMenuItem SetVisible(bool visible);
    }

    internal sealed class Menu : Java.Lang.Object, IMenu
    {
        private readonly List<Item> _items = new List<Item>();

        public Menu(Context context)
        {
        }

        /// <summary>Where a picked item goes: the owner's listener, which says if it handled it.</summary>
        internal Func<IMenuItem, bool> ItemPicked { get; set; }

        /// <summary>Items stay sorted by order, equal orders in the order they were added.</summary>
        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new Item(itemId, order, title);
            var at = _items.FindIndex(i => i.Order > order);
            if (at < 0) _items.Add(item);
            else _items.Insert(at, item);
            return item;
        }

        public IMenuItem FindItem(int id) => _items.FirstOrDefault(i => i.ItemId == id);

        public IMenuItem GetItem(int index) => _items[index];

        public int Size() => _items.Count;

        public void Clear() => _items.Clear();

        /// <summary>Picks the item with this id as a tap on it does; false when there is none or nobody handles it.</summary>
        public bool PerformIdentifierAction(int id, int flags)
        {
            var item = FindItem(id);
            return item != null && ItemPicked != null && ItemPicked(item);
        }

        private sealed class Item : Java.Lang.Object, IMenuItem
        {
            public Item(int itemId, int order, string title)
            {
                ItemId = itemId;
                Order = order;
                Title = title;
            }

            public int ItemId { get; }
            public int Order { get; }
            public string Title { get; private set; }
            public bool IsChecked { get; private set; }
            public bool IsVisible { get; private set; } = true;

            public IMenuItem SetCheckable(bool checkable) => this;

            public IMenuItem SetChecked(bool @checked)
            {
                IsChecked = @checked;
                return this;
            }

            public IMenuItem SetTitle(string title)
            {
                Title = title;
                return this;
            }

            public IMenuItem SetVisible(bool visible)
            {
                IsVisible = visible;
                return this;
            }
        }
    }

    public class MenuInflater : Java.Lang.Object
    {
        private readonly Context _context;

        public MenuInflater(Context context)
        {
            _context = context;
        }

        /// <summary>Adds the items of res/menu/name.xml, those of groups and submenus included.</summary>
        public void Inflate(int menuRes, IMenu menu)
        {
            var a = ResourceTable.AndroidNs;
            foreach (var item in ResourceTable.Xml(menuRes).Descendants("item"))
            {
                var id = (string)item.Attribute(a + "id");
                var title = (string)item.Attribute(a + "title") ?? string.Empty;
                if (title.StartsWith("@string/"))
                    title = _context.GetString(ResourceTable.IdOf("string", title.Substring(8)));
                var added = menu.Add(0, id == null ? 0 : ResourceTable.IdOf("id", id.Substring(id.IndexOf('/') + 1)),
                    (int?)item.Attribute(a + "orderInCategory") ?? 0, title);
                added.SetCheckable(Flag(item, "checkable", false));
                added.SetChecked(Flag(item, "checked", false));
                added.SetVisible(Flag(item, "visible", true));
            }
        }

        private static bool Flag(XElement item, string name, bool defaultValue) =>
            (bool?)item.Attribute(ResourceTable.AndroidNs + name) ?? defaultValue;
    }
}
