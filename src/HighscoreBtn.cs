/*
 * Dispatches a reused CShowHighscore on click, and deactivates its GameObject whenever an
 * NHideGameCenter message has hide set, reactivating it when hide is false.
 */
using UnityEngine;
using SollaVik;

public class HighscoreBtn : MonoBehaviour 
{
	Zalvivo.CShowHighscore showHighscore;

	void Start()
	{
		showHighscore = new Zalvivo.CShowHighscore ();
		GetComponent<UnityEngine.UI.Button>().onClick.AddListener(OnClick);
        Messenger.AddListener<Zalvivo.NHideGameCenter> (OnHideGameCenter);
    }

    void OnHideGameCenter(Zalvivo.NHideGameCenter msg)
    {
        gameObject.SetActive(!msg.hide);
    }

	private void OnClick()
	{
		Messenger.Dispatch (showHighscore);
    }
}
