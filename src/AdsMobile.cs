/*
 * Wraps Unity Ads behind IAds. Play shows a placement only when it is ready, and the shared
 * ShowOptions callback passes each ShowResult to the matching handler method.
 */
using System;
using Mandarin;
using UnityEngine.Advertisements;

public class AdsMobile : IAds {
	private IAdsHandler handler;
	private ShowOptions options;

	public AdsMobile (IAdsHandler handler) {
		this.handler = handler;

		options = new ShowOptions();
		options.resultCallback = Callbacks;

		// On unsupported platforms this only logs a warning; the instance is still built and
		// returned.
		if (!Advertisement.isSupported) {
			D.Warn("Unity Ads is not supported on this platform");
			return;
		}
	}

	private void Callbacks(ShowResult result) {
		// With no handler, results are dropped.
		if (handler == null) return;

		switch (result) {
			case ShowResult.Failed:
				handler.OnAdFailed();
				break;

			case ShowResult.Skipped:
				handler.OnAdSkipped();
				break;

			case ShowResult.Finished:
				handler.OnAdFinished();
				break;
		}

	}

	public bool Play(string placementID) {
		// An empty id is turned into null, which Unity Ads treats as the default placement.
		if (String.IsNullOrEmpty(placementID)) placementID = null;

		if (!Advertisement.IsReady(placementID)) return false;

		Advertisement.Show(placementID, options);
		return true;
	}

	/// <summary>
	/// Unlike Play, an empty id is passed through unchanged here.
	/// </summary>
	public bool IsReady(string placementID) {
		return Advertisement.IsReady(placementID);
	}
}
