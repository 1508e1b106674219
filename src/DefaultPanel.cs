/*
 * Hides itself in Awake and on each CUnloadLevel, and dispatches a DEFAULT CShowPanel on each
 * NPlayLevel; Focus sets BackButtonManager.state to GAME and starts HyperTime.
 */
using Zalvivo.UI;
using UnityEngine;

public class DefaultPanel : UIPanel
{
    void Awake()
    {
        SollaVik.Messenger.AddListener<Zalvivo.CUnloadLevel>((msg) => { NewHide(); });
        SollaVik.Messenger.AddListener<Zalvivo.NPlayLevel>(OnPlayLevel);

        NewHide();
    }

    /// <summary>
    /// Bypasses the empty Hide override so that UIPanel.Hide actually runs.
    /// </summary>
    void NewHide()
    {
        base.Hide();
    }

    public override void Hide()
    {
        //do nothing
    }

    public override void Focus()
    {
        BackButtonManager.state = BackButtonManager.State.GAME;
        SollaVik.HyperTime.Start();
    }

    void OnPlayLevel(Zalvivo.NPlayLevel msg)
    {
        SollaVik.Messenger.Dispatch(new Zalvivo.CShowPanel(null, Zalvivo.UI.UIPanelType.DEFAULT));
    }
}
