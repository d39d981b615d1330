using System;

namespace Core.Helpers.Helpers
{
    /// <summary>
    /// Decides how a frame is fitted into its view from the proportions setting.
    /// </summary>
    public static class ProportionsModeCalculator
    {
        /// <summary>
        /// How far the frame's width-to-height ratio may be from the view's for Auto to stretch
        /// it: 0.2 stretches a 16:9 frame into a 16:10 view (10% apart) but keeps a 4:3 frame in a
        /// 16:9 view (33% apart) in proportion.
        /// </summary>
        private const double MaxAutoStretchDistortion = 0.2;

        /// <summary>
        /// Stretch when the frame fills the view whatever its proportions, Save when it keeps
        /// them. Auto stretches only frames whose proportions are close to the view's; a frame or
        /// view without a size yet keeps its proportions.
        /// </summary>
        public static ProportionMode CalculateProportionsMode(ProportionMode mode, int frameWidth, int frameHeight,
            int viewWidth, int viewHeight)
        {
            switch (mode)
            {
                case ProportionMode.NotSave:
                    return ProportionMode.Stretch;
                case ProportionMode.Auto:
                    if (frameWidth <= 0 || frameHeight <= 0 || viewWidth <= 0 || viewHeight <= 0)
                    {
                        return ProportionMode.Save;
                    }

                    var frameRatio = (double) frameWidth / frameHeight;
                    var viewRatio = (double) viewWidth / viewHeight;
                    var distortion = Math.Max(frameRatio, viewRatio) / Math.Min(frameRatio, viewRatio) - 1;
                    return distortion <= MaxAutoStretchDistortion ? ProportionMode.Stretch : ProportionMode.Save;
                default:
                    return ProportionMode.Save;
            }
        }
    }
}
