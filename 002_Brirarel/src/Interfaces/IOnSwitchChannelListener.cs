/*
 * Callback given the chosen channel and its server when the channel switches.
 */
using Core.Helpers.Storage;

namespace Brirarel.Interfaces
{
    public interface IOnSwitchChannelListener
    {
        void OnSwitchChannel(Channel channel, IServer currentServer);
    }
}
