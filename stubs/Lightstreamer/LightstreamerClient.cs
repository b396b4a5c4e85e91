// Stand-in for the Lightstreamer .NET client: the members LSServiceHandler calls, served by StandInServer in this process.
namespace com.lightstreamer.client
{
    using System.Collections.Generic;
    using Lightstreamer.DotNet.Logging.Log;

    public class ConnectionDetails
    {
        public string User { get; set; }
        public string Password { get; set; }
    }

    /// <summary>Times in milliseconds; the in-memory connection neither stalls nor drops.</summary>
    public class ConnectionOptions
    {
        /// <summary>
        /// These timings are only stored in this stub; the Lightstreamer client uses them to pace
        /// reconnection attempts and to detect a stalled stream.
        /// </summary>
        public long RetryDelay { get; set; }
        public long FirstRetryMaxDelay { get; set; }
        public long StalledTimeout { get; set; }
        public long ReconnectTimeout { get; set; }
    }

    public interface ClientListener
    {
        void onStatusChange(string status);

        void onServerError(int errorCode, string errorMessage);
    }

    public interface SubscriptionListener
    {
        void onItemUpdate(ItemUpdate itemUpdate);
    }

    public class ItemUpdate
    {
        public ItemUpdate(string itemName, IDictionary<string, string> fields)
        {
            ItemName = itemName;
            Fields = fields;
        }

        public string ItemName { get; }

        /// <summary>Field name to value.</summary>
        public IDictionary<string, string> Fields { get; }
    }

    public class Subscription
    {
        readonly List<SubscriptionListener> listeners = new List<SubscriptionListener>();

        public Subscription(string mode, string[] items, string[] fields)
        {
            Mode = mode;
            Items = items;
            Fields = fields;
        }

        public string Mode { get; }
        public string[] Items { get; }
        public string[] Fields { get; }
        public string DataAdapter { get; set; }
        public string RequestedSnapshot { get; set; }

        /// <summary>True while the server holds the subscription.</summary>
        public bool Subscribed { get; internal set; }

        public void addListener(SubscriptionListener listener)
        {
            lock (listeners)
            {
                listeners.Add(listener);
            }
        }

        internal void Deliver(ItemUpdate update)
        {
            SubscriptionListener[] targets;
            lock (listeners)
            {
                targets = listeners.ToArray();
            }
            foreach (var listener in targets)
            {
                listener.onItemUpdate(update);
            }
        }
    }

    /// <summary>
    /// Status strings: "CONNECTING", "CONNECTED:WS-STREAMING", "DISCONNECTED". Subscriptions made
    /// before connect are sent when the session opens.
    /// </summary>
    public class LightstreamerClient
    {
        /// <summary>
        /// Fixed text in this stub; the Lightstreamer client reports its own library version here.
        /// </summary>
        public static readonly string LIB_VERSION = "stand-in";
        static ILoggerProvider loggerProvider;
        readonly List<Subscription> subscriptions = new List<Subscription>();
        readonly List<ClientListener> listeners = new List<ClientListener>();
        StandInServer.Session session;

        public LightstreamerClient(string serverAddress, string adapterSet)
        {
            ServerAddress = serverAddress;
            AdapterSet = adapterSet;
        }

        public static void setLoggerProvider(ILoggerProvider provider)
        {
            loggerProvider = provider;
        }

        public string ServerAddress { get; }
        public string AdapterSet { get; }
        public ConnectionDetails connectionDetails { get; } = new ConnectionDetails();
        public ConnectionOptions connectionOptions { get; } = new ConnectionOptions();

        /// <summary>A copy, so callers may unsubscribe while enumerating it.</summary>
        public IList<Subscription> Subscriptions
        {
            get
            {
                lock (subscriptions)
                {
                    return subscriptions.ToArray();
                }
            }
        }

        public void addListener(ClientListener listener)
        {
            lock (listeners)
            {
                listeners.Add(listener);
            }
        }

        public void connect()
        {
            if (session != null)
            {
                return;
            }
            Log("connect " + ServerAddress);
            Status("CONNECTING");
            int errorCode;
            string errorMessage;
            // Here the session opens at once on the calling thread, so listeners hear every status
            // before connect returns; the Lightstreamer client connects asynchronously and calls
            // listeners from its own threads.
            session = StandInServer.Open(this, connectionDetails.User, connectionDetails.Password, out errorCode, out errorMessage);
            if (session == null)
            {
                Status("DISCONNECTED");
                foreach (var listener in Listeners())
                {
                    listener.onServerError(errorCode, errorMessage);
                }
                return;
            }
            Status("CONNECTED:WS-STREAMING");
            foreach (var subscription in Subscriptions)
            {
                session.Subscribe(subscription);
            }
        }

        public void disconnect()
        {
            var current = session;
            session = null;
            if (current == null)
            {
                return;
            }
            current.Close();
            foreach (var subscription in Subscriptions)
            {
                subscription.Subscribed = false;
            }
            Status("DISCONNECTED");
        }

        public void subscribe(Subscription subscription)
        {
            lock (subscriptions)
            {
                subscriptions.Add(subscription);
            }
            session?.Subscribe(subscription);
        }

        public void unsubscribe(Subscription subscription)
        {
            lock (subscriptions)
            {
                subscriptions.Remove(subscription);
            }
            subscription.Subscribed = false;
            session?.Unsubscribe(subscription);
        }

        public void sendMessage(string message)
        {
            session?.Message(message);
        }

        void Status(string status)
        {
            foreach (var listener in Listeners())
            {
                listener.onStatusChange(status);
            }
        }

        ClientListener[] Listeners()
        {
            lock (listeners)
            {
                return listeners.ToArray();
            }
        }

        internal static void Log(string message)
        {
            loggerProvider?.GetLogger("lightstreamer").Info(message);
        }
    }
}

namespace Lightstreamer.DotNet.Logging.Log
{
    public interface ILogger
    {
        void Info(string message);
    }

    public interface ILoggerProvider
    {
        ILogger GetLogger(string category);
    }
}
