// Stand-in for Zenmetor.Plugins.AInAppPurchase.ReceiptReceivedEventArgs: a receipt and whether it came from a query of past purchases.
using System;

namespace Zenmetor.Plugins.AInAppPurchase
{
    public class ReceiptReceivedEventArgs : EventArgs
    {
        private readonly Receipt _receipt;
        private readonly bool _isQueried;

        public ReceiptReceivedEventArgs(Receipt receipt, bool isQueried)
        {
            _receipt = receipt;
            _isQueried = isQueried;
        }

        public Receipt Receipt
        {
            get { return _receipt; }
        }

        public bool IsQueried
        {
            get { return _isQueried; }
        }
    }
}
