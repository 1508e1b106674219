/*
 * Counts entities placed minus removed during this tutorial. The first time the count passes one
 * while time runs, it grants a transformer, unhides its button and shows a textbox anchored to
 * that button. Every registered message funnels into BehaviourTree, which re-evaluates this
 * condition.
 */
using UnityEngine;
using Zalvivo.Data;
using Zalvivo.Sim;
using System.Collections.Generic;
using Zalvivo.Interfaces;
using SollaVik;
using Zalvivo;
using Assets.Scripts.EventSystem.Events;

public class Tutorial25 : TutorialBase {
	int linesBuilt;
	bool didShowInfo;
	List<IProducer> producers = new List<IProducer>(5);
	List<IConsumer> consumers = new List<IConsumer>(5);
	TextboxEvent textboxEvent = new TextboxEvent();

	string transformerInfoText;
	string continueBtn;
	
	protected override void Begin() {
		Loc.Get(3006, (str) => { transformerInfoText = str; });
		Loc.Get(3001, (str) => { continueBtn = str; });
		
		producers.Clear();
		consumers.Clear();
		modules.entities.GetEntitiesOnBoard<IProducer>(ref producers);
		modules.entities.GetEntitiesOnBoard<IConsumer>(ref consumers);
		textboxEvent.Init(modules);

		Messenger.AddListener<NPlacedEntity>(PlacedEntity);
		Messenger.AddListener<NRemovedEntity>(RemovedEntity);

		Messenger.AddListener<NDeselectedEntity>(BehaviourTree);
		Messenger.AddListener<NSelectedEntity>(BehaviourTree);
		Messenger.AddListener<NHzUpdated>(BehaviourTree);
		Messenger.AddListener<NCircuitChanged>(BehaviourTree);
		BehaviourTree();
	}

	protected override void End() {
		Messenger.RemoveListener<NPlacedEntity>(PlacedEntity);
		Messenger.RemoveListener<NRemovedEntity>(RemovedEntity);

		Messenger.RemoveListener<NDeselectedEntity>(BehaviourTree);
		Messenger.RemoveListener<NSelectedEntity>(BehaviourTree);
		Messenger.RemoveListener<NHzUpdated>(BehaviourTree);
		Messenger.RemoveListener<NCircuitChanged>(BehaviourTree);
	}

	/// <summary>
	/// Every placement counts, whatever kind of entity is placed.
	/// </summary>
	void PlacedEntity(Message msg = null) {
		linesBuilt++;
		BehaviourTree();
	}

	void RemovedEntity(Message msg = null) {
		linesBuilt--;
		BehaviourTree();
	}

	/// <summary>
	/// Taking a base Message lets one method serve as the handler for four message types. For
	/// example, after two placements linesBuilt is 2, which passes the check. If time is paused
	/// then, the check waits for the next unpaused call with the count still above one.
	/// </summary>
	void BehaviourTree(Message msg = null) {
		if(HyperTime.paused) return;

		if(linesBuilt > 1 && !didShowInfo) {
			didShowInfo = true;
			CUpdateCurrency currencyMsgTransformer = new CUpdateCurrency();
	        currencyMsgTransformer.type = CurrencyType.TRANSFORMER;
	        currencyMsgTransformer.amount = 1;
	        currencyMsgTransformer.mode = GenericStatus.ADD;
	        Messenger.Dispatch(currencyMsgTransformer);
	        CToggleCableButton toggleMsg = new CToggleCableButton();
	        toggleMsg.type = CurrencyType.TRANSFORMER;
	        toggleMsg.hide = false;
	        Messenger.Dispatch(toggleMsg);

			textboxEvent.uiHierarchyPath = "UI/ScreenSpace/DefaultPanel/CableSize/LayoutElement/BtnTransformer";
			textboxEvent.Anchor = TextboxEvent.type.GUI;
			// The offset is added only once, because didShowInfo blocks any later pass through
			// this block.
			textboxEvent.ScreenOffset += new Vector2(0, 0.05f);
	        textboxEvent.text = transformerInfoText;
	        textboxEvent.showButton = true;
	        textboxEvent.buttonLabel = continueBtn;
	        // Reads the first producer found in Begin, so at least one producer must be on the
	        // board.
	        textboxEvent.targetCoord = producers[0].Data.Coord;

	        textboxEvent.Activate();
		}

		
	}
}
