/*
 * Binds one grid card in a RecyclerView and turns its touches into GridClicked events. A tap on
 * the card content raises SelectGrid. A long press, if enabled, or the menu button opens a popup
 * menu. Its items depend on three enable flags, and the chosen item id is mapped to a GridAction.
 * Popup menus are rebuilt on every open, so flag changes take effect the next time the menu is
 * shown.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Core.Helpers.Localization;
using Brirarel.Models;
using PopupMenu = Android.Support.V7.Widget.PopupMenu;

namespace Brirarel.UIControls.ViewHolders
{
    public class GridViewHolder : RecyclerView.ViewHolder
    {
        /// <summary>
        /// Keys match the item ids that ShowPopup gives the choose, edit and delete entries.
        /// </summary>
        private readonly Dictionary<int, GridAction> _actions = new Dictionary<int, GridAction>
        {
            {1, GridAction.SelectGrid}, {2, GridAction.EditGrid}, {3, GridAction.DeleteGrid}
        };

        public event EventHandler<GridClickedEventArgs> GridClicked;

        public TextView GridTitle { get; set; }

        public TextView GridDescription { get; set; }

        public AppCompatImageView GridImage { get; set; }

        public AppCompatImageButton PopupMenuButton { get; set; }

        public CheckBox Checkbox { get; set; }

        /// <summary>
        /// Only the edit entry is off by default. Choose and delete appear unless they are turned
        /// off.
        /// </summary>
        public bool ChooseMenuItemEnabled { get; set; } = true;

        public bool EditMenuItemEnabled { get; set; }

        public bool DeleteMenuItemEnabled { get; set; } = true;

        public GridViewHolder(View itemView, bool isLongClickActionEnabled = true)
            : base(itemView)
        {
            GridTitle = itemView.FindViewById<TextView>(Resource.Id.grid_title);
            GridDescription = itemView.FindViewById<TextView>(Resource.Id.grid_description);
            GridImage = itemView.FindViewById<AppCompatImageView>(Resource.Id.grid_image_view);
            PopupMenuButton = itemView.FindViewById<AppCompatImageButton>(Resource.Id.grid_popup_menu_button);
            var cardviewContent = itemView.FindViewById<LinearLayoutCompat>(Resource.Id.cardview_content);
            Checkbox = itemView.FindViewById<CheckBox>(Resource.Id.grid_checkbox);
            
            // A tap reports itemView as the view. Menu actions report the view the popup was
            // anchored to.
            cardviewContent.Click += (sender, args) =>
            {
                RaiseGridAction(new GridClickedEventArgs(GridAction.SelectGrid, itemView));
            };
            
            if (isLongClickActionEnabled)
                cardviewContent.LongClick += (sender, args) =>
                {
                    ShowPopup(cardviewContent);
                };

            PopupMenuButton.Click += (sender, args) =>
            {
                ShowPopup(PopupMenuButton);
            };
        }

        private void ShowPopup(View v)
        {
            // An invisible menu button also blocks the long-press popup, so hiding the button
            // turns off the menu completely.
            if (PopupMenuButton.Visibility == ViewStates.Invisible)
                return;

            // The menu is themed through a ContextThemeWrapper and right-aligned to its anchor.
            var popup = new PopupMenu(new ContextThemeWrapper(v.Context, Resource.Style.PopupMenuStyle), v, (int) GravityFlags.Right);

            if (ChooseMenuItemEnabled)
                popup.Menu.Add(0, 1, 0, LocalizationResource.MenuChooseTitle);

            if (EditMenuItemEnabled)
                popup.Menu.Add(0, 2, 1, LocalizationResource.MenuEditTitle);

            if (DeleteMenuItemEnabled)
                popup.Menu.Add(0, 3, 2, LocalizationResource.MenuDeleteTitle);

            popup.MenuItemClick += (sender, args) =>
            {
                // Only ids 1 to 3 are ever added, so each clicked id has an entry in _actions.
                RaiseGridAction(new GridClickedEventArgs(_actions[args.Item.ItemId], v));
            };

            popup.Show();
        }

        private void RaiseGridAction(GridClickedEventArgs e)
        {
            GridClicked?.Invoke(this, e);
        }
    }
}
