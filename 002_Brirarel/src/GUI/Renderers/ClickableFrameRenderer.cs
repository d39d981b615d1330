/*
 * Turns raw Android touch events on a ClickableFrame into pressed, released and clicked
 * notifications for its ClickGestureRecognizer instances. The touch handler is hooked when the
 * frame first gets an element that carries at least one such recognizer, and unhooked in Dispose.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Views;
using Core.Helpers.GUI.CommonViews;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ClickGestureRecognizer = Core.Helpers.GUI.CommonViews.ClickGestureRecognizer;

[assembly: ExportRenderer(typeof(ClickableFrame), typeof(Brirarel.GUI.Renderers.ClickableFrameRenderer))]
namespace Brirarel.GUI.Renderers
{
	public class ClickableFrameRenderer : Xamarin.Forms.Platform.Android.AppCompat.FrameRenderer
	{
		public ClickableFrameRenderer(Context c) : base(c) {}

		protected override void OnElementChanged(ElementChangedEventArgs<Frame> e)
		{
			base.OnElementChanged(e);

			// Only the first attach subscribes, so re-binding an element does not add a second
			// Touch handler.
			if (e.OldElement != null) return;

			if (!e.NewElement.GestureRecognizers.Any()) return;

			// Matching uses the exact type, so subclasses of ClickGestureRecognizer do not enable
			// touch handling.
			if (e.NewElement.GestureRecognizers.Any(x => x.GetType() == typeof(ClickGestureRecognizer)))
			{
				Control.Touch += ControlOnTouch;
			}
		}

		protected override void Dispose(bool disposing)
		{
			Control.Touch -= ControlOnTouch;
			base.Dispose(disposing);
		}

		private void ControlOnTouch(object sender, TouchEventArgs e)
		{
			var eventMotionAction = e.Event.Action;
			var motionEvent = e.Event;
			var x = motionEvent.GetX();
			var y = motionEvent.GetY();
			
			switch (eventMotionAction)
			{
				case MotionEventActions.Cancel:
					foreach (var gestureRecognizer in Element.GestureRecognizers.Where(x => x.GetType() == typeof(ClickGestureRecognizer)))
					{
						(gestureRecognizer as ClickGestureRecognizer)?.SendReleased();
					}
					break;
				case MotionEventActions.Down:
					foreach (var gestureRecognizer in Element.GestureRecognizers.Where(x => x.GetType() == typeof(ClickGestureRecognizer)))
					{
						(gestureRecognizer as ClickGestureRecognizer)?.SendPressed();
					}
					break;
				case MotionEventActions.Up:
					// A lift outside the control's bounds counts as a release, not a click: with
					// Width 200, x = 210 or x = -3 gives released.
					var released = x < 0 || y < 0 || x > Control.Width || y > Control.Height;

					foreach (var gestureRecognizer in Element.GestureRecognizers.Where(x => x.GetType() == typeof(ClickGestureRecognizer)))
					{
                        var recognizer = gestureRecognizer as ClickGestureRecognizer;

						if (released)
							recognizer?.SendReleased();
						else
							recognizer?.SendClicked();
					}
					break;
				// Movement is ignored; only the final Up position decides between click and
				// release.
				case MotionEventActions.Move:

					break;
			}
		}
	}
}
