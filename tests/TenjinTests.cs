/*
 * Checks that an iOS Tenjin component set up with subversion 7 logs one tagged line for each call
 * it forwards, by capturing Unity's log event; per the expected list, GetDeeplink logs a second
 * Connect after setting the delegate.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class TenjinTests
{
	[Fact]
	public void IosTenjinForwardsEachCallWithTheSubversion() {
		var log = new List<string>();
		Application.LogCallback record = (message, trace, type) => log.Add(message);
		Application.logMessageReceived += record;
		var tenjin = new GameObject("Tenjin").AddComponent<IosTenjin>();
		tenjin.InitWithSharedSecretAppSubversion("key", "secret", 7);
		tenjin.Connect();
		tenjin.Connect("link");
		tenjin.SendEvent("a");
		tenjin.SendEvent("b", "2");
		tenjin.Transaction("product", "EUR", 3, 1.5, "tx", "receipt", "signature");
		tenjin.GetDeeplink(data => { });
		// The handler is removed before asserting so that later log output cannot reach the list.
		Application.logMessageReceived -= record;

		Assert.Equal(new[] {
			"[Tenjin iOS] Connect subversion 7",
			"[Tenjin iOS] ConnectWithDeepLink link subversion 7",
			"[Tenjin iOS] SendEvent a subversion 7",
			"[Tenjin iOS] SendEventWithValue b 2 subversion 7",
			"[Tenjin iOS] Transaction tx product EUR 3 1.5 subversion 7",
			"[Tenjin iOS] SetDeferredDeeplinkDelegate subversion 7",
			"[Tenjin iOS] Connect subversion 7",
		}, log);
	}
}
