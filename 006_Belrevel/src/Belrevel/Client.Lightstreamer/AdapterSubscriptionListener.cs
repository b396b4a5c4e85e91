using System;
using com.lightstreamer.client;
using Newtonsoft.Json;

namespace Client.Lightstreamer
{
    /// <summary>
    /// Listens on an adapter's discovery item, whose fields ItemArray and FieldArray are JSON
    /// arrays, and raises OnItemUpdate once with them and with what the real subscription needs.
    /// </summary>
    public class AdapterSubscriptionListener : SubscriptionListener
    {
        readonly string adapter;
        readonly string mode;
        readonly string snapshot;
        readonly SubscriptionListener target;
        readonly Subscription discovery;
        bool raised;

        public event Action<string, string, string, string[], string[], SubscriptionListener, Subscription> OnItemUpdate;

        public AdapterSubscriptionListener(string adapter, string mode, string snapshot, SubscriptionListener target, Subscription discovery)
        {
            this.adapter = adapter;
            this.mode = mode;
            this.snapshot = snapshot;
            this.target = target;
            this.discovery = discovery;
        }

        public void onItemUpdate(ItemUpdate itemUpdate)
        {
            string items, fields;
            if (raised || !itemUpdate.Fields.TryGetValue("ItemArray", out items) || !itemUpdate.Fields.TryGetValue("FieldArray", out fields))
            {
                return;
            }
            raised = true;
            OnItemUpdate?.Invoke(adapter, mode, snapshot, JsonConvert.DeserializeObject<string[]>(items), JsonConvert.DeserializeObject<string[]>(fields), target, discovery);
        }
    }
}
