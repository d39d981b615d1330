/*
 * Binds one push-notification row. It shows the date, channel, body and sender, and has buttons
 * that raise navigation events. When the row's root is a HorizontalSwipeLayout, the inner root
 * view slides to reveal a delete button. Tapping it toggles a details panel, which grows or
 * shrinks through the two Animation classes below. Those animations resize the details panel and
 * the delete button together, and keep swiping off from the start of an expansion until a collapse
 * finishes. Animation length is worked out from the details panel's measured height.
 */
using System;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Core.Helpers.Localization;
using Brirarel.Views;

namespace Brirarel.UIControls.ViewHolders
{
    public class PushNotificationViewHolder : RecyclerView.ViewHolder
    {
        /// <summary>
        /// View-type number 2, distinct from PushLogSectionViewHolder's 1.
        /// </summary>
        public static readonly int Type = 2;

        private readonly Animation _expandAnimation;
        private readonly Animation _collapseAnimation;

        public event EventHandler DeleteButtonClicked;
        public event EventHandler NavigateToArchiveButtonTapped;
        public event EventHandler NavigateToRealtimeCameraButtonTapped;

        public LinearLayout DetailsView { get; set; }

        public RelativeLayout Container { get; set; }

        public ImageButton DeleteButton { get; set; }

        public AppCompatButton ToArchiveButton { get; set; }

        public AppCompatButton ToRealtimeButton { get; set; }

        public HorizontalSwipeLayout SwipeLayout { get; set; }

        public TextView DateTextView { get; set; }

        public AppCompatTextView ChannelNameTextView { get; set; }

        public AppCompatTextView MessageBodyTextView { get; set; }
        
        public AppCompatTextView SenderNameTextView { get; set; }

        public PushNotificationViewHolder(View itemView) : base(itemView)
        {
            DetailsView = itemView.FindViewById<LinearLayout>(Resource.Id.container_details);
            // Measured here so that MeasuredHeight can size and time both animations further down.
            DetailsView.Measure(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            
            DateTextView = itemView.FindViewById<TextView>(Resource.Id.tv_push_notification_date);
            
            ToArchiveButton = itemView.FindViewById<AppCompatButton>(Resource.Id.button_go_to_archive);
            ToRealtimeButton = itemView.FindViewById<AppCompatButton>(Resource.Id.button_go_to_realtime);

            ChannelNameTextView = itemView.FindViewById<AppCompatTextView>(Resource.Id.tv_push_notification_channel_name);
            MessageBodyTextView = itemView.FindViewById<AppCompatTextView>(Resource.Id.tv_push_notification_body);
            SenderNameTextView = itemView.FindViewById<AppCompatTextView>(Resource.Id.tv_push_notification_server_name);

            ToArchiveButton.Text = LocalizationResource.GoToArchive;
            ToRealtimeButton.Text = LocalizationResource.GoToCamera;

            // A clickable details panel takes the touches inside it, so they are handled there.
            DetailsView.Clickable = true;
            ToArchiveButton.Click += (sender, args) =>
            {
                RaiseNavigateToArchiveButtonTapped(itemView);
            };

            ToRealtimeButton.Click += (sender, args) =>
            {
                RaiseNavigateToRealtimeCameraButtonTapped(itemView);
            };

            var viewToDrag = itemView.FindViewById<RelativeLayout>(Resource.Id.root);

            // The swipe, delete and expand/collapse wiring exists only when the item root is a
            // HorizontalSwipeLayout. Otherwise DeleteButton and SwipeLayout remain null.
            SwipeLayout = itemView as HorizontalSwipeLayout;

            if (SwipeLayout != null)
            {
                SwipeLayout.OuterView = viewToDrag;
                
                DeleteButton = itemView.FindViewById<ImageButton>(Resource.Id.button_delete_push_notification);

                DeleteButton.Click += (sender, args) =>
                {
                    // Deletion is reported only while IsCollapsed is true. Taps in any other state
                    // are ignored.
                    if (SwipeLayout.IsCollapsed)
                    {
                        RaiseDeleteButtonClicked(itemView);
                    }
                };

                SwipeLayout.HiddenInnerView = DeleteButton;
                // The handler reads the two animation fields when it runs. That happens after the
                // constructor has assigned them further down.
                SwipeLayout.OuterViewTapped += (sender, args) =>
                {
                    SwipeLayout.IsCollapsed = !SwipeLayout.IsCollapsed;

                    if (DetailsView.Visibility == ViewStates.Gone)
                    {
                        // Starting from a height of 1 keeps the first layout after becoming
                        // visible from showing the panel at its previous height before the
                        // expansion begins.
                        DetailsView.LayoutParameters.Height = 1;
                        DetailsView.Visibility = ViewStates.Visible;
                        // Which view hosts the animation does not matter for sizing, because the
                        // animation itself sets the heights of the details panel and the delete
                        // button.
                        viewToDrag.StartAnimation(_expandAnimation);
                    }
                    else
                    {
                        viewToDrag.StartAnimation(_collapseAnimation);
                    }
                };
            }

            // Despite its name, this holds the details panel's measured height, used as the fully
            // expanded height.
            var width = DetailsView.MeasuredHeight;
            // About 4 ms per density-independent pixel. For example, 240 px at density 2 is 120
            // dp, which gives 480 ms.
            var duration = (int) (width / itemView.Context.Resources.DisplayMetrics.Density * 4);

            _expandAnimation = new DetailsExpandAnimation(DetailsView, width, DeleteButton, SwipeLayout)
            {
                Duration = duration
            };

            _collapseAnimation = new DetailsCollapseAnimation(DetailsView, width, DeleteButton, SwipeLayout)
            {
                Duration = duration
            };
        }

        private void RaiseDeleteButtonClicked(object sender)
        {
            DeleteButtonClicked?.Invoke(sender, EventArgs.Empty);
        }
        
        private void RaiseNavigateToArchiveButtonTapped(object sender)
        {
            NavigateToArchiveButtonTapped?.Invoke(sender, EventArgs.Empty);
        }
        
        private void RaiseNavigateToRealtimeCameraButtonTapped(object sender)
        {
            NavigateToRealtimeCameraButtonTapped?.Invoke(sender, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Grows the details panel and the hidden delete button from 0 to the target height together.
    /// Swipe stays disabled for the whole expansion.
    /// </summary>
    public class DetailsExpandAnimation : Animation
    {
        private readonly View _hiddenView;
        private readonly View _details;
        private readonly int _targetHeight;
        private readonly HorizontalSwipeLayout _swipeLayout;

        public DetailsExpandAnimation(View details, int targetHeight, View hiddenView, HorizontalSwipeLayout swipeLayout)
        {
            _details = details;
            _targetHeight = targetHeight;
            _hiddenView = hiddenView;
            _swipeLayout = swipeLayout;
        }

        protected override void ApplyTransformation(float interpolatedTime, Transformation t)
        {
            // Set on every frame. Only the collapse animation turns swiping back on.
            _swipeLayout.EnableSwipe = false;

            // Linear in the interpolated time. For a target of 240, t = 0.5 gives 120.
            var newHeight = (int)(_targetHeight * interpolatedTime);
            _hiddenView.LayoutParameters.Height = newHeight;
            _details.LayoutParameters.Height = newHeight;
            _details.RequestLayout();
            _hiddenView.RequestLayout();
        }

        /// <summary>
        /// True because each frame changes layout heights, not just a drawing transform.
        /// </summary>
        public override bool WillChangeBounds()
        {
            return true;
        }
    }

    /// <summary>
    /// Shrinks the details panel and the delete button from the initial height to 0. On the last
    /// frame it hides the panel and turns swiping back on.
    /// </summary>
    public class DetailsCollapseAnimation : Animation
    {
        private readonly View _details;
        private readonly View _hiddenView;
        private readonly int _initialHeight;
        private readonly HorizontalSwipeLayout _swipeLayout;

        public DetailsCollapseAnimation(View details, int initialHeight, View hiddenView, HorizontalSwipeLayout swipeLayout)
        {
            _details = details;
            _initialHeight = initialHeight;
            _hiddenView = hiddenView;
            _swipeLayout = swipeLayout;
        }

        protected override void ApplyTransformation(float interpolatedTime, Transformation t)
        {
            // Only the frame with interpolated time exactly 1 hides the panel, trims the button by
            // one pixel and re-enables swipe.
            if (interpolatedTime == 1)
            {
                _details.Visibility = ViewStates.Gone;
                _hiddenView.LayoutParameters.Height = _hiddenView.LayoutParameters.Height - 1;
                _hiddenView.RequestLayout();

                _swipeLayout.EnableSwipe = true;
            }
            else
            {
                // For an initial height of 240, t = 0.25 gives 240 - 60 = 180.
                var newHeight = _initialHeight - (int)(_initialHeight * interpolatedTime);
                
                _details.LayoutParameters.Height = newHeight;
                _hiddenView.LayoutParameters.Height = newHeight;
                _hiddenView.RequestLayout();
                _details.RequestLayout();
            }
        }

        public override bool WillChangeBounds()
        {
            return true;
        }
    }
}
