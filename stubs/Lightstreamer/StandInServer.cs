// Stand-in for a Lightstreamer server, in memory: it opens sessions, answers the discovery items and the power-bar requests.
namespace com.lightstreamer.client
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    /// <summary>
    /// A discovery item "X_Subscription_token" (fields ItemArray, FieldArray) is answered with the
    /// item "X_token" and the field "Data", both as JSON arrays. Client messages are
    /// "RQ$$token$$code" and, for the next power-bar level (code 3), "RQ$$token$$3==1" (normal) or
    /// "==2" (high roller); that one is answered on the Request item as "0==3=={name, point}".
    /// A session without a user is refused with error 1.
    /// </summary>
    static class StandInServer
    {
        const string DiscoveryInfix = "_Subscription_";
        const string RequestAdapter = "Request";
        const int NextPowerBarLevelCode = 3;

        internal static Session Open(LightstreamerClient client, string user, string password, out int errorCode, out string errorMessage)
        {
            errorCode = 0;
            errorMessage = null;
            if (string.IsNullOrEmpty(user))
            {
                errorCode = 1;
                errorMessage = "User not allowed";
                return null;
            }
            return new Session(user);
        }

        internal sealed class Session
        {
            readonly string user;
            readonly List<Subscription> subscriptions = new List<Subscription>();
            readonly Dictionary<string, int> powerBarLevels = new Dictionary<string, int>();
            bool closed;

            internal Session(string user)
            {
                this.user = user;
            }

            internal void Subscribe(Subscription subscription)
            {
                lock (subscriptions)
                {
                    if (closed || subscriptions.Contains(subscription))
                    {
                        return;
                    }
                    subscriptions.Add(subscription);
                    subscription.Subscribed = true;
                }
                foreach (var item in subscription.Items.Where(i => i.Contains(DiscoveryInfix)))
                {
                    var realItem = item.Replace(DiscoveryInfix, "_");
                    Push(subscription, item, new Dictionary<string, string>
                    {
                        { "ItemArray", "[\"" + realItem + "\"]" },
                        { "FieldArray", "[\"Data\"]" }
                    });
                }
            }

            internal void Unsubscribe(Subscription subscription)
            {
                lock (subscriptions)
                {
                    subscriptions.Remove(subscription);
                }
            }

            internal void Message(string message)
            {
                LightstreamerClient.Log("message " + message);
                var parts = message.Split(new[] { "$$" }, StringSplitOptions.None);
                if (parts.Length != 3 || parts[1] != user)
                {
                    return;
                }
                var code = parts[2].Split(new[] { "==" }, StringSplitOptions.None);
                if (code[0] != NextPowerBarLevelCode.ToString() || code.Length != 2)
                {
                    return;
                }
                bool highRoller = code[1] == "2";
                string name = highRoller ? "HighRoller" : "Normal";
                int level;
                lock (powerBarLevels)
                {
                    powerBarLevels.TryGetValue(name, out level);
                    powerBarLevels[name] = ++level;
                }
                var item = RequestAdapter + "_" + user;
                var reply = string.Format("0=={0}=={{\"name\":\"{1}{2}\",\"point\":{3}}}", NextPowerBarLevelCode, name, level, level * 1000);
                Subscription[] targets;
                lock (subscriptions)
                {
                    targets = subscriptions.Where(s => s.DataAdapter == RequestAdapter && s.Items.Contains(item)).ToArray();
                }
                foreach (var subscription in targets)
                {
                    Push(subscription, item, subscription.Fields.ToDictionary(f => f, f => reply));
                }
            }

            internal void Close()
            {
                lock (subscriptions)
                {
                    closed = true;
                    subscriptions.Clear();
                }
            }

            /// <summary>Updates arrive on another thread, as from the network.</summary>
            void Push(Subscription subscription, string item, IDictionary<string, string> fields)
            {
                ThreadPool.QueueUserWorkItem(o => subscription.Deliver(new ItemUpdate(item, fields)));
            }
        }
    }
}
