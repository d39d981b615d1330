/*
 * Base FrameLayout for a draggable control made of a background view and a TrackPoint knob. The
 * constructor builds a ManipulatorModel from the params and asks the subclass for the knob and the
 * background. It then wires the knob model's StartMoving, Move and Stop events into the model's
 * ITouchListener methods and adds both views, background first so the knob draws above it. Clear
 * removes that wiring, and UpdateViewParams re-applies sizes when UpdateSize runs.
 */
using System;
using System.Drawing;
using Common.Util;
using Android.Content;
using Android.Views;
using Android.Widget;
using Brirarel.Models;

namespace Brirarel.UIControls.Manipulators
{
    public abstract class Manipulator : FrameLayout
    {
        private readonly View _backgroundView;
        private readonly TrackPoint _trackPoint;

        protected Manipulator(Context context, ManipulatorViewParams viewParams, bool stepMode, bool supportDiagonalCommand) : base(context)
        {
            Model = new ManipulatorModel(viewParams.Type, stepMode, supportDiagonalCommand, viewParams.TrackPointMaxOffset);

            // Both factory methods run inside this base constructor, before any subclass
            // constructor body, so overrides can rely only on their arguments.
            _trackPoint = CreateTrackPoint(context, viewParams);
            // Must come after the knob exists, because Enable forwards to _trackPoint.
            Enable = true;
            _backgroundView = CreateBackgroundView(context, viewParams);

            InitializeView(viewParams);
        }

        public ManipulatorModel Model { get; }


        public bool Enable
        {
            get { return _trackPoint.Enable; }
            set { _trackPoint.Enable = value; }
        }

        public void Clear()
        {
            // The cast throws unless ManipulatorModel implements ITouchListener; the same holds in
            // SetHandlers.
            var touchListener = (ITouchListener)Model;
            _trackPoint.Model.StartMoving -= touchListener.TrackPointStartedMoving;
            _trackPoint.Model.Move -= touchListener.TrackPointMoved;
            _trackPoint.Model.Stop -= touchListener.TrackPointFinishedMoving;
        }

        /// <summary> 
        /// При изменении ориентации экрана необходимо изменить размеры дочерних элементов
        /// </summary> 
        public abstract void UpdateSize(Size displaySize);

        protected void UpdateViewParams(ManipulatorViewParams viewParams)
        {
            _backgroundView.LayoutParameters = viewParams.BackgroundLayoutParams;
            _trackPoint.SetMaxOffset(viewParams.TrackPointMaxOffset);
            LayoutParameters = viewParams.ManipulatorLayoutParams;
        }

        protected abstract TrackPoint CreateTrackPoint(Context c, ManipulatorViewParams viewParams);
        protected abstract View CreateBackgroundView(Context c, ManipulatorViewParams viewParams);

        private void InitializeView(ManipulatorViewParams viewParams)
        {
            SetHandlers();
            LayoutParameters = viewParams.ManipulatorLayoutParams;
            AddView(_backgroundView);
            AddView(_trackPoint);
        }

        private void SetHandlers()
        {
            var touchListener = (ITouchListener)Model;
            _trackPoint.Model.StartMoving += touchListener.TrackPointStartedMoving;
            _trackPoint.Model.Move += touchListener.TrackPointMoved;
            _trackPoint.Model.Stop += touchListener.TrackPointFinishedMoving;
        }
    }
}
