/*
 * Opens the pause menu by dispatching a show-panel message whenever the app regains focus or is
 * paused while the back-button state is GAME.
 */
using UnityEngine;

using SollaVik;

using Zalvivo;
using Zalvivo.UI;

public class AppFocusManager : MonoBehaviour
{
    private void OnApplicationFocus(bool focusStatus)
    {
        if (focusStatus && BackButtonManager.state == BackButtonManager.State.GAME)
        {
            Messenger.Dispatch(new CShowPanel(null, UIPanelType.MENU_PAUSE));
        }
    }

    private void OnApplicationPause(bool pauseStatus)
    {     
        if (pauseStatus && BackButtonManager.state == BackButtonManager.State.GAME)
        {
            Messenger.Dispatch(new CShowPanel(null, UIPanelType.MENU_PAUSE));
        }

    }
}
