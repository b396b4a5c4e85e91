using System;
using System.Collections.Generic;
using com.lightstreamer.client;

namespace Client.Lightstreamer
{
    /// <summary>Hands on the fields of each update, field name to value.</summary>
    public class ItemSubscriptionListener : SubscriptionListener
    {
        public event Action<IDictionary<string, string>> OnItemUpdate;

        public void onItemUpdate(ItemUpdate itemUpdate)
        {
            OnItemUpdate?.Invoke(itemUpdate.Fields);
        }
    }
}
