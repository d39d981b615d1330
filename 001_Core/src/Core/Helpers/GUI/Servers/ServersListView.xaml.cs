/*
 * A reusable view for a list of servers that exposes its title, its items, an add action (icon,
 * text, command), two demo flags and a demo command as bindable properties, so a page can set or
 * bind them. Each CLR property only reads or writes its backing BindableProperty through GetValue
 * and SetValue. A selected row is deselected at once, so rows act as taps rather than a lasting
 * choice.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Core.Helpers.Localization;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Core.Helpers.GUI.Servers
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ServersListView : ContentView
	{
		public static readonly BindableProperty TitleProperty = BindableProperty.CreateAttached(nameof(Title),
			typeof(string),typeof(ServersListView),
			default(string));

		/// <summary>
		/// ObservableCollection raises change notifications when items are added or removed; the
		/// default is null until a caller assigns a collection.
		/// </summary>
		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.CreateAttached(nameof(ItemsSource), 
			typeof(ObservableCollection<ServersListItemVm>), typeof(ServersListView),
			default(ObservableCollection<ServersListItemVm>));
		
		public static readonly BindableProperty AddIconProperty = BindableProperty.CreateAttached(nameof(AddIcon), 
			typeof(ImageSource), typeof(ServersListView), 
			default(ImageSource));

		public static readonly BindableProperty AddCommandProperty = BindableProperty.CreateAttached(nameof(AddCommand), 
			typeof(ICommand), typeof(ServersListView),
			default(ICommand));

		public static readonly BindableProperty AddTextProperty = BindableProperty.CreateAttached(nameof(AddText), 
			typeof(string), typeof(ServersListView),
			default(string));

		/// <summary>
		/// Both demo flags default to false, so the bool casts in their getters never meet a null
		/// value.
		/// </summary>
		public static readonly BindableProperty IsDemoEnabledProperty = BindableProperty.CreateAttached(nameof(IsDemoEnabled), 
			typeof(bool), typeof(ServersListView),
			false);

		public static readonly BindableProperty IsDemoActiveProperty = BindableProperty.CreateAttached(nameof(IsDemoActive), 
			typeof(bool), typeof(ServersListView),
			false);

		public static readonly BindableProperty GetDemoCommandProperty = 
			BindableProperty.CreateAttached(nameof(GetDemoCommand), 
				typeof(ICommand), typeof(ServersListView),
				default(ICommand));

		
		public string Title
		{
			get => (string)GetValue(TitleProperty);
			set => SetValue(TitleProperty, value);
		}

		public ObservableCollection<ServersListItemVm> ItemsSource
		{
			get => (ObservableCollection<ServersListItemVm>) GetValue(ItemsSourceProperty);
			set => SetValue(ItemsSourceProperty, value);
		}
		
		public ImageSource AddIcon
		{
			get => (ImageSource) GetValue(AddIconProperty);
			set => SetValue(AddIconProperty, value);
		}

		public ICommand AddCommand
		{
			get => (ICommand) GetValue(AddCommandProperty);
			set => SetValue(AddCommandProperty, value);
		}

		public string AddText
		{
			get => (string) GetValue(AddTextProperty);
			set => SetValue(AddTextProperty, value);
		}

		public bool IsDemoEnabled
		{
			get => (bool) GetValue(IsDemoEnabledProperty);
			set => SetValue(IsDemoEnabledProperty, value);
		}

		public bool IsDemoActive
		{
			get => (bool) GetValue(IsDemoActiveProperty);
			set => SetValue(IsDemoActiveProperty, value);
		}

		public ICommand GetDemoCommand
		{
			get => (ICommand) GetValue(GetDemoCommandProperty);
			set => SetValue(GetDemoCommandProperty, value);
		}
		
		public ServersListView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clearing SelectedItem lets the same row raise ItemSelected again on its next tap. The
		/// clear fires this handler once more with a null item, and setting null over null changes
		/// nothing, so it stops there.
		/// </summary>
		private void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			// Senders that are not a ListView are ignored.
			if (!(sender is ListView view)) return;
			view.SelectedItem = null;
		}
	}
}
