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
    /// Dispatches only when there is no Button; a Button's listener dispatches the click itself.
    /// </summary>
    public void OnPointerClick (PointerEventData eventData)
    {
        if (button == null) Messenger.Dispatch(openEditorMsg);
    }
}
