/*
 * Offers a bottom sheet of a camera's user scenarios and runs the one the user taps. The server
 * and camera Guids travel as strings through the arguments and then the saved state. The servers
 * storage comes from the hosting FullscreenActivity on attach. OnViewCreated resolves the server
 * and the camera's scenarios and dismisses the sheet when none exist. A tap builds connection
 * parameters from the server's address and credentials, activates the scenario for the camera,
 * then dismisses. UserScenariosDialogListener opens the sheet fully expanded.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Support.Design.Widget;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Core.Helpers.Logging;
using Core.Helpers.Storage;
using Brirarel.Controllers;
using Manager;
using Brirarel.UIControls.Adapters;
using Brirarel.Util;
using ConnectionParams = Core.Helpers.ConnectionParameters.ServerConnectionParams;

namespace Brirarel.UIControls.Dialogs
{
    public class UserScenariosDialogFragment : BottomSheetDialogFragment
    {
        private static readonly string ServersStorageIdBundleKey = "com.brirarel.mobile.ConnectedServer";
        private static readonly string ConnectedCameraBundleKey = "com.brirarel.mobile.ConnectedCamera";

        private Guid _connectedCameraId;

        private IServer _connectedServer;

        private UserScenariosAdapter _userScenariosAdapter;

        private RecyclerView _userScenariosView;

        private IServersStorage _serversStorage;


        public static UserScenariosDialogFragment NewInstance(Guid connectedServerId, Guid connectedCameraId)
        {
            var dialogFragment = new UserScenariosDialogFragment();
            var args = new Bundle();
            args.PutString(ServersStorageIdBundleKey, connectedServerId.ToString());
            args.PutString(ConnectedCameraBundleKey, connectedCameraId.ToString());
            dialogFragment.Arguments = args;
            return dialogFragment;
        }

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);
            // Only a FullscreenActivity host supplies storage; under any other host
            // _serversStorage stays null and the server lookup in OnViewCreated cannot run.
            if (Context is FullscreenActivity activity)
            {
                _serversStorage = activity.ServersStorage;
            }
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Keeps this instance, with its fields, across configuration changes.
            RetainInstance = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.FragmentConnectedCameraScenarios, container, false);
            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            string serverIdString, connectedCameraIdString;
            // Saved state is preferred over the arguments. With neither, the view is left empty
            // and the sheet is not dismissed.
            if (savedInstanceState != null)
            {
                serverIdString = savedInstanceState.GetString(ServersStorageIdBundleKey, string.Empty);
                connectedCameraIdString = savedInstanceState.GetString(ConnectedCameraBundleKey, string.Empty);
            }
            else if (Arguments != null)
            {
                serverIdString = Arguments.GetString(ServersStorageIdBundleKey, string.Empty);
                connectedCameraIdString = Arguments.GetString(ConnectedCameraBundleKey, string.Empty);
            }
            else
            {
                return;
            }

            var serverId = Guid.Empty;
            if (!string.IsNullOrEmpty(serverIdString))
            {
                // An unparsable string leaves Guid.Empty, which is then passed to GetServer.
                Guid.TryParse(serverIdString, out serverId);
            }

            if (!string.IsNullOrEmpty(connectedCameraIdString))
            {
                // On a failed parse TryParse also sets _connectedCameraId to Guid.Empty.
                Guid.TryParse(connectedCameraIdString, out _connectedCameraId);
            }

            _connectedServer = _serversStorage.GetServer(serverId);

            // Takes the first active channel whose CameraId matches. No match gives null, and so
            // does a channel whose UserScenarios is null.
            var userScenarios = _connectedServer.ServerConfig.ActiveChannels.ToList()
                .FirstOrDefault(cam => cam.CameraId == _connectedCameraId)?.UserScenarios.ToList();

            // A missing camera and an empty scenario list end the same way: an error log and an
            // immediate Dismiss.
            if (userScenarios == null || userScenarios.Count == 0)
            {
                AndroidApplicationManager.Log.LogError("802d57ed-e799-48c6-9f19-89d4343b4d4d",
                    "No custom scenarios found, dismissing dialog");
                Dismiss();
                return;
            }

            _userScenariosView = view.FindViewById<RecyclerView>(Resource.Id.RecyclerViewUserScenarios);
            _userScenariosAdapter = new UserScenariosAdapter(userScenarios);
            // The async lambda is not awaited by the adapter.
            _userScenariosAdapter.UserScenarioSelected += async element => await OnUserScenariosActionAsync(element);

            var layout = new LinearLayoutManager(Context);
            _userScenariosView.SetLayoutManager(layout);
            _userScenariosView.SetAdapter(_userScenariosAdapter);
            var dialogHeader = view.FindViewById<TextView>(Resource.Id.ConnectedCameraTitle);
            dialogHeader.Text = Core.Helpers.Localization.LocalizationResource.StartScenario;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var dialog = base.OnCreateDialog(savedInstanceState);
            dialog.SetOnShowListener(new UserScenariosDialogListener());

            return dialog;
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // Stores the storage id of the server in use.
            outState.PutString(ServersStorageIdBundleKey, _connectedServer.ServersStorageId.ToString());
            outState.PutString(ConnectedCameraBundleKey, _connectedCameraId.ToString());
        }

        private async Task OnUserScenariosActionAsync(View view)
        {
            // -1 means the tapped view no longer has an adapter position, and the tap is ignored.
            var position = _userScenariosView.GetChildAdapterPosition(view);
            if (position == -1)
            {
                return;
            }

            var connectionParams = new ConnectionParams(_connectedServer.IpAddress, _connectedServer.User,
                _connectedServer.Password, _connectedServer.IsActiveDirectoryUser);

            // The position indexes the same list the adapter shows.
            var selectedUserScenario = _userScenariosAdapter.UserScenarios[position];
            var userScenarioActivator = new UserScenarioActivator(Context, connectionParams);
            await userScenarioActivator.ActivateUserScenarioAsync(selectedUserScenario, _connectedCameraId);
            // Dismisses only after activation finishes; an exception from the activation skips the
            // dismiss.
            Dismiss();
        }
    }

    public class UserScenariosDialogListener : Java.Lang.Object, IDialogInterfaceOnShowListener
    {
        public void OnShow(IDialogInterface dialog)
        {
            // The sheet's view is found by the ListCameraScenarios id, and the dialog must be a
            // BottomSheetDialog for the cast.
            var bottomSheet = ((BottomSheetDialog) dialog).FindViewById(Resource.Id.ListCameraScenarios);
            BottomSheetBehavior.From(bottomSheet).State = BottomSheetBehavior.StateExpanded;
            // With SkipCollapsed and Hideable both set, dragging the sheet down hides it instead
            // of stopping at the peek height.
            BottomSheetBehavior.From(bottomSheet).SkipCollapsed = true;
            BottomSheetBehavior.From(bottomSheet).Hideable = true;
        }
    }
}
