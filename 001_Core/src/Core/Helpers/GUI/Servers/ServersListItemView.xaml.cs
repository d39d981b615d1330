/*
 * Shows one server entry in a list as a reusable Xamarin.Forms view. All of its content comes in
 * through bindable properties. A parent page or list template binds item data to these properties,
 * and the view's XAML markup binds its child elements to them. The two command properties hold
 * ICommand objects that the parent supplies. No property registers a changed, changing or
 * validation callback, so a new value takes effect only through bindings that read it.
 */
namespace Core.Helpers.GUI.Servers
{
	[Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class ServersListItemView : global::Xamarin.Forms.ContentView
	{
		public ServersListItemView()
		{
			// Builds the child elements from the XAML, which is compiled at build time because of
			// the XamlCompilation attribute, so markup errors show up when building rather than at
			// runtime. The bindable properties below keep their values in this view's own store,
			// so they can be set before or after this call.
			InitializeComponent ();
		}

		#region Bindable properties

		/// <summary>
		/// Each property here is registered with CreateAttached rather than Create, yet it is read
		/// and written through an instance wrapper that calls GetValue and SetValue on this view.
		/// The default mode, OneWay, means values flow from the bound source into the view, and
		/// values set on the view are not pushed back to the source. This flag reads as false until
		/// a binding or setter supplies a value.
		/// </summary>
		public static readonly global::Xamarin.Forms.BindableProperty IsCloudServerProperty = global::Xamarin.Forms.BindableProperty.CreateAttached ("IsCloudServer", typeof(bool), typeof(global::Core.Helpers.GUI.Servers.ServersListItemView), (bool)false, global::Xamarin.Forms.BindingMode.OneWay, null, (global::Xamarin.Forms.BindableProperty.BindingPropertyChangedDelegate)null, (global::Xamarin.Forms.BindableProperty.BindingPropertyChangingDelegate)null, null, null);
		public bool IsCloudServer {
			get { return (bool)GetValue (IsCloudServerProperty); }
			set { SetValue (IsCloudServerProperty, value); }
		}

		/// <summary>
		/// Also false by default. Nothing in this class clears the flag on other items, so keeping
		/// a single active entry is left to the bound data.
		/// </summary>
		public static readonly global::Xamarin.Forms.BindableProperty IsActiveServerProperty = global::Xamarin.Forms.BindableProperty.CreateAttached ("IsActiveServer", typeof(bool), typeof(global::Core.Helpers.GUI.Servers.ServersListItemView), (bool)false, global::Xamarin.Forms.BindingMode.OneWay, null, (global::Xamarin.Forms.BindableProperty.BindingPropertyChangedDelegate)null, (global::Xamarin.Forms.BindableProperty.BindingPropertyChangingDelegate)null, null, null);
		public bool IsActiveServer {
			get { return (bool)GetValue (IsActiveServerProperty); }
			set { SetValue (IsActiveServerProperty, value); }
		}

		/// <summary>
		/// Defaults to null. The getter casts the stored value back to ImageSource, so bindings
		/// must supply an ImageSource or a value convertible to one.
		/// </summary>
		public static readonly global::Xamarin.Forms.BindableProperty ServerPreviewProperty = global::Xamarin.Forms.BindableProperty.CreateAttached ("ServerPreview", typeof(global::Xamarin.Forms.ImageSource), typeof(global::Core.Helpers.GUI.Servers.ServersListItemView), null, global::Xamarin.Forms.BindingMode.OneWay, null, (global::Xamarin.Forms.BindableProperty.BindingPropertyChangedDelegate)null, (global::Xamarin.Forms.BindableProperty.BindingPropertyChangingDelegate)null, null, null);
		public global::Xamarin.Forms.ImageSource ServerPreview {
			get { return (global::Xamarin.Forms.ImageSource)GetValue (ServerPreviewProperty); }
			set { SetValue (ServerPreviewProperty, value); }
		}

		/// <summary>
		/// Text properties default to null rather than an empty string, so anything reading them
		/// must handle null.
		/// </summary>
		public static readonly global::Xamarin.Forms.BindableProperty ServerNameProperty = global::Xamarin.Forms.BindableProperty.CreateAttached ("ServerName", typeof(string), typeof(global::Core.Helpers.GUI.Servers.ServersListItemView), default(string), global::Xamarin.Forms.BindingMode.OneWay, null, (global::Xamarin.Forms.BindableProperty.BindingPropertyChangedDelegate)null, (global::Xamarin.Forms.BindableProperty.BindingPropertyChangingDelegate)null, null, null);
		public string ServerName {
			get { return (string)GetValue (ServerNameProperty); }
			set { SetValue (ServerNameProperty, value); }
		}

		/// <summary>
		/// Defaults to null, like ServerName, and is held as plain text with no format check.
		/// </summary>
		public static readonly global::Xamarin.Forms.BindableProperty IpAddressProperty = global::Xamarin.Forms.BindableProperty.CreateAttached ("IpAddress", typeof(string), typeof(global::Core.Helpers.GUI.Servers.ServersListItemView), default(string), global::Xamarin.Forms.BindingMode.OneWay, null, (global::Xamarin.Forms.BindableProperty.BindingPropertyChangedDelegate)null, (global::Xamarin.Forms.BindableProperty.BindingPropertyChangingDelegate)null, null, null);
		public string IpAddress {
			get { return (string)GetValue (IpAddressProperty); }
			set { SetValue (IpAddressProperty, value); }
		}

		public static readonly global::Xamarin.Forms.BindableProperty UserNameProperty = global::Xamarin.Forms.BindableProperty.CreateAttached ("UserName", typeof(string), typeof(global::Core.Helpers.GUI.Servers.ServersListItemView), default(string), global::Xamarin.Forms.BindingMode.OneWay, null, (global::Xamarin.Forms.BindableProperty.BindingPropertyChangedDelegate)null, (global::Xamarin.Forms.BindableProperty.BindingPropertyChangingDelegate)null, null, null);
		public string UserName {
			get { return (string)GetValue (UserNameProperty); }
			set { SetValue (UserNameProperty, value); }
		}

		/// <summary>
		/// Defaults to false. Setting it only changes the stored value; this class starts no
		/// connection by itself.
		/// </summary>
		public static readonly global::Xamarin.Forms.BindableProperty IsAutoConnectProperty = global::Xamarin.Forms.BindableProperty.CreateAttached ("IsAutoConnect", typeof(bool), typeof(global::Core.Helpers.GUI.Servers.ServersListItemView), (bool)false, global::Xamarin.Forms.BindingMode.OneWay, null, (global::Xamarin.Forms.BindableProperty.BindingPropertyChangedDelegate)null, (global::Xamarin.Forms.BindableProperty.BindingPropertyChangingDelegate)null, null, null);
		public bool IsAutoConnect {
			get { return (bool)GetValue (IsAutoConnectProperty); }
			set { SetValue (IsAutoConnectProperty, value); }
		}

		/// <summary>
		/// The command is only stored here, and this class neither calls Execute nor checks
		/// CanExecute. It is null until a binding supplies one.
		/// </summary>
		public static readonly global::Xamarin.Forms.BindableProperty EditServerCommandProperty = global::Xamarin.Forms.BindableProperty.CreateAttached ("EditServerCommand", typeof(global::System.Windows.Input.ICommand), typeof(global::Core.Helpers.GUI.Servers.ServersListItemView), null, global::Xamarin.Forms.BindingMode.OneWay, null, (global::Xamarin.Forms.BindableProperty.BindingPropertyChangedDelegate)null, (global::Xamarin.Forms.BindableProperty.BindingPropertyChangingDelegate)null, null, null);
		public global::System.Windows.Input.ICommand EditServerCommand {
			get { return (global::System.Windows.Input.ICommand)GetValue (EditServerCommandProperty); }
			set { SetValue (EditServerCommandProperty, value); }
		}

		/// <summary>
		/// Typed as object, so any value, including null, is accepted, and the getter returns it
		/// without a cast.
		/// </summary>
		public static readonly global::Xamarin.Forms.BindableProperty EditServerCommandParameterProperty = global::Xamarin.Forms.BindableProperty.CreateAttached ("EditServerCommandParameter", typeof(object), typeof(global::Core.Helpers.GUI.Servers.ServersListItemView), null, global::Xamarin.Forms.BindingMode.OneWay, null, (global::Xamarin.Forms.BindableProperty.BindingPropertyChangedDelegate)null, (global::Xamarin.Forms.BindableProperty.BindingPropertyChangingDelegate)null, null, null);
		public object EditServerCommandParameter {
			get { return GetValue (EditServerCommandParameterProperty); }
			set { SetValue (EditServerCommandParameterProperty, value); }
		}

		/// <summary>
		/// Defaults to null and, like the edit command, is stored and returned unchanged. This
		/// class never invokes it.
		/// </summary>
		public static readonly global::Xamarin.Forms.BindableProperty RemoveServerCommandProperty = global::Xamarin.Forms.BindableProperty.CreateAttached ("RemoveServerCommand", typeof(global::System.Windows.Input.ICommand), typeof(global::Core.Helpers.GUI.Servers.ServersListItemView), null, global::Xamarin.Forms.BindingMode.OneWay, null, (global::Xamarin.Forms.BindableProperty.BindingPropertyChangedDelegate)null, (global::Xamarin.Forms.BindableProperty.BindingPropertyChangingDelegate)null, null, null);
		public global::System.Windows.Input.ICommand RemoveServerCommand {
			get { return (global::System.Windows.Input.ICommand)GetValue (RemoveServerCommandProperty); }
			set { SetValue (RemoveServerCommandProperty, value); }
		}
		#endregion
	}
}
