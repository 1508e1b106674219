/*
 * Points the player at a producer whose Hz is outside 49.8 to 50.2, until a producer is selected.
 * Begin gathers the board's producers and registers three listeners. Selection, deselection and Hz
 * updates each rerun BehaviourTree. BehaviourTree hides the tap marker, then shows it again on the
 * first out-of-range producer in list order, unless the selected entity's base type is producer.
 * End removes the listeners and clears the list.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.EventSystem.Events;
using SollaVik;
using Zalvivo;
using Zalvivo.Interfaces;
using Zalvivo.Behaviours.Entities;
using Zalvivo.Managers;

public class Tutorial02 : TutorialBase
{
    List<IProducer> producers = new List<IProducer>();
    ShowTappMarker tapIndicator = new ShowTappMarker();
    HideTappMarker hideTapp = new HideTappMarker();

    protected override void Begin()
    {
        tapIndicator.Init(modules, null);
        hideTapp.Init(modules, null);
        // The producer list is filled only here, so BehaviourTree checks the producers present
        // when the tutorial began.
        modules.entities.GetEntitiesOnBoard(ref producers);

        Messenger.AddListener<NSelectedEntity>(OnSelectEntity);
        Messenger.AddListener<NDeselectedEntity>(OnDeselectEntity);
        Messenger.AddListener<NHzUpdated>(OnHzUpdated);

        BehaviourTree();
    }

    protected override void End()
    {
        Messenger.RemoveListener<NSelectedEntity>(OnSelectEntity);
        Messenger.RemoveListener<NDeselectedEntity>(OnDeselectEntity);
        Messenger.RemoveListener<NHzUpdated>(OnHzUpdated);
        producers.Clear();
    }

    void OnSelectEntity(NSelectedEntity msg)
    {
        BehaviourTree();
    }

    void OnDeselectEntity(NDeselectedEntity msg)
    {
        BehaviourTree();
    }

    void OnHzUpdated(NHzUpdated msg)
    {
        BehaviourTree();
    }

    void BehaviourTree()
    {
        IGameEntityBehaviour selected = EntitySelector.CurrentlySelected;

        bool isTargetProducer = false;
        if (selected != null)
        {
            // The check is on base entity type, so selecting any producer stops the hints, not
            // only one that is out of range.
            isTargetProducer = Zalvivo.Data.EntityTypeHelper.GetBaseType(selected.Data.Type) ==
                               Zalvivo.Data.EntityType.PRODUCER;
        }

        // Hiding first means the marker stays hidden whenever no producer is out of range.
        hideTapp.Activate();

        if (isTargetProducer)
        {
            // T: There is a producer selected
            // Tutorial done, don't show more tapp
            return;
        }

        foreach (var producer in producers)
        {
            // T: There is no selected producer
            // F: Need to find out of there is a producer which is outside spec
            if (producer.Hz < 49.8 || producer.Hz > 50.2)
            {
                // T: There is a producer outside spec
                // Show tap on that
                tapIndicator.targetCoord = producer.Data.Coord;
                tapIndicator.Anchor = ShowTappMarker.type.ENTITY;
                tapIndicator.Activate();
                break;
            }
        }
    }
}
