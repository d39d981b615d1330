/*
 * Asks the user for a one-to-five star rating with optional feedback. It reports each choice
 * through events: the rating on a star tap, the don't-ask-again checkbox, cancel and the final
 * rate. Whether the checkbox shows comes from the argument bundle and is kept in the saved state.
 * OnCreateView wires every control. After that, OnStarClicked switches between the thank-you
 * message and the feedback field and enables Rate. OnDestroy drops all subscribers.
 */
using System;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;
using Android.Support.V4.Content.Res;
using Android.Support.Design.Widget;
using Core.Helpers.Localization;
using Core.Helpers.Logging;
using Manager;

namespace Brirarel.UIControls.Dialogs
{
    internal class RatingReviewAlertDialogFragment : DialogFragment
    {
        /// <summary>
        /// The same key is used in both the arguments and the saved state.
        /// </summary>
        private static readonly string RatingCheckboxVisibleBundleKey = "com.brirarel.mobile.RatingCheckboxVisible";

        /// <summary>
        /// The stars in rating order, so index 0 is one star and index 4 is five.
        /// </summary>
        private ImageView[] _stars;
        private bool _dontAskAgainVisible;
        private TextView _title;
        private ImageView _oneStar;
        private ImageView _twoStar;
        private ImageView _threeStar;
        private ImageView _fourStar;
        private ImageView _fiveStar;
        private TextView _message;
        private TextInputLayout _feedbackLayout;
        private TextInputEditText _feedback;
        private CheckBox _dontAskAgain;
        private Button _done;
        private Button _cancel;

        public event Action<int> RatingChanged;
        public event Action<bool> NeverAskAgainValueChanged;
        public event Action RateOfAppCanceled;
        public event Action<string> AppRated;

        public RatingReviewAlertDialogFragment()
        {
        }

        public RatingReviewAlertDialogFragment(IntPtr intPtr, JniHandleOwnership ownership) : base(intPtr, ownership)
        {
        }

        public static RatingReviewAlertDialogFragment NewInstance(bool isDontAskAgainCheckboxVisible)
        {
            var dialog = new RatingReviewAlertDialogFragment();
            var args = new Bundle();
            args.PutBoolean(RatingCheckboxVisibleBundleKey, isDontAskAgainCheckboxVisible);
            dialog.Arguments = args;
            return dialog;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (savedInstanceState != null)
            {
                // A missing key counts as visible. With no saved state and no arguments, the field
                // keeps its default of false and the checkbox is hidden.
                _dontAskAgainVisible = savedInstanceState.GetBoolean(RatingCheckboxVisibleBundleKey, true);
                return;
            }

            if (Arguments != null)
            {
                _dontAskAgainVisible = Arguments.GetBoolean(RatingCheckboxVisibleBundleKey, true);
            }
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            outState.PutBoolean(RatingCheckboxVisibleBundleKey, _dontAskAgainVisible);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.RatingReviewAlertDialogue, container);
            _title = view.FindViewById<TextView>(Resource.Id.Title);
            _oneStar = view.FindViewById<ImageView>(Resource.Id.OneStar);
            _twoStar = view.FindViewById<ImageView>(Resource.Id.TwoStar);
            _threeStar = view.FindViewById<ImageView>(Resource.Id.ThreeStar);
            _fourStar = view.FindViewById<ImageView>(Resource.Id.FourStar);
            _fiveStar = view.FindViewById<ImageView>(Resource.Id.FiveStar);
            _message = view.FindViewById<TextView>(Resource.Id.Message);
            _feedbackLayout = view.FindViewById<TextInputLayout>(Resource.Id.DeveloperFeedbackLayout);
            _feedback = view.FindViewById<TextInputEditText>(Resource.Id.DeveloperFeedback);
            _dontAskAgain = view.FindViewById<CheckBox>(Resource.Id.DontAskAgain);
            _done = view.FindViewById<Button>(Resource.Id.RatingReviewDone);
            _cancel = view.FindViewById<Button>(Resource.Id.RatingReviewCancel);
            // The array order must match the indexes passed to OnStarClicked below.
            _stars = new ImageView[]
            {
                _oneStar,
                _twoStar,
                _threeStar,
                _fourStar,
                _fiveStar
            };

            _oneStar.Click += (sender, e) => OnStarClicked(0);
            _twoStar.Click += (sender, e) => OnStarClicked(1);
            _threeStar.Click += (sender, e) => OnStarClicked(2);
            _fourStar.Click += (sender, e) => OnStarClicked(3);
            _fiveStar.Click += (sender, e) => OnStarClicked(4);

            // All stars start gray, meaning no rating yet.
            foreach (var star in _stars)
            {
                star.SetColorFilter(Color.Gray);
            }

            _title.Text = LocalizationResource.LikeMc;
            _message.Text = LocalizationResource.PleaseRateApp;
            _done.Text = LocalizationResource.Rate;
            _cancel.Text = LocalizationResource.Hide;
            _dontAskAgain.Text = LocalizationResource.DoNotShowAgain;
            _feedbackLayout.Hint = LocalizationResource.DeveloperFeedback;

            // Hidden with Gone, so the checkbox takes no room.
            if (!_dontAskAgainVisible)
            {
                _dontAskAgain.Visibility = ViewStates.Gone;
            }

            // The feedback field stays hidden until a rating of three or less is chosen.
            _feedbackLayout.Visibility = ViewStates.Gone;
            _dontAskAgain.CheckedChange += OnCheckboxValueChanged;

            _done.Click += OnRatingReviewFinished;
            // Rate stays disabled and gray until the first star tap, so AppRated is never raised
            // without a rating.
            _done.Enabled = false;
            _done.SetTextColor(Color.Gray);

            _cancel.Click += OnRatingReviewCanceled;
            // Dialog already exists when OnCreateView runs. A touch outside then leaves it open,
            // so the user must answer with Rate or Hide.
            Dialog.SetCanceledOnTouchOutside(false);

            return view;
        }

        public override void OnDestroy()
        {
            // Clearing the events drops the presenter's handlers, so a destroyed fragment keeps no
            // references to them.
            RatingChanged = null;
            NeverAskAgainValueChanged = null;
            RateOfAppCanceled = null;
            AppRated = null;
            base.OnDestroy();
        }

        private void OnStarClicked(int starPosition)
        {
            // A position past the fifth star closes the dialog without raising any event.
            if (starPosition > 4)
            {
                Dismiss();
                return;
            }

            // Index 3 or 4 (four or five stars) shows the message and hides feedback. Index 0 to 2
            // (one to three stars) shows the feedback field. For example, tapping the second star
            // passes 1 and opens feedback.
            if (starPosition > 2)
            {
                _feedbackLayout.Visibility = ViewStates.Gone;
                _message.Visibility = ViewStates.Visible;
            }
            else
            {
                _feedbackLayout.Visibility = ViewStates.Visible;
                _message.Visibility = ViewStates.Gone;
            }


            var resourceColor =
                ResourcesCompat.GetColor(Resources, Resource.Color.colorAccent, null);

            var colorAccent = new Color(resourceColor);
            _done.SetTextColor(colorAccent);
            _done.Enabled = true;

            // Subscribers get the rating from one to five; index 2 is reported as 3.
            RatingChanged?.Invoke(starPosition + 1);

            try
            {
                // Fills stars up to the tapped one and grays the rest. With index 2, stars 0 to 2
                // turn orange and 3 and 4 gray.
                for (int i = 0; i < _stars.Length; ++i)
                {
                    if (i <= starPosition)
                    {
                        _stars[i].SetColorFilter(Color.Orange);
                    }
                    else
                    {
                        _stars[i].SetColorFilter(Color.Gray);
                    }
                }
            }
            catch (Exception ex)
            {
                AndroidApplicationManager.Log.LogError(ex, "05a3c4dc-e794-43d4-88c9-7425ee6a4971",
                    "Ошибка обработки нажатия на звезду в окошке отзывов", false);
            }
        }

        private void OnCheckboxValueChanged(object sender, CompoundButton.CheckedChangeEventArgs e) =>
            NeverAskAgainValueChanged?.Invoke(e.IsChecked);

        private void OnRatingReviewCanceled(object sender, EventArgs e)
        {
            RateOfAppCanceled?.Invoke();
            Dismiss();
        }

        private void OnRatingReviewFinished(object sender, EventArgs e)
        {
            // Sends the feedback text whatever the rating, so text typed while the field showed
            // for a low rating is still sent after a higher star hides it.
            AppRated?.Invoke(_feedback.Text);
            Dismiss();
        }
    }
}
