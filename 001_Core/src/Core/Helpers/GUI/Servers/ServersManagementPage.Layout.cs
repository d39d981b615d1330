/*
 * Builds the servers management page in code rather than XAML. A start screen with a logo,
 * add-server, add-cloud and demo entries shows only when both server lists are empty and loading
 * has finished. Otherwise a tab strip and a view switcher show the self-managed and cloud lists,
 * with the tab's selected index bound two-way to the switcher, which is bound two-way to
 * SelectedListIndex. Colors and styles come through FindResource, and texts through Translate.
 */
using Core.Helpers.GUI.CommonViews;
using Core.Helpers.Localization;
using Plugin.CrossPlatformTintedImage.Abstractions;
using Prism.Events;
using Prism.Ioc;
using Prism.Navigation;
using Sharpnado.Presentation.Forms.CustomViews.Tabs;
using Sharpnado.Presentation.Forms.RenderedViews;
using static Core.Helpers.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ViewCell = Xamarin.Forms.ViewCell;
namespace Core.Helpers.GUI.Servers
{
    public partial class ServersManagementPage : Core.Helpers.GUI.CommonViews.BaseContentPage
	{
        private ServersManagementPage serversManagementPage;
        private Grid StartStackLayout;
        private Image LogoImage;
        private ViewSwitcher Switcher;

        private void InitializeComponent()
        {
            var startLayout = new Grid();
            var logoImage = new Image();
            var switcher = new ViewSwitcher();

            serversManagementPage = this;
            StartStackLayout = startLayout;
            LogoImage = logoImage;
            Switcher = switcher;

            BackgroundColor = (Color)FindResource("White100");
            this.SetBinding(TitleProperty, "ServersTitle");
            this.SetBinding(NavigationPage.HasBackButtonProperty, "IsAvailableNavigationToBack");
            this.SetBinding(BaseContentPage.IsToolBarAvailableProperty, "IsToolBarAvailable");

            var settingsItem = new ToolbarItem
            {
                Order = ToolbarItemOrder.Primary,
                IconImageSource = "icon_settings18px",
                Priority = 0
            };
            settingsItem.SetBinding(MenuItem.TextProperty, Translate("MenuSettingsTitle"));
            settingsItem.SetBinding(MenuItem.CommandProperty, new Binding("OpenSettingsCommand", BindingMode.OneWay));
            ToolbarItems.Add(settingsItem);

            var addButtonStyle = new Style(typeof(ClickableFrame));
            addButtonStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = FindResource("Accent100") });
            addButtonStyle.Setters.Add(new Setter { Property = ClickableFrame.BackgroundColorOnPressedProperty, Value = FindResource("Accent60") });
            addButtonStyle.Setters.Add(new Setter { Property = ClickableFrame.BackgroundColorOnReleasedProperty, Value = FindResource("Accent100") });
            addButtonStyle.Setters.Add(new Setter { Property = Frame.CornerRadiusProperty, Value = 24f });
            addButtonStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(28, 10) });
            addButtonStyle.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(25, 14, 10, 14) });
            addButtonStyle.Setters.Add(new Setter { Property = Frame.HasShadowProperty, Value = false });
            Resources.Add("AddButtonStyle", addButtonStyle);

            var rootGrid = new Grid { VerticalOptions = LayoutOptions.FillAndExpand };
            rootGrid.SetBinding(IsEnabledProperty, new Binding("IsLoading", converter: (IValueConverter)FindResource("InverseBoolConverter")));

            var loadingIndicator = new ActivityIndicator
            {
                VerticalOptions = LayoutOptions.Center,
                IsRunning = true,
                IsVisible = false
            };
            var loadingTrigger = new DataTrigger(typeof(ActivityIndicator))
            {
                Binding = new Binding("IsLoading"),
                Value = "True"
            };
            loadingTrigger.Setters.Add(new Setter { Property = IsVisibleProperty, Value = true });
            loadingIndicator.Triggers.Add(loadingTrigger);
            rootGrid.Children.Add(loadingIndicator);

            startLayout.VerticalOptions = LayoutOptions.FillAndExpand;
            startLayout.IsVisible = false;
            var noServersTrigger = new MultiTrigger(typeof(Grid));
            noServersTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("CloudServers.Count"), Value = "0" });
            noServersTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("Servers.Count"), Value = "0" });
            noServersTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("IsLoading"), Value = "False" });
            noServersTrigger.Setters.Add(new Setter { Property = IsVisibleProperty, Value = true });
            startLayout.Triggers.Add(noServersTrigger);
            startLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            startLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            startLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            startLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            logoImage.Source = "logo_black";
            logoImage.VerticalOptions = LayoutOptions.Center;
            Grid.SetRow(logoImage, 0);
            startLayout.Children.Add(logoImage);

            var addServerButton = new ClickableFrame { Style = addButtonStyle };
            Grid.SetRow(addServerButton, 1);
            addServerButton.SetBinding(ClickableFrame.CommandProperty, "AddServerCommand");
            addServerButton.Content = CreateButtonContent("icon_home18px", "ConnectToSelfManagedServer");
            startLayout.Children.Add(addServerButton);

            var addCloudButton = new ClickableFrame
            {
                Style = addButtonStyle,
                Margin = new Thickness(28, 10, 26, 60)
            };
            Grid.SetRow(addCloudButton, 2);
            addCloudButton.SetBinding(ClickableFrame.CommandProperty, "AddCloudServerCommand");
            addCloudButton.Content = CreateButtonContent("icon_cloud", "ConnectToCloud");
            startLayout.Children.Add(addCloudButton);

            var demoLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 60,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent
            };
            Grid.SetRow(demoLayout, 3);
            var demoTap = new TapGestureRecognizer();
            demoTap.SetBinding(TapGestureRecognizer.CommandProperty, "WatchDemoCommand");
            demoLayout.GestureRecognizers.Add(demoTap);

            var demoIcon = new TintedImage
            {
                Source = "icon_play18px",
                Margin = new Thickness(4, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                TintColor = (Color)FindResource("Accent100")
            };
            demoIcon.SetBinding(IsVisibleProperty, "IsDemoActive");
            demoLayout.Children.Add(demoIcon);

            var demoLabel = new Label
            {
                TextDecorations = TextDecorations.Underline,
                FontSize = 16,
                TextColor = (Color)FindResource("Gray100"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            demoLabel.SetBinding(Label.TextProperty, Translate("WatchDemoServer"));
            var demoActiveTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsDemoActive"),
                Value = "True"
            };
            demoActiveTrigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = Translate("DemoServer") });
            demoActiveTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = FindResource("Dark100") });
            demoLabel.Triggers.Add(demoActiveTrigger);
            demoLayout.Children.Add(demoLabel);

            startLayout.Children.Add(demoLayout);
            rootGrid.Children.Add(startLayout);

            var listsGrid = new Grid { RowSpacing = 0 };
            listsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            listsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            var hideListsTrigger = new MultiTrigger(typeof(Grid));
            hideListsTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("CloudServers.Count"), Value = "0" });
            hideListsTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("Servers.Count"), Value = "0" });
            hideListsTrigger.Setters.Add(new Setter { Property = IsVisibleProperty, Value = false });
            listsGrid.Triggers.Add(hideListsTrigger);

            var tabsHost = new TabHostView();
            tabsHost.SetValue(TabHostView.TabTypeProperty, TabType.Fixed);
            tabsHost.SetValue(TabHostView.ShadowTypeProperty, ShadowType.None);
            tabsHost.SetBinding(TabHostView.SelectedIndexProperty, new Binding("SelectedIndex", BindingMode.TwoWay, source: switcher));
            var serversTab = new ServerTabItem();
            serversTab.SetValue(ServerTabItem.ImageSourceProperty, ImageSource.FromFile("icon_home18px"));
            tabsHost.Tabs.Add(serversTab);
            var cloudTab = new ServerTabItem();
            cloudTab.SetValue(ServerTabItem.ImageSourceProperty, ImageSource.FromFile("icon_cloud"));
            tabsHost.Tabs.Add(cloudTab);

            var tabsFrame = new Frame
            {
                BackgroundColor = (Color)FindResource("Gray40"),
                HasShadow = false,
                CornerRadius = 3,
                Padding = new Thickness(0),
                Margin = new Thickness(16, 4, 16, 10),
                Content = tabsHost
            };
            var tabsBackground = new Frame
            {
                BackgroundColor = (Color)FindResource("Dark100"),
                HasShadow = false,
                CornerRadius = 0,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                Content = tabsFrame
            };
            Grid.SetRow(tabsBackground, 0);
            listsGrid.Children.Add(tabsBackground);

            Grid.SetRow(switcher, 1);
            switcher.Animate = true;
            switcher.VerticalOptions = LayoutOptions.Fill;
            switcher.SetBinding(ViewSwitcher.SelectedIndexProperty, new Binding("SelectedListIndex", BindingMode.TwoWay));

            var serversList = new ServersListView();
            serversList.SetBinding(BindingContextProperty, new Binding("BindingContext", source: this));
            serversList.SetBinding(ServersListView.TitleProperty, Translate("SurveillanceSystemsTitle"));
            serversList.SetBinding(ServersListView.ItemsSourceProperty, new Binding("BindingContext.Servers", source: this));
            serversList.AddIcon = "icon_home18px";
            serversList.SetBinding(ServersListView.IsDemoActiveProperty, new Binding("BindingContext.IsDemoActive", source: this));
            serversList.SetBinding(ServersListView.AddTextProperty, Translate("AddSelfManagedServer"));
            serversList.SetBinding(ServersListView.AddCommandProperty, new Binding("BindingContext.AddServerCommand", source: this));
            serversList.SetValue(ServersListView.IsDemoEnabledProperty, true);
            serversList.SetBinding(ServersListView.GetDemoCommandProperty, new Binding("BindingContext.WatchDemoCommand", source: this));
            switcher.Children.Add(serversList);

            var cloudServersList = new ServersListView();
            cloudServersList.SetBinding(BindingContextProperty, new Binding("BindingContext", source: this));
            cloudServersList.SetBinding(ServersListView.TitleProperty, Translate("CloudSystemsTitle"));
            cloudServersList.SetBinding(ServersListView.ItemsSourceProperty, new Binding("BindingContext.CloudServers", source: this));
            cloudServersList.AddIcon = "icon_cloud";
            cloudServersList.SetBinding(ServersListView.AddCommandProperty, new Binding("BindingContext.AddCloudServerCommand", source: this));
            cloudServersList.SetBinding(ServersListView.AddTextProperty, Translate("AddCloudAccount"));
            cloudServersList.SetValue(ServersListView.IsDemoEnabledProperty, false);
            switcher.Children.Add(cloudServersList);

            listsGrid.Children.Add(switcher);
            rootGrid.Children.Add(listsGrid);

            Content = rootGrid;
        }

        private StackLayout CreateButtonContent(string icon, string textKey)
        {
            var content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                Spacing = 10,
                Orientation = StackOrientation.Horizontal
            };
            content.Children.Add(new TintedImage
            {
                Source = icon,
                TintColor = (Color)FindResource("White100")
            });
            var label = new Label
            {
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                TextColor = (Color)FindResource("White100")
            };
            label.SetBinding(Label.TextProperty, Translate(textKey));
            content.Children.Add(label);
            return content;
        }

        private object FindResource(string key)
        {
            // Page resources such as AddButtonStyle take precedence; a key missing from both
            // dictionaries is not caught here.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        private static BindingBase Translate(string key)
        {
            // ProvideValue gets a null service provider, so the extension is used outside XAML
            // parsing.
            return ((IMarkupExtension<BindingBase>)new TranslateExtension { Key = key }).ProvideValue(null);
        }
    }
}
