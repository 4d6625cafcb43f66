using UnityEngine;

#if UNITY_IOS
using TenjinSDK;
#endif
using System;

public class IosTenjin : BaseTenjin {
 
#if UNITY_IOS
	private Tenjin instance = Tenjin.getInstance();
#endif

	public override void Init(string apiKey) {
		ApiKey = apiKey;
	}

	public override void InitWithSharedSecret(string apiKey, string sharedSecret) {
		ApiKey = apiKey;
		SharedSecret = sharedSecret;
	}

	public override void InitWithAppSubversion(string apiKey, int appSubversion) {
		ApiKey = apiKey;
		AppSubversion = appSubversion;
	}

	public override void InitWithSharedSecretAppSubversion(string apiKey, string sharedSecret, int appSubversion) {
		ApiKey = apiKey;
		SharedSecret = sharedSecret;
		AppSubversion = appSubversion;
	}

	public override void Connect() {
		#if UNITY_EDITOR
		Debug.Log(String.Format("[TenjinSdk] started session.\nIf running in Xcode, be sure to check the Xcode console.\nYoure Not in editor, your platform is {0}\n", Application.platform.ToString()));
        #elif UNITY_IOS
		instance.SubverseId = Instance.AppSubversion;
		instance.Connect();
        #endif
	}

	public override void Connect(string deferredDeeplink) {
		#if UNITY_EDITOR
		Debug.Log(String.Format("[TenjinSdk] started session.\nIf running in Xcode, be sure to check the Xcode console.\nYoure Not in editor, your platform is {0}\n", Application.platform.ToString()));
        #elif UNITY_IOS
		instance.SubverseId = Instance.AppSubversion;
		instance.ConnectWithDeepLink(deferredDeeplink);
        #endif
	}

	public override void SendEvent(string eventName) {
		#if UNITY_EDITOR
		Debug.Log(String.Format("[TenjinSdk] Sent event {0}", eventName));
        #elif UNITY_IOS
		instance.SubverseId = Instance.AppSubversion;
		instance.SendEvent(eventName);
        #endif
	}

	public override void SendEvent(string eventName, string eventValue) {
		#if UNITY_EDITOR
		Debug.Log(String.Format("[TenjinSdk] Sent custom event {0} : {1}", eventName, eventValue));
        #elif UNITY_IOS
		instance.SubverseId = Instance.AppSubversion;
		instance.SendEventWithValue(eventName, eventValue);
        #endif
	}

	public override void Transaction(string productId, string currencyCode, int quantity, double unitPrice, string transactionId, string receipt, string signature) {
		#if UNITY_EDITOR
		Debug.Log(String.Format("[TenjinSdk] Sent transaction {0}: {1} {2}", transactionId, unitPrice, currencyCode));
        #elif UNITY_IOS
		instance.SubverseId = Instance.AppSubversion;
		instance.Transaction(transactionId, productId, currencyCode, quantity, unitPrice);
        #endif
	}

	public override void GetDeeplink(Tenjin.DeferredDeeplinkDelegate deferredDeeplinkDelegate){
        #if UNITY_EDITOR
		 Debug.Log("[TenjinSdk] Getting deeplink");
        #elif UNITY_IOS
		instance.SubverseId = Instance.AppSubversion;
		instance.SetDeferredDeeplinkDelegate (deferredDeeplinkDelegate);
		instance.Connect();
        #endif
	}

	public override void OptIn() {
	}

	public override void OptOut() {
	}

	public override void OptInParams(System.Collections.Generic.List<string> parameters) {
	}

	public override void OptOutParams(System.Collections.Generic.List<string> parameters) {
	}

	public override void AppendAppSubversion(int subversion) {
	}
}
