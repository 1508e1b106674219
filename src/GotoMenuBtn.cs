/*
 * On click, dispatches a CUnloadLevel and then a MENU CShowPanel, both built once in Start and
 * reused for every click.
 */
using UnityEngine;
using SollaVik;
using Zalvivo.UI;

public class GotoMenuBtn : MonoBehaviour 
{
	Zalvivo.CUnloadLevel unloadLevel;
	Zalvivo.CShowPanel showPanel;

	void Start()
	{
		unloadLevel = new Zalvivo.CUnloadLevel ();
		showPanel = new Zalvivo.CShowPanel (null, UIPanelType.MENU);
		GetComponent<UnityEngine.UI.Button>().onClick.AddListener(OnClick);
	}

	private void OnClick()
	{
        Messenger.Dispatch (unloadLevel);
		Messenger.Dispatch (showPanel);
    }
}
