using UnityEngine;
using SollaVik;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class EditorBtn : MonoBehaviour , IPointerClickHandler
{
    /// <summary>
    /// One shared message for every instance, built when the class is first used.
    /// </summary>
    static Zalvivo.COpenLevelEditor openEditorMsg = new Zalvivo.COpenLevelEditor();
    Button button;

    void Start()
    {
        button = GetComponent<UnityEngine.UI.Button>();
        if( button != null )
        {
            button.onClick.AddListener(OnClick);
        }
    }

    private void OnClick()
    {
        Messenger.Dispatch(openEditorMsg);
    }

    /// <summary>
    /// Both the Button listener and this handler dispatch, so a click on a Button object can open
    /// the editor twice.
    /// </summary>
    public void OnPointerClick (PointerEventData eventData)
    {
        Messenger.Dispatch(openEditorMsg);
    }
}
