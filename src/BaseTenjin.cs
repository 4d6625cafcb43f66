/*
 * Declares the calls that each platform's component must provide: four Init variants, Connect with
 * or without a deferred deeplink, events, purchase transactions, deeplink lookup, and opt-in or
 * opt-out in whole or by parameter. It also holds the key, secret and subversion set in the
 * editor, and Awake publishes the component in the static Instance.
 */
using UnityEngine;
using TenjinSDK;
using System.Collections.Generic;

// The Tenjin component for a platform; IosTenjin is the iOS one.
public abstract class BaseTenjin : MonoBehaviour {

	// The Tenjin component in use, set when it wakes.
	public static BaseTenjin Instance;

	public string ApiKey;
	public string SharedSecret;
	public int AppSubversion;

	void Awake() {
		// Each wake overwrites Instance, so the last component to wake wins, and Instance stays
		// null until one wakes.
		Instance = this;
	}

	public abstract void Init(string apiKey);
	public abstract void InitWithSharedSecret(string apiKey, string sharedSecret);
	public abstract void InitWithAppSubversion(string apiKey, int appSubversion);
	public abstract void InitWithSharedSecretAppSubversion(string apiKey, string sharedSecret, int appSubversion);
	public abstract void Connect();
	public abstract void Connect(string deferredDeeplink);
	public abstract void SendEvent(string eventName);
	public abstract void SendEvent(string eventName, string eventValue);
	public abstract void Transaction(string productId, string currencyCode, int quantity, double unitPrice, string transactionId, string receipt, string signature);
	public abstract void GetDeeplink(Tenjin.DeferredDeeplinkDelegate deferredDeeplinkDelegate);
	public abstract void OptIn();
	public abstract void OptOut();
	public abstract void OptInParams(List<string> parameters);
	public abstract void OptOutParams(List<string> parameters);
	public abstract void AppendAppSubversion(int subversion);
}
