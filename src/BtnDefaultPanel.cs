/*
 * On each Button click, dispatches one CShowPanel message for UIPanelType.DEFAULT, created once in
 * Awake and reused.
 */
using UnityEngine;
using UnityEngine.UI;
using Zalvivo;
using Zalvivo.UI;

public class BtnDefaultPanel : MonoBehaviour 
{
    CShowPanel msgShowPanel;

    void Awake()
    {
        msgShowPanel = new CShowPanel (null, UIPanelType.DEFAULT);
        GetComponent<Button>().onClick.AddListener (OnClick);
    }

    void OnClick()
    {
        SollaVik.Messenger.Dispatch (msgShowPanel);
    }
}
