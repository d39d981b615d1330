/*
 * Binds one server card and turns its touches into ServerAction and AutoconnectStateChanged
 * events. A tap on the card always requests ConnectToServer. A long press or the menu button opens
 * a popup whose items depend on IsConnectedToServer and EdittingAvailable. The autoconnect entry's
 * check mark is taken from the text the indicator view shows. The popup is rebuilt each time it
 * opens, so property changes apply on the next open.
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
    public class ServerViewHolder : RecyclerView.ViewHolder
    {
        /// <summary>
        /// Keys match the item ids of the popup entries. Id 3 (autoconnect) is missing on purpose,
        /// because it is handled before any lookup.
        /// </summary>
        private readonly Dictionary<int, ServerAction> _actions = new Dictionary<int, ServerAction>
        {
            {0, Brirarel.Models.ServerAction.ConnectToServer},
            {1, Brirarel.Models.ServerAction.EditServer},
            {2, Brirarel.Models.ServerAction.DeleteServer},
            {4, Brirarel.Models.ServerAction.Disconnect}
        };

        /// <summary>
        /// The autoconnect entry shows as checked only when AutoconnectIndicator's text equals this
        /// value.
        /// </summary>
        private readonly string _autoconnectIndicator = "A";

        private const int ConnectToServerPopupMenuItemId = 0;
        private const int EditServerPopupMenuItemId = 1;
        private const int DeleteServerPopupMenuItemId = 2;
        private const int AutoConnectToServerPopupMenuItemId = 3;
        private const int DisconnectPopupMenuItemId = 4;

        public event EventHandler<ServerClickedEventArgs> ServerAction;
        public event EventHandler<AutoconnectStateChangedEventArgs> AutoconnectStateChanged;

        public TextView ServerTitle { get; set; }

        public TextView ServerDescription { get; set; }

        public AppCompatImageButton PopupMenuButton { get; set; }

        public TextView AutoconnectIndicator { get; set; }

        public bool IsConnectedToServer { get; set; } = true;

        public bool EdittingAvailable { get; set; } = true;

        public ServerViewHolder(View itemView) : base(itemView)
        {
            ServerTitle = itemView.FindViewById<TextView>(Resource.Id.server_title);
            ServerDescription = itemView.FindViewById<TextView>(Resource.Id.server_description);
            AutoconnectIndicator = itemView.FindViewById<TextView>(Resource.Id.server_autoconnect_indicator);
            PopupMenuButton = itemView.FindViewById<AppCompatImageButton>(Resource.Id.server_popup_menu_button);

            var cardviewContent = itemView.FindViewById<LinearLayoutCompat>(Resource.Id.cardview_content);
            cardviewContent.Click += (sender, args) =>
            {
                // Raised even when IsConnectedToServer is true. The tap does not consult that
                // state.
                RaiseServerAction(new ServerClickedEventArgs(Brirarel.Models.ServerAction.ConnectToServer, itemView));
            };

            cardviewContent.LongClick += (sender, args) => { ShowPopup(cardviewContent); };

            PopupMenuButton.Click += (sender, args) => { ShowPopup(PopupMenuButton); };
        }

        private void ShowPopup(View v)
        {
            var popup = new PopupMenu(new ContextThemeWrapper(v.Context, Resource.Style.PopupMenuStyle), v, (int) GravityFlags.Right);

            // Connect and disconnect share the first position. Only one of them is added,
            // depending on the current connection state.
            var itemToShowTitleId = IsConnectedToServer ? DisconnectPopupMenuItemId : ConnectToServerPopupMenuItemId;
            var itemToShowTitle = IsConnectedToServer
                ? LocalizationResource.MenuDisconnectTitle
                : LocalizationResource.MenuConnectTitle;

            popup.Menu.Add(0, itemToShowTitleId, 0, itemToShowTitle);
            // Entries are ordered by their order argument, not by when they are added. The display
            // order is connect or disconnect, edit, delete, then autoconnect.
            popup.Menu.Add(0, AutoConnectToServerPopupMenuItemId, 3, LocalizationResource.MenuAutoconnectTitle);
            popup.Menu.FindItem(AutoConnectToServerPopupMenuItemId)?.SetCheckable(true);

            popup.Menu.FindItem(AutoConnectToServerPopupMenuItemId)
                ?.SetChecked(AutoconnectIndicator.Text.Equals(_autoconnectIndicator));

            popup.Menu.Add(0, DeleteServerPopupMenuItemId, 2, LocalizationResource.MenuDeleteTitle);
            // Delete is always added but visible only when no connection is active.
            popup.Menu.FindItem(DeleteServerPopupMenuItemId)?.SetVisible(!IsConnectedToServer);

            if (!IsConnectedToServer)
            {
                // Id 1 is EditServerPopupMenuItemId. The entry exists only while disconnected, and
                // EdittingAvailable then controls whether it is visible.
                popup.Menu.Add(0, 1, 1, LocalizationResource.MenuEditTitle);
                popup.Menu.FindItem(EditServerPopupMenuItemId)?.SetVisible(EdittingAvailable);
            }

            popup.MenuItemClick += (sender, args) =>
            {
                if (args.Item.ItemId == AutoConnectToServerPopupMenuItemId)
                {
                    // Reports the requested new state, which is the opposite of the current check
                    // mark. The indicator and check mark are not updated here.
                    RaiseAutoconnectStateChanged(new AutoconnectStateChangedEventArgs(!args.Item.IsChecked));
                }
                else
                {
                    // Menu actions report the popup's anchor view, either the card content or the
                    // button. A tap on the card reports itemView.
                    RaiseServerAction(new ServerClickedEventArgs(_actions[args.Item.ItemId], v));
                }
            };

            popup.Show();
        }

        private void RaiseAutoconnectStateChanged(AutoconnectStateChangedEventArgs args)
        {
            AutoconnectStateChanged?.Invoke(this, args);
        }

        private void RaiseServerAction(ServerClickedEventArgs args)
        {
            ServerAction?.Invoke(this, args);
        }
    }
}
