/*
 * Sends Google Analytics events for ad groups, ad outcomes, and level start and completion. The
 * level events come from messenger notifications subscribed in the constructor. The loaded level
 * is remembered so that the completion event can be labelled with its name. Neither level handler
 * logs anything while in the panel editor or when playing from the editor.
 */
using Zalvivo.Data;
using Zalvivo.Managers;
using SollaVik;

public class GoogleAnalyticsTracking {
	private Level currentLevel;

	public GoogleAnalyticsTracking () {
		SollaVik.Messenger.AddListener<Zalvivo.NLevelLoaded>(OnLevelLoaded);
		SollaVik.Messenger.AddListener<Zalvivo.NGameOver>(OnGameOver);
	}

	public void OnInitAds(string groupName) {
		GoogleAnalyticsV4.instance.LogEvent(
			new EventHitBuilder().SetEventCategory("Adverting Group").SetEventAction("Group").SetEventLabel(groupName)
		);
	}

	public void OnAdFinished(string groupName) {
		GoogleAnalyticsV4.instance.LogEvent(
			new EventHitBuilder().SetEventCategory("Ad").SetEventAction("Play").SetEventLabel(groupName)
		);
	}

	public void OnAdFailed(string groupName) {
		GoogleAnalyticsV4.instance.LogEvent(
			new EventHitBuilder().SetEventCategory("Ad").SetEventAction("Failed").SetEventLabel(groupName)
		);
	}

	/// <summary>
	/// groupName is not sent; only the display time goes out, as the event value.
	/// </summary>
	public void OnAdSkipped(string groupName, int displayTime) {
		GoogleAnalyticsV4.instance.LogEvent(
			new EventHitBuilder().SetEventCategory("Ad").SetEventAction("Skipped").SetEventValue(displayTime)
		);
	}

	private void OnLevelLoaded(Zalvivo.NLevelLoaded msg) {
		if (UIPanelEditor.inEditor || LevelManager.playFromEditor) return;

		// OnGameOver reads this level's name, so a level-loaded notification must arrive before
		// any game-over one.
		currentLevel = msg.level;

		GoogleAnalyticsV4.instance.LogEvent(
			new EventHitBuilder().SetEventCategory("Level").SetEventAction("Start").SetEventLabel(msg.level.levelData.levelName)
		);
	}

	private void OnGameOver(Zalvivo.NGameOver msg) {
		if (UIPanelEditor.inEditor || LevelManager.playFromEditor) return;

		// The event value is the score cast to int.
		GoogleAnalyticsV4.instance.LogEvent(
			new EventHitBuilder()
				.SetEventCategory("Level")
				.SetEventAction("Complete")
				.SetEventLabel(currentLevel.levelData.levelName)
				.SetEventValue((int) msg.score)
		);
	}
}
