/*
 * Serializable store for the last frame bytes of each grid type, holding at most one entry per
 * GridType. AddFrame overwrites an existing entry. GetFrameForGreed returns null for a grid that
 * has no frame.
 */
using Core.Helpers.Helpers;
using Core.Helpers.NativeMultipictureCompatibility;
using System;
using System.Collections.Generic;

namespace Brirarel.Storage
{
    [Serializable]
    public class MultipictureFrameWrapper
    {
        public Dictionary<GridType, byte[]> LastFrames
        {
            get
            {
                if (_lastFrames == null)
                {
                    _lastFrames = new Dictionary<GridType, byte[]>();
                }

                return _lastFrames;
            }
        }

        private Dictionary<GridType, byte[]> _lastFrames;

        public MultipictureFrameWrapper()
        {
            _lastFrames = new Dictionary<GridType, byte[]>();
        }

        /// <summary>
        /// The methods below reach the dictionary through the property, so they also work when
        /// the field arrives null.
        /// </summary>
        public void AddFrame(GridType greedType, byte[] frame)
        {
            // This property call creates the dictionary if needed, so the field used directly
            // below is non-null.
            if (LastFrames.ContainsKey(greedType))
            {
                _lastFrames[greedType] = frame;

                return;
            }

            _lastFrames.Add(greedType, frame);
        }

        public byte[] GetFrameForGreed(GridType greedType)
        {
            // TryGetValue leaves frame null on a miss, and the method returns it as is.
            LastFrames.TryGetValue(greedType, out var frame);

            return frame;
        }
    }
}
