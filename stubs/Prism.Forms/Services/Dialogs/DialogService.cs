// Stand-in for Prism.Forms 7.2's dialog service (Prism.Services.Dialogs), written from the project's
// calls: ShowDialog(name, parameters, callback) wrapped by DialogExtensions, the four IDialogAware
// view models, "closeOnBackgroundTapped" and the DialogLayout attached properties in its XAML.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Common;
using Prism.Ioc;
using Prism.Mvvm;
using Xamarin.Forms;

namespace Prism.Services.Dialogs
{
    public interface IDialogService
    {
        void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback);
    }

    public interface IDialogResult
    {
        Exception Exception { get; }

        IDialogParameters Parameters { get; }
    }

    public interface IDialogAware
    {
        event Action<IDialogParameters> RequestClose;

        bool CanCloseDialog();

        void OnDialogClosed();

        void OnDialogOpened(IDialogParameters parameters);
    }

    /// <summary>
    /// This stub defines only two of Prism's DialogLayout attached properties. Prism also has
    /// relative width and height, mask and UseMask properties, so here every dialog gets the same
    /// dimmed BoxView mask.
    /// </summary>
    public static class DialogLayout
    {
        /// <summary>Where the dialog view sits over the page: proportional position, -1 sizes mean "its own size".</summary>
        public static readonly BindableProperty LayoutBoundsProperty = BindableProperty.CreateAttached(
            "LayoutBounds", typeof(Rectangle), typeof(DialogLayout), new Rectangle(0.5, 0.5, -1, -1));

        /// <summary>Used when the "closeOnBackgroundTapped" parameter is not given.</summary>
        public static readonly BindableProperty CloseOnBackgroundTappedProperty = BindableProperty.CreateAttached(
            "CloseOnBackgroundTapped", typeof(bool?), typeof(DialogLayout), null);

        public static Rectangle GetLayoutBounds(BindableObject view) => (Rectangle)view.GetValue(LayoutBoundsProperty);

        public static void SetLayoutBounds(BindableObject view, Rectangle value) => view.SetValue(LayoutBoundsProperty, value);

        public static bool? GetCloseOnBackgroundTapped(BindableObject view) => (bool?)view.GetValue(CloseOnBackgroundTappedProperty);

        public static void SetCloseOnBackgroundTapped(BindableObject view, bool? value) => view.SetValue(CloseOnBackgroundTappedProperty, value);
    }

    /// <summary>
    /// Shows the dialog view, with its view model as registered, on a modal page over the current
    /// one. The callback runs exactly once: after RequestClose (when CanCloseDialog allows it), the
    /// removal and OnDialogClosed, or with the exception when showing fails.
    /// </summary>
    public class DialogService : IDialogService
    {
        private const string CloseOnBackgroundTappedKey = "closeOnBackgroundTapped";

        private readonly IApplicationProvider _applicationProvider;
        private readonly IContainerExtension _container;

        public DialogService(IApplicationProvider applicationProvider, IContainerExtension container)
        {
            _applicationProvider = applicationProvider;
            _container = container;
        }

        public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback)
            => _ = ShowDialogAsync(name, parameters ?? new DialogParameters(), callback);

        private async Task ShowDialogAsync(string name, IDialogParameters parameters, Action<IDialogResult> callback)
        {
            var completed = false;
            var closing = false;
            IDialogAware dialogAware = null;
            DialogPage page = null;
            var shown = Task.CompletedTask;

            void Complete(IDialogParameters result, Exception exception)
            {
                if (completed)
                    return;
                completed = true;
                callback?.Invoke(new DialogResult { Parameters = result ?? new DialogParameters(), Exception = exception });
            }

            async void OnRequestClose(IDialogParameters result)
            {
                Exception failure = null;
                try
                {
                    if (closing || !dialogAware.CanCloseDialog())
                        return;
                    closing = true;
                    dialogAware.RequestClose -= OnRequestClose;
                    await shown;
                    await RemoveAsync(page);
                    dialogAware.OnDialogClosed();
                }
                catch (Exception ex)
                {
                    failure = ex;
                }
                Complete(result, failure);
            }

            try
            {
                var view = CreateDialogView(name);
                dialogAware = view.BindingContext as IDialogAware
                              ?? throw new InvalidOperationException($"The view model of the dialog '{name}' does not implement IDialogAware.");
                var closeOnBackgroundTapped = parameters.GetValue<bool?>(CloseOnBackgroundTappedKey)
                                              ?? DialogLayout.GetCloseOnBackgroundTapped(view) ?? false;
                page = new DialogPage(view, closeOnBackgroundTapped ? () => OnRequestClose(new DialogParameters()) : (Action)null);

                dialogAware.RequestClose += OnRequestClose;
                dialogAware.OnDialogOpened(parameters);
                if (!closing)
                    await (shown = ShowAsync(page));
            }
            catch (Exception ex)
            {
                closing = true;
                if (dialogAware != null)
                    dialogAware.RequestClose -= OnRequestClose;
                Complete(null, ex);
            }
        }

        private View CreateDialogView(string name)
        {
            object created;
            try
            {
                created = _container.Resolve(typeof(object), name);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Unable to create the dialog '{name}': {ex.Message}", ex);
            }
            if (!(created is View view))
                throw new InvalidOperationException($"'{name}' is registered as {created?.GetType()}, which is not a view.");

            if (ViewModelLocator.GetAutowireViewModel(view) == null)
                ViewModelLocator.SetAutowireViewModel(view, true);
            return view;
        }

        /// <summary>
        /// Prism's own dialog service lays the dialog over the current ContentPage's content. This
        /// stub instead pushes it as a modal page over MainPage, so the dialog appears in
        /// MainPage's modal stack.
        /// </summary>
        private Task ShowAsync(DialogPage page)
        {
            var mainPage = _applicationProvider.MainPage
                           ?? throw new InvalidOperationException("There is no page to show the dialog over.");
            return mainPage.Navigation.PushModalAsync(page, false);
        }

        /// <summary>Modal pages shown over the dialog since are put back after it is removed.</summary>
        private async Task RemoveAsync(DialogPage page)
        {
            var navigation = _applicationProvider.MainPage?.Navigation;
            if (page == null || navigation == null || !navigation.ModalStack.Contains(page))
                return;

            var above = new Stack<Page>();
            while (!ReferenceEquals(navigation.ModalStack.Last(), page))
                above.Push(await navigation.PopModalAsync(false));
            await navigation.PopModalAsync(false);
            while (above.Count > 0)
                await navigation.PushModalAsync(above.Pop(), false);
        }

        private sealed class DialogResult : IDialogResult
        {
            public Exception Exception { get; set; }

            public IDialogParameters Parameters { get; set; }
        }
    }

    /// <summary>A dimmed page holding the dialog view; a back press is swallowed.</summary>
    internal sealed class DialogPage : ContentPage
    {
        public DialogPage(View view, Action onBackgroundTapped)
        {
            BackgroundColor = Color.Transparent;
            var mask = new BoxView { Color = Color.Black, Opacity = 0.5 };
            if (onBackgroundTapped != null)
                mask.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(onBackgroundTapped) });

            var layout = new AbsoluteLayout();
            layout.Children.Add(mask, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            layout.Children.Add(view, DialogLayout.GetLayoutBounds(view), AbsoluteLayoutFlags.PositionProportional);
            Content = layout;
        }

        protected override bool OnBackButtonPressed() => true;
    }
}
