/*
 * Runs a tutorial loop around the producer at board coordinate (20, 17). Step1 shows a tap marker
 * on that producer when its production is outside 36 to 44, then waits until that entity is
 * selected. Step2 shows a swipe marker on the power plant panel's adjuster until a production
 * change arrives, then waits for a deselection, which returns to Step1. didSwipe records that a
 * change was seen, so later rounds skip the swipe hint. End removes all three listeners, whichever
 * step is active.
 */
using Assets.Scripts.EventSystem.Events;
using SollaVik;
using Zalvivo.Behaviours.Entities;
using Zalvivo.Interfaces;
using Zalvivo.Sim;
using Zalvivo.Managers;
using Zalvivo;
using UnityEngine;

public class Tutorial01 : TutorialBase
{
    private IGameEntityBehaviour producer;
    private ShowTappMarker showTapp;
    private ShowSwipeMarker showSwipe = new ShowSwipeMarker { uiHierarchyPath = "UI/ScreenSpace/PowerPlantInfoPanel/Adjuster/Scroll View/Viewport", Anchor = ShowSwipeMarker.type.GUI};
    private HideTappMarker hideTapp = new HideTappMarker();
    private HideSwipeMarker hideSwipe = new HideSwipeMarker();
    private Point coord = new Point(20, 17);

    private float minProd = 36f;
    private float maxProd = 44f;

    private bool didSwipe;

    protected override void Begin()
    {
        showTapp = new ShowTappMarker() { targetCoord = coord };
        // Step1 casts producer to IProducer, so the entity at coord must implement it.
        modules.entities.GetEntityAt(coord, out producer);

        showTapp.Init(modules, null);
        showSwipe.Init(modules, null);
        hideTapp.Init(modules, null);
        hideSwipe.Init(modules, null);

        Step1();
    }

    protected override void End()
    {
        Messenger.RemoveListener<NSelectedEntity>(CheckStep1);
        Messenger.RemoveListener<NDeselectedEntity>(CheckStep2);
        Messenger.RemoveListener<NProductionChanged>(ProdChanged);
    }

    private void Step1()
    {
        // Clears any swipe marker left from Step2 before the tap hint is decided again.
        hideSwipe.Activate();
        
        if (((IProducer) producer).Data.Production < minProd || ((IProducer) producer).Data.Production > maxProd)
        {
            showTapp.Activate();
        }
        Messenger.AddListener<NSelectedEntity>(CheckStep1);
    }

    private void CheckStep1(NSelectedEntity msg)
    {
        if (msg.entity.Data.Coord == coord)
        {
            Messenger.RemoveListener<NSelectedEntity>(CheckStep1);
            Step2();
        }
    }

    private void Step2()
    {
        hideTapp.Activate();

        if (!didSwipe)
        {
            showSwipe.Up = true;
            showSwipe.ssOffsett = new Vector2(0, -100);
            showSwipe.Activate();
        }

        Messenger.AddListener<NDeselectedEntity>(CheckStep2);
        Messenger.AddListener<NProductionChanged>(ProdChanged);
    }

    private void CheckStep2(NDeselectedEntity msg)
    {
        // Any deselection ends Step2, not only a deselection of the target producer.
        Messenger.RemoveListener<NDeselectedEntity>(CheckStep2);
        Messenger.RemoveListener<NProductionChanged>(ProdChanged);
        Step1();
    }

    private void ProdChanged(NProductionChanged msg)
    {
        didSwipe = true;
        hideSwipe.Activate();
    }
}
