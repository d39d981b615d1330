/*
 * Abstract Xamarin.Forms view that the renderer below hosts. Subclasses inflate native Android
 * content into the renderer's container and react to orientation, lifecycle and disposal calls.
 * They also switch the grid, the camera in a cell, or a full-screen live or archive channel. The
 * renderer calls OnCreateView, OnScreenOrientationChanged, OnDisappearing and Dispose.
 */
using Android.Content.Res;
using Android.Views;
using Core.Helpers.NativeMultipictureCompatibility;
using Core.Helpers.Storage;
using Prism.AppModel;
using System;
using Xamarin.Forms;
using View = Xamarin.Forms.View;

namespace Brirarel.NativeUICompatibility.Android
{
    abstract class BaseMultipictureNativeView : View, IMultipictureNativeView
    {
        /// <summary>
        /// Each access reads MainActivity.Instance again, so subclasses get the activity current at
        /// call time rather than one captured at construction.
        /// </summary>
        protected global::Android.App.Activity Activity => MainActivity.Instance;

        /// <summary>
        /// Carries the grid cell index and the camera id requested for that cell.
        /// </summary>
        public abstract event EventHandler<(int cellIndex, Guid cameraId)> ChangeCameraForPositionRequested;

        public abstract bool CanDisplayView(GridView view);

        public abstract View CreateFormsView();

        public abstract void OnCreateView(LayoutInflater inflater, ViewGroup container);

        public abstract void OnScreenOrientationChanged(Orientation orientation);

        public abstract void ChangeView(GridView view, bool isTabbedViewRenderingCompleted = true);

        public abstract void OpenChannelInFullScreen(Guid channelId);

        public abstract void OpenChannelInCell(Guid cameraId, int cellIndex);

        public abstract void OpenArchiveInFullScreen(Guid serverId, Guid channelId, DateTime timestamp);

        #region IPageLifecycleAware        

        public abstract void OnAppearing();

        public abstract void OnDisappearing();

        public abstract void Dispose();

        #endregion
    }
}
