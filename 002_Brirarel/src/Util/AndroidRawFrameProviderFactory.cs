/*
 * Supplies each frame provider as a new ActiveCamera, wired to the application's shared audio
 * player keeper, ASCII encoding, log and HTTP client.
 */
using Common.Util;
using Core.Helpers;
using Core.Helpers.Util;
using Manager;
using System.Text;

namespace Brirarel.Util
{
    public class AndroidRawFrameProviderFactory : IRawFrameProviderFactory
    {
        /// <summary>
        /// The bufferSize argument is not used, and every call returns a fresh instance.
        /// </summary>
        public IRawFrameProvider CreateRawFrameProvider(int bufferSize = 0)
        {
            return new ActiveCamera(AndroidApplicationManager.AudioPlayerKeeper, Encoding.ASCII, AndroidApplicationManager.Log, SharedLogic.SharedHttpClient);
        }
    }
}
