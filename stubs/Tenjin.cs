// Stand-in for Tenjin's native iOS SDK (TenjinSDK), an attribution service that is not rebuilt: it sends nothing
// anywhere and logs each call through Debug.Log with what it was given. The deeplink delegate is kept, not called.
using System.Collections.Generic;
using UnityEngine;

namespace TenjinSDK
{
	public class Tenjin
	{
		public delegate void DeferredDeeplinkDelegate(Dictionary<string, string> data);

		static Tenjin instance;
		public static Tenjin getInstance() { return instance ?? (instance = new Tenjin()); }

		public int SubverseId;
		DeferredDeeplinkDelegate deeplinkDelegate;

		void Log(string call) { Debug.Log("[Tenjin iOS] " + call + " subversion " + SubverseId); }

		public void Connect() { Log("Connect"); }
		public void ConnectWithDeepLink(string deeplink) { Log("ConnectWithDeepLink " + deeplink); }
		public void SendEvent(string name) { Log("SendEvent " + name); }
		public void SendEventWithValue(string name, string value) { Log("SendEventWithValue " + name + " " + value); }
		public void Transaction(string transactionId, string productId, string currencyCode, int quantity, double unitPrice) {
			Log($"Transaction {transactionId} {productId} {currencyCode} {quantity} {unitPrice}");
		}
		public void SetDeferredDeeplinkDelegate(DeferredDeeplinkDelegate d) { deeplinkDelegate = d; Log("SetDeferredDeeplinkDelegate"); }
	}
}
