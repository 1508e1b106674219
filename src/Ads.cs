/*
 * Builds the mobile ad wrapper, and polls every 0.1 seconds until Unity Ads reports it is
 * initialized before running a callback.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Advertisements;

public static class Ads {
	public static IAds Init(IAdsHandler handler) {
		return new AdsMobile(handler);
	}

	public static IEnumerator AdsInitChecker(Action onReady) {
		do {
			yield return new WaitForSeconds(0.1f);
		} while(!Advertisement.isInitialized);

		onReady();
	}
}
