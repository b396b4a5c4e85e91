/*
 * Holds one shared Properties.Resources instance, which the static constructor creates once.
 */
using System.Runtime.CompilerServices;
using System.Resources;

namespace com.garvilin.Lobby {
    public class LobbyResources {
        public static Properties.Resources Resources { get; set; }
        static LobbyResources() {
            Resources = new Properties.Resources();
        }
    }
}
