/*
 * Renders a CustomCheckBox with a three-state native checkbox and keeps the two in sync. IsChecked
 * and Color flow from the element to the native view, and the native CheckedStateChanged event
 * writes the state back to IsChecked. A null property name stands for a full refresh of every
 * mapped property, which is what happens when an element attaches.
 */
using System.ComponentModel;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Widget;
using Java.Lang;
using Core.Helpers.GUI.CommonViews;
using Manager;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using CheckBox = Android.Widget.CheckBox;

[assembly: ExportRenderer(typeof(CustomCheckBox), typeof(Brirarel.GUI.Renderers.CustomCheckBoxRenderer))]
namespace Brirarel.GUI.Renderers
{
	public class CustomCheckBoxRenderer : ViewRenderer<CustomCheckBox, CheckBox>
	{
		private CustomCheckBox _customCheckBox;
		private Views.ThreeStateCheckbox.ThreeStateCheckBox _nativeCheckBox;

		protected override void OnElementChanged(ElementChangedEventArgs<CustomCheckBox> e)
		{
			base.OnElementChanged(e);

			_customCheckBox = e.NewElement;
			// A new native view is built on every element change; Tag lets the view reach this
			// renderer, and the 1.1 scale enlarges the box slightly.
			_nativeCheckBox = new Views.ThreeStateCheckbox.ThreeStateCheckBox(Context) {Tag = this, ScaleX = 1.1f, ScaleY = 1.1f };

			// Initial values are pushed before the handler is attached, so this first sync does
			// not echo back into IsChecked.
			CheckboxPropertyChanged(_customCheckBox, null);
			_nativeCheckBox.CheckedStateChanged += NativeCheckedBoxOnCheckedChange;
			SetNativeControl(_nativeCheckBox);
		}

		protected override void Dispose(bool disposing)
		{
			if (_nativeCheckBox != null)
				_nativeCheckBox.CheckedStateChanged -= NativeCheckedBoxOnCheckedChange;
			_nativeCheckBox = null;
			_customCheckBox = null;
			base.Dispose(disposing);
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);

			if (_nativeCheckBox is null) return;

			CheckboxPropertyChanged((CustomCheckBox) sender, e.PropertyName);
		}

		private void NativeCheckedBoxOnCheckedChange(object sender, bool checkedState)
		{
			_customCheckBox.IsChecked = checkedState;
		}


		private void CheckboxPropertyChanged(CustomCheckBox customCheckBox, string propertyName)
		{
			if (propertyName is null || CustomCheckBox.IsCheckedProperty.PropertyName == propertyName)
			{
				_nativeCheckBox.State = customCheckBox.IsChecked;
			}

			if (propertyName is null || CustomCheckBox.ColorProperty.PropertyName == propertyName)
			{
				SetColor(customCheckBox.Color);
			}
		}

		private void SetColor(Color color)
		{
			// ColorStateList uses the first state set that matches; since every entry maps to the
			// same color, the tint is identical in all states.
			int[][] colorStates =
			{
				new[] {global::Android.Resource.Attribute.StateEnabled},
				new[] {-global::Android.Resource.Attribute.StateEnabled},
				new[] {global::Android.Resource.Attribute.StateChecked},
				new[] { -global::Android.Resource.Attribute.StateChecked },
				new[] { global::Android.Resource.Attribute.StatePressed }
			};

			var androidColor = color.ToAndroid();

			int[] colors =
			{
				androidColor, //enabled
				androidColor, //disabled
				androidColor, //checked
				androidColor, //unchecked
				androidColor  //pressed
			};

			_nativeCheckBox.ButtonTintList = new ColorStateList(colorStates, colors);
		}
	}
}
