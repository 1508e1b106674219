using System;
using UnityEngine;
using UnityEngine.Events;
#if UNITY_IOS
#endif

namespace SelvaLin
{
    public static class ItunesReceipt
    {
        public class Receipt : AuthObject
        {                
            public string receiptString;
        }

        private static bool didTryToSendreceipt = false;

        public static event Action<Receipt> OnResult = delegate { };
    }
}
