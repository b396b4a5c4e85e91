/*
 * Forwards the Lightstreamer client's server errors and status changes to C# events; an error
 * passes on only its code, not its message.
 */
using System;
using com.lightstreamer.client;

namespace Client.Lightstreamer
{
    public class LSClientListener : ClientListener
    {
        public event Action<int> OnServerError;
        public event Action<string> OnServerStatusChange;

        public void onServerError(int errorCode, string errorMessage)
        {
            OnServerError?.Invoke(errorCode);
        }

        public void onStatusChange(string status)
        {
            OnServerStatusChange?.Invoke(status);
        }
    }
}
