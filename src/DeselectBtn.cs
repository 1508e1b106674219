/*
 * Dispatches a new CDeselectEntity message each time the Button on this GameObject is clicked.
 */
using UnityEngine;
using SollaVik;
using Zalvivo.UI;

public class DeselectBtn : MonoBehaviour 
{
	void Start()
	{
		GetComponent<UnityEngine.UI.Button>().onClick.AddListener(OnClick);
	}

	private void OnClick()
	{
        Messenger.Dispatch(new Zalvivo.CDeselectEntity());
    }
}
