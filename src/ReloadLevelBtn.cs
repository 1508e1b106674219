/*
 * Dispatches one prebuilt CLoadLevel message with GenericStatus.CURRENT each time the attached
 * Button is clicked.
 */
using Zalvivo;
using SollaVik;
using UnityEngine;
using UnityEngine.UI;

public class ReloadLevelBtn : MonoBehaviour
{
    private CLoadLevel msgLoadLevel;

    private void Awake()
    {
        msgLoadLevel = new CLoadLevel(string.Empty, Zalvivo.Data.GenericStatus.CURRENT, false);
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    private void OnClick()
    {
        Messenger.Dispatch(msgLoadLevel);
    }
}
