// Stand-in for Zenmetor.Plugins.AInAppPurchase.StoreItemsReceivedEventArgs: the store's answer to a product query.
using System;
using System.Collections.Generic;

namespace Zenmetor.Plugins.AInAppPurchase
{
    public class StoreItemsReceivedEventArgs : EventArgs
    {
        private readonly ResponseStatus _status;
        private readonly IEnumerable<ItemDescription> _items;

        public StoreItemsReceivedEventArgs(ResponseStatus status, IEnumerable<ItemDescription> items)
        {
            _status = status;
            _items = items;
        }

        public ResponseStatus Status
        {
            get { return _status; }
        }

        public IEnumerable<ItemDescription> Items
        {
            get { return _items; }
        }
    }
}
