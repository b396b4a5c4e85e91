/*
 * A network session client whose cleanup first runs the base handling and then invokes the
 * optional OnClientCleanUp callback with the same session.
 */
namespace Belrevel.Lobby
{
    using System;
    using Common;
    using Common.Networks;
    using Common.Clients;
    using Newtonsoft.Json;
    public class LobbyClient : NetworkSessionClient
    {
        public Action<NetworkSession> OnClientCleanUp;

        protected override void HandleCleanUp(NetworkSession networkSession)
        {
            base.HandleCleanUp(networkSession);

            if (this.OnClientCleanUp != null)
            {
                this.OnClientCleanUp(networkSession);
            }
        }
    }
}
