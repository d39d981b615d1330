/*
 * Network link to the smart assistant. It connects, sends messages, sends views or systems for a
 * request Guid, and fetches a speech services key. Events report assistant messages, requests for
 * views or systems with a Guid, reconnection, and loss of the connection.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Core.Helpers.SmartAssistant.Communication.Dto;

namespace Core.Helpers.SmartAssistant.Communication.NetworkLayer {
  public interface ISmartAssistantNetworkProxy {
    event EventHandler<Message> AssistantMessageReceived;
    event EventHandler<Guid> ViewsRequested;
    event EventHandler<Guid> SystemsRequested;
    event EventHandler Reconnected;
    event EventHandler ConnectionLost;

    Task ConnectAsync(ConnectionParameters connectionParameters);
    Task SendMessageAsync(Message assistantRequest);
    Task SendViewsAsync(Guid requestId, List<View> views);
    Task SendSystemsAsync(Guid requestId, List<Dto.System> systems);
    Task<string> GetSpeechServicesKeyAsync();
  }
}
