/*
 * Calls FacebookBalanse.ShareGame each time the Button on this GameObject is clicked.
 */
using UnityEngine;
using SollaVik;
using Zalvivo.UI;
using Zalvivo.Data;

public class FacebookBtn : MonoBehaviour 
{
	void Start()
	{
		GetComponent<UnityEngine.UI.Button>().onClick.AddListener(OnClick);
	}

	private void OnClick()
	{
        FacebookBalanse.ShareGame();
	}
}
