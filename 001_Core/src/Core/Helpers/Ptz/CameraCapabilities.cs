/*
 * Describes what a PTZ camera reports it can do, plus its resolution. PtzRequester fills these
 * classes from the getcapabilities XML through XmlSerializer and checks them before sending move,
 * zoom and move-to commands. The computed properties derive overall movement support from the two
 * direction fields.
 */
using Core.Helpers.Storage;

namespace Core.Helpers.Ptz
{
    public class PtzCapabilities
    {
        public bool HomePositionSupports;
        public bool MoveToSupports;                                     
        public bool AreaZoomSupports;                                                                       
        public bool ZoomSupports;                                                                                                                                    
        public bool ContiniousZoomSupports;                                                                     
        public bool AbsoluteZoomSupports;                                   
        public bool MaxMinZoomSupports;
        public bool AutoFocusSupports;                                          
        public bool ManualFocusSupports;
        public bool ContiniousFocusSupports;
        public bool AutoIrisSupports;                                       
        public bool ManualIrisSupports;
        public bool InfraredLightSupports;                                      
        public bool WipersControlSupports;
        public bool WasherControlSupports; 
        public PanTiltDirection SupportedStepMoveDirections;
        /// <summary>
        /// True when either step or continuous movement lists any direction other than None.
        /// </summary>
        public bool SupportMoving =>
            SupportedStepMoveDirections != PanTiltDirection.None ||
            SupportedContiniousMoveDirections != PanTiltDirection.None;

        public bool ContiniousMovingSupports =>
            SupportedContiniousMoveDirections != PanTiltDirection.None;

        /// <summary>
        /// Uses equality, so only a direction value exactly equal to Diagonal counts.
        /// </summary>
        public bool SupportDiagonalMoving =>
            SupportedStepMoveDirections == PanTiltDirection.Diagonal ||
            SupportedContiniousMoveDirections == PanTiltDirection.Diagonal;

        /// <summary>
        /// Defaults to Any, so when the deserialized XML leaves this element out, the camera counts
        /// as supporting continuous moves and PtzRequester sends startmove rather than move.
        /// </summary>
        public PanTiltDirection SupportedContiniousMoveDirections = PanTiltDirection.Any;
    }

    public class CameraCapabilities
    {
        public PtzCapabilities PtzCapabilities;
        /// <summary>
        /// PtzRequester reads Width and Height from this to scale MoveTo points; when it is null
        /// they keep their previous values, which start at zero.
        /// </summary>
        public Resolution Resolution;
    }
}
