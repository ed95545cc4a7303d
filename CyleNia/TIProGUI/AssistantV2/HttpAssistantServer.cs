using System;
using System.Threading;
using System.Threading.Tasks;

namespace CyleNia.TIProGUI.AssistantV2
{
    /// <summary>
    /// Stand-in for the assistant's web service, which is not part of this installation: every
    /// question is answered with a single error event saying so.
    /// </summary>
    public class HttpAssistantServer
    {
        public const string NOT_AVAILABLE = "The assistant service is not available in this installation.";

        /// <param name="address">The service's address; null for the default.</param>
        /// <param name="token">The sign-in token; null for the session's.</param>
        public HttpAssistantServer(string address, string token)
        {
        }

        /// <summary>
        /// Asks the question; the answer comes to onEvent piece by piece.
        /// </summary>
        public Task StreamAsync(AssistantRequest request, Action<AssistantEvent> onEvent, CancellationToken cancel)
        {
            cancel.ThrowIfCancellationRequested();
            onEvent?.Invoke(new AssistantEvent(AssistantEventKind.Error, NOT_AVAILABLE));
            return Task.FromResult(0);
        }
    }
}
