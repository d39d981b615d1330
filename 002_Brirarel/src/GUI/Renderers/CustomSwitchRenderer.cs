/*
 * Colors the track of a CustomSwitch by state: OnColor when on, OffTintColor when off, and no
 * filter when the chosen color is Default. The track is recolored when the element attaches,
 * whenever the native switch toggles, and when OffTintColor changes. Each refresh also copies the
 * native checked state into IsToggled.
 */
using System.Diagnostics;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Widget;
using Core.Helpers.GUI.CommonViews;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Xamarin.Forms.Color;
using Switch = Xamarin.Forms.Switch;

[assembly: ExportRenderer(typeof(CustomSwitch), typeof(Brirarel.GUI.Renderers.CustomSwitchRenderer))]
namespace Brirarel.GUI.Renderers
{
    internal class CustomSwitchRenderer : Xamarin.Forms.Platform.Android.AppCompat.SwitchRenderer
    {
        private CustomSwitch _view;
        /// <summary>
        /// Set in Dispose so property notifications arriving afterwards are ignored instead of
        /// touching a released control.
        /// </summary>
        private bool _isDisposed;

        public CustomSwitchRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Switch> e)
        {
            base.OnElementChanged(e);
            // Only the first attach of a non-null element initializes and subscribes.
            if (e.OldElement != null || e.NewElement == null)
                return;
            _view = (CustomSwitch) Element;
            if (Control == null)
                return;
            UpdateSwitchState();
            Control.CheckedChange += OnCheckedChange;
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (_isDisposed)
                return;
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == CustomSwitch.OffTintColorProperty.PropertyName)
                UpdateSwitchState();
        }

        protected override void Dispose(bool disposing)
        {
            if (Control != null)
                Control.CheckedChange -= OnCheckedChange;
            _isDisposed = true;
            base.Dispose(disposing);
        }

        private void OnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            UpdateSwitchState();
        }

        private void UpdateSwitchState()
        {
            // The native state is copied into IsToggled through the renderer path, keeping the
            // element in step with user taps.
            var @checked = Control.Checked;
            ((IElementController) Element).SetValueFromRenderer(Switch.IsToggledProperty, @checked);
            Color color = @checked ? _view.OnColor : _view.OffTintColor;
            // SrcAtop tints the track pixels with the color while keeping their shape and alpha.
            if (color != Color.Default)
                Control.TrackDrawable?.SetColorFilter(color.ToAndroid(), PorterDuff.Mode.SrcAtop);
            else
                Control.TrackDrawable?.ClearColorFilter();
        }
    }
}
