/*
 * Shown on level load and hidden on unload; the empty Hide override makes other Hide calls do
 * nothing.
 */
using SollaVik;
using Zalvivo;
using Zalvivo.UI;
using UnityEngine;

public class TutorialPanel :  UIPanel
{

    void Awake()
    {

        Messenger.AddListener<NLevelUnloading>(msg => base.Hide());
        Messenger.AddListener<NLevelLoading>(msg => base.Show());

        base.Hide();
    }

    public override void Hide()
    {
    }
}
