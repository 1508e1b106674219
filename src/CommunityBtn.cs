using UnityEngine;
using SollaVik;
using UnityEngine.UI;

public class CommunityBtn : MonoBehaviour, UnityEngine.EventSystems.IPointerClickHandler
{
    /// <summary>
    /// One shared message for every instance, built when the class is first used.
    /// </summary>
    static Zalvivo.CShowPanel openPanelMsg = new Zalvivo.CShowPanel(null,Zalvivo.UI.UIPanelType.COMMUNITY);

    Button button;

    void Start()
    {
        button = GetComponent<UnityEngine.UI.Button>();
        if (button != null)
        {
            button.onClick.AddListener(OnClick);
        }
    }

    private void OnClick()
    {
        Messenger.Dispatch(openPanelMsg);
    }

    /// <summary>
    /// Dispatches only when there is no Button; a Button's listener dispatches the click itself.
    /// </summary>
    public void OnPointerClick (UnityEngine.EventSystems.PointerEventData eventData)
    {
        if (button == null) Messenger.Dispatch(openPanelMsg);
    }
}
