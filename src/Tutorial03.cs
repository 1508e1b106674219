/*
 * Guides the player to link the board's first producer and first consumer with cables, choosing
 * one tap marker on each call. Begin stores those two entities and reruns BehaviourTree on
 * selection, deselection and circuit change. Each run rebuilds its view from scratch: the board's
 * cables, the producer's circuit consumer count, the selection, the first connected-icon entity,
 * any cable with fewer than two connections, and the remaining tower currency. It hides the
 * marker, then checks these in a fixed priority order and stops at the first case that applies.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.EventSystem.Events;
using SollaVik;
using Zalvivo.Behaviours.Entities;
using Zalvivo.Data;
using Zalvivo.Managers;
using Zalvivo.Interfaces;
using Zalvivo;

public class Tutorial03 : TutorialBase
{
    IProducer producer;
    IConsumer consumer;
    ShowTappMarker tapIndicator = new ShowTappMarker();

    /// <summary>
    /// This marker targets the cable panel's delete button instead of a board cell.
    /// </summary>
    ShowTappMarker uiTapIndicator = new ShowTappMarker
        {Anchor = ShowTappMarker.type.GUI, uiHierarchyPath = "UI/ScreenSpace/CableInfoPanel/BtnDelete"};

    HideTappMarker hideTapp = new HideTappMarker();
    HideSwipeMarker hideSwipe = new HideSwipeMarker();

    protected override void Begin()
    {
        tapIndicator.Init(modules, null);
        uiTapIndicator.Init(modules, null);
        hideTapp.Init(modules, null);
        hideSwipe.Init(modules, null);

        List<IProducer> producers = new List<IProducer>(5);
        List<IConsumer> consumers = new List<IConsumer>(5);
        modules.entities.GetEntitiesOnBoard(ref producers);
        // Begin needs at least one producer and one consumer on the board, because indexing an
        // empty array throws.
        producer = producers.ToArray()[0];
        modules.entities.GetEntitiesOnBoard(ref consumers);
        consumer = consumers.ToArray()[0];

        Messenger.AddListener<NSelectedEntity>(OnSelectEntity);
        Messenger.AddListener<NDeselectedEntity>(OnDeselectEntity);
        Messenger.AddListener<NCircuitChanged>(OnCircuitChanged);

        BehaviourTree();
    }

    protected override void End()
    {
        Messenger.RemoveListener<NSelectedEntity>(OnSelectEntity);
        Messenger.RemoveListener<NDeselectedEntity>(OnDeselectEntity);
        Messenger.RemoveListener<NCircuitChanged>(OnCircuitChanged);
    }

    void OnSelectEntity(NSelectedEntity msg)
    {
        BehaviourTree();
    }

    void OnDeselectEntity(NDeselectedEntity msg)
    {
        BehaviourTree();
    }

    void OnCircuitChanged(NCircuitChanged msg)
    {
        BehaviourTree();
    }

    void BehaviourTree()
    {
        // Start at selected
        IGameEntityBehaviour selected = EntitySelector.CurrentlySelected;

        // Find all conductors in tutorial mode
        List<CableBehaviour> ghostConductors = new List<CableBehaviour>();
        modules.entities.GetEntitiesOnBoard(ref ghostConductors);

        // There must be a producer with active consumers
        bool powerConnected = producer != null && modules.simulator.CircuitMonitor.GetCircuit((ICircuitEntityBehaviour) producer).consumers > 0;

        bool isSelectedCable = false;
        if (selected != null)
        {
            isSelectedCable =
                Zalvivo.Data.EntityTypeHelper.GetBaseType(selected.Data.Type) == Zalvivo.Data.EntityType.CABLE;
        }

        bool hasGhostConductors = ghostConductors.Count > 0;
        CableBehaviour orphan = GetCableOrphan(ghostConductors);

        bool canAfford = CanAfford();

        IGameEntityBehaviour hasConnected = null;
        if (EntityConstruction.HasConnectedIcon.Count > 0)
        {
            // Only the first entity in HasConnectedIcon is compared with the stored producer and
            // consumer.
            hasConnected = EntityConstruction.HasConnectedIcon.ToArray()[0];
        }

        bool connectedToProducer = false;
        if (isSelectedCable && selected != null && hasConnected == producer)
        {
            connectedToProducer = true;
        }

        bool connectedToConsumer = false;
        if (isSelectedCable && selected != null && hasConnected == consumer)
        {
            connectedToConsumer = true;
        }

        hideTapp.Activate();

        if (powerConnected)
        {
            // Game win (will never happend durint tutorial)
            return;
        }

        // With a cable selected and the connected icon on the producer, the marker goes to the
        // producer. The consumer branch below mirrors this.
        if (connectedToProducer)
        {
            tapIndicator.targetCoord = producer.Data.Coord;
            tapIndicator.Activate();
            return;
        }

        if (connectedToConsumer)
        {
            tapIndicator.targetCoord = consumer.Data.Coord;
            tapIndicator.Activate();
            return;
        }

        // Stop process if player has un-deployd any Soft-Conductors
        if (!canAfford)
        {
            // If tower currency has run out and a cable is selected, the delete-button marker is
            // shown. With no cable selected, the checks go on.
            if (isSelectedCable)
            {
                uiTapIndicator.Activate();
                return;
            }

            // No conductor selected, but the player will have to start from scratch since a circuit was deleted
        }

        // Player needs to select an orphan conductor
        if (orphan != null && selected == orphan)
        {
            // Orphan selected, no need to activate another marker here.
            return;
        }

        // If no cable has a free end, a selected cable gets the delete-button marker. Otherwise
        // the checks go on.
        if (orphan == null)
        {
            if (isSelectedCable)
            {
                uiTapIndicator.Activate();
                return;
            }

            // Start from scratch 
        }

        // When orphan is set, hasGhostConductors also holds, since orphan is taken from that same
        // list.
        if (hasGhostConductors && orphan != null)
        {
            tapIndicator.targetCoord = orphan.Data.Coord;
            tapIndicator.Activate();
            return;
        }

        // With the consumer selected, the marker moves one cell along y: a consumer at (5, 8)
        // gives (5, 9).
        if (selected == (IGameEntityBehaviour) consumer)
        {
            tapIndicator.targetCoord = consumer.Data.Coord;
            tapIndicator.targetCoord.y += 1;
            tapIndicator.Activate();
            return;
        }

        // Fallback: the marker goes on the consumer cell itself.
        tapIndicator.targetCoord = consumer.Data.Coord;
        tapIndicator.Activate();
    }

    /// <summary>
    /// Dispatches one query object for the small, medium and large tower types in turn. It reads
    /// amount only once, after the last dispatch.
    /// </summary>
    private bool CanAfford()
    {
        QCurrencyAvailable q = new QCurrencyAvailable();
        q.type = CurrencyType.TRANSMISSION_TOWER_SMALL;
        Messenger.Dispatch(q);
        q.type = CurrencyType.TRANSMISSION_TOWER_MEDIUM;
        Messenger.Dispatch(q);
        q.type = CurrencyType.TRANSMISSION_TOWER_LARGE;
        Messenger.Dispatch(q);

        return q.amount > 0;
    }

    /// <summary>
    /// Returns the last cable in list order with fewer than two connections, or null when there is
    /// none or the list is empty.
    /// </summary>
    private CableBehaviour GetCableOrphan(List<CableBehaviour> cables)
    {
        CableBehaviour orphan = null;

        foreach (var cable in cables)
        {
            // I'm looking for connections on the cable
            if (cable.Data.ConnectionCount < 2)
            {
                // This cable only has one end connected
                orphan = cable;
            }
        }

        return orphan;
    }
}
