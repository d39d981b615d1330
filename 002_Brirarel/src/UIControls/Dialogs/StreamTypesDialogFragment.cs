using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.Content.Res;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Brirarel.Interfaces;
using Brirarel.UIControls.Adapters;
using Common.Helpers;
using Core.Helpers.Localization;
using Core.Helpers.Settings;

namespace Brirarel.UIControls.Dialogs
{
    /// <summary>
    /// Bottom sheet of the fullscreen video qualities, the stored one marked. Picking one stores it
    /// in the video settings and closes the sheet. However the sheet closes, picked or not, the
    /// activity then hears OnStreamTypeChanged and reopens the stream at the stored quality.
    /// </summary>
    public class StreamTypesDialogFragment : BottomSheetDialogFragment
    {
        public static readonly string DialogTag = "Stream Type Dialog";

        private readonly IAppSettingsManager _appSettingsManager = new AppSettingsManager();

        private StreamTypesAdapter _streamTypesAdapter;

        private RecyclerView _streamTypesView;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.FragmentStreamTypes, container, false);
            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            var streamTypes = new List<StreamType> { StreamType.highres, StreamType.midres, StreamType.autoqua, StreamType.maxres };
            var selectedColor = new Color(ResourcesCompat.GetColor(Resources, Resource.Color.colorAccent, null));
            _streamTypesView = view.FindViewById<RecyclerView>(Resource.Id.RecyclerViewStreamTypes);
            _streamTypesAdapter = new StreamTypesAdapter(streamTypes, _appSettingsManager.GetVideoSettings().LastSelectedStreamType, selectedColor);
            _streamTypesAdapter.StreamTypeSelected += OnStreamTypeSelected;

            _streamTypesView.SetLayoutManager(new LinearLayoutManager(Context));
            _streamTypesView.SetAdapter(_streamTypesAdapter);
            var dialogHeader = view.FindViewById<TextView>(Resource.Id.StreamTypesTitle);
            dialogHeader.Text = LocalizationResource.VideoQuality;
        }

        /// <summary>
        /// Heard however the dialog closes: after a pick, or swiped away or cancelled without one.
        /// </summary>
        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);
            (Context as ICommonCommandsListener)?.OnStreamTypeChanged();
        }

        private void OnStreamTypeSelected(View view)
        {
            // -1 means the row is no longer bound to an adapter position, so the tap is ignored.
            var position = _streamTypesView.GetChildAdapterPosition(view);
            if (position == -1)
            {
                return;
            }

            var videoSettings = _appSettingsManager.GetVideoSettings();
            videoSettings.LastSelectedStreamType = _streamTypesAdapter.StreamTypes[position];
            _appSettingsManager.SaveVideoSettings(videoSettings);
            Dismiss();
        }
    }
}
