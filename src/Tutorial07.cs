/*
 * Watches the circuits of the consumers on the board, cable tension and event-card closes. It
 * decides which of two paused textboxes to show. Begin collects the producers and consumers once,
 * builds the consumer circuit list, and then reacts to messages by updating flags and calling
 * BehaviourTree. Closing an event card records whether every consumer circuit has a producer. A
 * rising cable tension sets a latched overload flag, and BehaviourTree turns either flag into a
 * textbox and a pause, clearing the flags so each trigger shows once. Pressing the textbox button
 * resumes HyperTime.
 */
using UnityEngine;
using Zalvivo.Data;
using Zalvivo.Sim;
using System.Collections.Generic;
using Zalvivo.Interfaces;
using SollaVik;
using Zalvivo;
using Zalvivo.Managers;
using Assets.Scripts.EventSystem.Events;

public class Tutorial07 : TutorialBase {
	/// <summary>
	/// Latched: once set, it stays true until an event card closes or the overload textbox is
	/// shown.
	/// </summary>
	bool isOverloading;
	bool didBuildRedundancy;
	bool didNotBuildRedundancy;

	IGameEntityBehaviour lastBrokenEntity;
	IGameEntityBehaviour lastOverloaded;

	List<IProducer> producers = new List<IProducer>(5);
	List<IConsumer> consumers = new List<IConsumer>(5);
	List<CircuitData> consumerCircuits = new List<CircuitData>();

	string redundancyBtn;
	string redundancyText;
	string notRedundancyText;

	ShowTappMarker tapIndicator = new ShowTappMarker();
	HideTappMarker hideTapp = new HideTappMarker();
	TextboxEvent textboxEvent = new TextboxEvent();

	protected override void Begin() {
		Loc.Get(3001, (str) => { redundancyBtn = str; });
		Loc.Get(3004, (str) => { redundancyText = str; });
		Loc.Get(3005, (str) => { notRedundancyText = str; });

		tapIndicator.Init(modules);
		hideTapp.Init(modules);
		textboxEvent.Init(modules);

		producers.Clear();
		consumers.Clear();
		consumerCircuits.Clear();
		lastOverloaded = null;
		lastBrokenEntity = null;
		modules.entities.GetEntitiesOnBoard<IProducer>(ref producers);
		modules.entities.GetEntitiesOnBoard<IConsumer>(ref consumers);
		OnCircuitChanged();

        Messenger.AddListener<NSelectedEntity>(OnSelectEntity);
        Messenger.AddListener<NDeselectedEntity>(OnDeselectEntity);
        Messenger.AddListener<NHzUpdated>(OnHzUpdated);
        Messenger.AddListener<NTensionUpdated>(OnTensionUpdated);
        Messenger.AddListener<NCircuitChanged>(OnCircuitChanged);
        Messenger.AddListener<NEventCardClosed>(OnEventCardClose);
        Messenger.AddListener<CAdvanceTutorial>(OnAdvanceTutorial);
        Messenger.AddListener<NBreakDownEntity>(OnBreakdownEntity);

        BehaviourTree();
	}

	protected override void End() {
		Messenger.RemoveListener<NSelectedEntity>(OnSelectEntity);
        Messenger.RemoveListener<NDeselectedEntity>(OnDeselectEntity);
        Messenger.RemoveListener<NHzUpdated>(OnHzUpdated);
        Messenger.RemoveListener<NTensionUpdated>(OnTensionUpdated);
        Messenger.RemoveListener<NCircuitChanged>(OnCircuitChanged);
        Messenger.RemoveListener<NEventCardClosed>(OnEventCardClose);
        Messenger.RemoveListener<CAdvanceTutorial>(OnAdvanceTutorial);
        Messenger.RemoveListener<NBreakDownEntity>(OnBreakdownEntity);
	}

    /// <summary>
    /// For example, a cable's tension going from 3 to 5 sets the latch, while 5 to 3 leaves it
    /// false. lastOverloaded is updated on every cable update, even while the latch is set.
    /// </summary>
    void OnTensionUpdated(NTensionUpdated msg) {
        if(msg.entity.Data.Type.GetBaseType() != EntityType.CABLE) {
            return;
        }
        lastOverloaded = msg.entity;
        if(isOverloading) return;
        isOverloading = msg.newvalue > msg.oldvalue; 
        BehaviourTree();
    }

    void OnSelectEntity(NSelectedEntity msg) {
        BehaviourTree();
    }

    void OnDeselectEntity(NDeselectedEntity msg) {
        BehaviourTree();
    }

    void OnHzUpdated(NHzUpdated msg) {
    }

    void OnAdvanceTutorial(CAdvanceTutorial msg) {
        HyperTime.Start();
    }

    void OnBreakdownEntity(NBreakDownEntity msg) {
    	lastBrokenEntity = msg.entity;
    }

    /// <summary>
    /// With no circuits in the list this returns true. A single circuit whose producer count is 0
    /// makes it false.
    /// </summary>
    bool AllConsumersConnected() {
        foreach(var circuit in consumerCircuits) {
            if(circuit.producers == 0) return false;
        }
        return true;
    }

    /// <summary>
    /// Exactly one of the two redundancy flags ends up true, and the overload latch is reset, so
    /// only the card's outcome drives the next textbox.
    /// </summary>
    void OnEventCardClose(NEventCardClosed msg) {
    	if(!AllConsumersConnected()) {
    		didNotBuildRedundancy = true;
    		didBuildRedundancy = false;
    	} else {
    		didNotBuildRedundancy = false;
    		didBuildRedundancy = true;
    	}
    	isOverloading = false;
    	BehaviourTree();
    }

    /// <summary>
    /// The optional message lets Begin call this directly. Consumers sharing one circuit add it
    /// only once, so each circuit is checked a single time.
    /// </summary>
    void OnCircuitChanged(NCircuitChanged msg = null) {
        consumerCircuits.Clear();
        foreach(IConsumer consumer in consumers) {
            CircuitData circuit = modules.simulator.CircuitMonitor.GetCircuit((ICircuitEntityBehaviour)consumer);
            if (!consumerCircuits.Contains(circuit)) {
                consumerCircuits.Add(circuit);
            }
        }
        BehaviourTree();
    }

    /// <summary>
    /// Nothing is done while time is paused, and the flags stay set until a later call runs
    /// unpaused. The first branch clears both redundancy flags, so the second branch cannot also
    /// fire in the same call.
    /// </summary>
    void BehaviourTree() {
    	if(HyperTime.paused) return;

        hideTapp.Activate();
		if(didNotBuildRedundancy) {
			HyperTime.Pause();
	        textboxEvent.Anchor = TextboxEvent.type.ENTITY;
	        textboxEvent.text = redundancyText;
	        textboxEvent.showButton = true;
	        textboxEvent.buttonLabel = redundancyBtn;
	        textboxEvent.targetCoord = lastBrokenEntity.Data.Coord;
	        textboxEvent.Activate();
	        didNotBuildRedundancy = false;
	        didBuildRedundancy = false;
		}

		if(didBuildRedundancy && isOverloading) {
			HyperTime.Pause();
	        textboxEvent.Anchor = TextboxEvent.type.ENTITY;
	        textboxEvent.text = notRedundancyText;
	        textboxEvent.showButton = true;
	        textboxEvent.buttonLabel = redundancyBtn;
	        textboxEvent.targetCoord = lastOverloaded.Data.Coord;
	        textboxEvent.Activate();
	        isOverloading = false;
	        didNotBuildRedundancy = false;
	        didBuildRedundancy = false;
		}

    }
}
