/*
 * Maps the Escape key to a back action chosen by the current screen state: quit from the menu,
 * open the pause panel during the game, and return to the main menu from any other state.
 */
using UnityEngine;

public static class BackButtonManager
{
    public enum State { MENU, PAUSE, GAME, START, END, LANGUAGE }

    public static State state;

    /// <summary>
    /// Input.GetKeyDown is true only in the frame the key goes down, so this must be called once
    /// per frame.
    /// </summary>
    public static void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            switch (state)
            {
                case State.MENU:
                    // Exit to desktop
                    Application.Quit();
                    break;
                case State.GAME:
                    // Pause Game
                    SollaVik.Messenger.Dispatch(new Zalvivo.CShowPanel(null, Zalvivo.UI.UIPanelType.MENU_PAUSE));
                    break;
                case State.PAUSE:
                case State.START:
                case State.END:
                case State.LANGUAGE:
                    // Goto Main Menu
                    Zalvivo.UI.MenuButtons.GotoMenuDel.Invoke();
                    break;
            }
        }
    }
}
