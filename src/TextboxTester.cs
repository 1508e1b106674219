/*
 * Shows a test textbox via CShowTextBox. It shows one at Start anchored on rectTransform if that
 * is set, and another anchored on btn each time btn is clicked.
 */
using SollaVik;
using Zalvivo;
using UnityEngine;
using UnityEngine.UI;

public class TextboxTester : MonoBehaviour 
{
	public Button btn;
	public RectTransform rectTransform;
	// Use this for initialization
	void Start () 
	{
		if(btn != null)
		{
			btn.onClick.AddListener(OnClick);
		}

		if(rectTransform != null)
		{
			Messenger.Dispatch(new CShowTextBox() { uiElement = rectTransform, text = "Hallo hallo!", buttonLabel = "Hadet på badet", showButton = true });
		}
	}

	public void OnClick()
	{
		Messenger.Dispatch(new CShowTextBox() { uiElement=  btn.GetComponent<RectTransform>(), text = "Hallo hallo!", buttonLabel = "Hadet på badet", showButton = true });
	}
}
