/*
 * Creates one CShowAchievements message in Start, then dispatches that same instance through
 * Messenger on every click of this object's Button.
 */
using UnityEngine;
using SollaVik;

public class AchievementsBtn : MonoBehaviour 
{
	Zalvivo.CShowAchievements showAchievements;

	void Start()
	{
		showAchievements = new Zalvivo.CShowAchievements ();
		GetComponent<UnityEngine.UI.Button>().onClick.AddListener(OnClick);
	}

	private void OnClick()
	{
		Messenger.Dispatch (showAchievements);
	}
}
