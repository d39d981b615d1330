/*
 * Code-behind for the smart assistant chat view. When the binding context changes it scrolls
 * messages to the bottom if the assistant is speaking, and sizes itself from the parent BoxView
 * plus the quick-commands panel. Menu, context-menu and text-entry events are passed to commands
 * on SmartAssistantChatVm, and menu overlays are hidden afterwards.
 */
using Core.Helpers.GUI;
using Core.Helpers.SmartAssistant.Model;
using Core.Helpers.SmartAssistant.Model.QuickCommands;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Core.Helpers.SmartAssistant.Chat
{
	[XamlCompilation( XamlCompilationOptions.Compile )]
	public partial class SmartAssistantChatView : ContentView
	{
		public SmartAssistantChatView()
		{
			InitializeComponent();
		}

		protected override void OnPropertyChanged( string propertyName = null )
		{
			base.OnPropertyChanged( propertyName );

			if ( propertyName == nameof( BindingContext ) )
			{
				// Any other context type stops here, so neither the scroll nor the resize happens.
				if ( !( BindingContext is SmartAssistantChatVm bcChatVm ) )
					return;

				if ( bcChatVm.RobotStatus == SmartAssistantStatus.Speaking )
					MessagesView.ScrollToBottom();

				var box = SelfView.Parent as BoxView;
				if ( box == null )
					return;

				// Sets minimum and requested height to the same value, e.g. a 400-high box yields
				// 400 plus PanelHeightInPixels.
				SelfView.MinimumHeightRequest = SelfView.HeightRequest = box.Height
					+ QuickCommandsPanelVm.PanelHeightInPixels;
			}
		}

		public void UnfocusKeyboard() => TextMessageEntry.UnfocusKeyboard();

		void MenuCover_OnCoverClick( object sender, Cover cover )
		{
			HideMenuCoverView();
		}

		void MenuCover_OnCellClick( object sender, Cell cell )
		{
			// The selected cell's Command goes to ProcessChatMenuCommand; the cover is hidden
			// whether or not the context is the chat view model.
			var actualCell = cell as MenuViewCell;
			( BindingContext as SmartAssistantChatVm )?.ProcessChatMenuCommand.Execute( actualCell.Command );
			HideMenuCoverView();
		}

		void ContextMenuCover_OnCoverClick( object sender, Cover e )
		{
			HideContextMenuCoverView();
		}

		void ContextMenuCover_OnCellClick( object sender, Cell cell )
		{
			MenuViewCell selectedMenuCell = cell as MenuViewCell;
			( BindingContext as SmartAssistantChatVm )?.ContextPromptSelected.Execute( selectedMenuCell.Command );
			HideContextMenuCoverView();
		}

		void HideMenuCoverView()
		{
			// Cover and its view are hidden together.
			MenuCover.IsVisible = false;
			MenuCoverView.IsVisible = false;
		}

		void TextMessageEntry_NavigationIconClicked( object sender, System.EventArgs e )
		{
			( BindingContext as SmartAssistantChatVm )?.SendTextMessageCommand.Execute( TextMessageEntry.Message );
			// Clears the entry after sending so the next message starts empty.
			TextMessageEntry.Message = "";
		}

		void FocusEmailEntryButtonTaped( object sender, System.EventArgs e )
		{
			TextMessageEntry.FocusEntry();
		}

		void RootFrame_SizeChanged( object sender, System.EventArgs e )
		{
			// Recomputed on each size change so the decor corners follow the root frame's right
			// padding.
			DialogDecorFrame.CornerRadius = RootFrame.Padding.Right;
		}

		void HideContextMenuCoverView()
		{
			ContextMenuCover.IsVisible = false;
			ContextMenuCoverView.IsVisible = false;
		}
	}
}
