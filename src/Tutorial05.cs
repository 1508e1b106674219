/*
 * Runs a fixed, scripted sequence of tutorial steps. Each step sets up a textbox or tap marker,
 * then registers a one-shot listener whose handler removes itself and starts the next step. The
 * cable cell is locked at the start and unlocked in Step3. The player is then walked through
 * deleting the cable and, in the final loop, rebuilding a medium cable from the consumer back to
 * that cell. The shared TextboxEvent and ShowTappMarker instances keep any field a step does not
 * overwrite, so later steps inherit earlier anchors, targets and button settings.
 */
using UnityEngine;
using System.Collections;
using Zalvivo.Data;
using Zalvivo.Sim;
using Zalvivo.Interfaces;
using SollaVik;
using Zalvivo;
using Zalvivo.Managers;
using Assets.Scripts.EventSystem.Events;

public class Tutorial05 : TutorialBase {
	/// <summary>
	/// Textboxes and tap markers point at this cell, and the player must select and delete the
	/// cable here. consumerCoord is the cell the build loop asks the player to select before
	/// placing.
	/// </summary>
	Point cableCoord = new Point(17,19);
	Point consumerCoord = new Point(18,19);
	ICircuitEntityBehaviour cable;

	string step1Text;
	string step1Btn;
	string step3Text;
	string step4Text;

	SetPausedEvent pauseEvent = new SetPausedEvent();
	TextboxEvent textboxEvent = new TextboxEvent();
	ShowTappMarker showTapp = new ShowTappMarker();
	HideTappMarker hideTapp = new HideTappMarker();


	/// <summary>
	/// The text fields are filled through callbacks, so they hold whatever Loc has delivered by the
	/// time a step reads them. The cable entity is looked up once and kept in cable, so Step3 can
	/// unlock the same object it locks here.
	/// </summary>
	protected override void Begin() {
		Loc.Get(3000, (str) => { step1Text = str; });
		Loc.Get(3001, (str) => { step1Btn = str; });
		Loc.Get(3002, (str) => { step3Text = str; });
		Loc.Get(3003, (str) => { step4Text = str; });

		showTapp.Init(modules);
		hideTapp.Init(modules);
		textboxEvent.Init(modules);
		pauseEvent.Init(modules);

		Messenger.AddListener<NTensionUpdated>(CheckStep0);
		modules.entities.GetEntityAt<ICircuitEntityBehaviour>(cableCoord, out cable);
		cable.Data.Locked = true;
	}

	/// <summary>
	/// Removes every listener that any step or the loop can register, so the tutorial can end at
	/// whichever step is active.
	/// </summary>
	protected override void End() {
		Messenger.RemoveListener<NTensionUpdated>(CheckStep0);
		Messenger.RemoveListener<CAdvanceTutorial>(CheckStep1);
		Messenger.RemoveListener<NOverloadedEntity>(CheckStep2);
		Messenger.RemoveListener<CAdvanceTutorial>(CheckStep3);
		Messenger.RemoveListener<CAdvanceTutorial>(CheckStep4);
		Messenger.RemoveListener<NSelectedEntity>(CheckStep5);
		Messenger.RemoveListener<NDeselectedEntity>(CheckStep6);
		Messenger.RemoveListener<NRemovedEntity>(CheckStep7);
		Messenger.RemoveListener<CSetEntityBuildSize>(LoopCheck_1);
		Messenger.RemoveListener<NSelectedEntity>(LoopCheck_2);
		Messenger.RemoveListener<NDeselectedEntity>(LoopCheck_3);
		Messenger.RemoveListener<NPlacedEntity>(LoopCheck_4);
	}

	/// <summary>
	/// The listener is removed before anything else, so later tension updates cannot queue more
	/// delayed Step1 calls.
	/// </summary>
	void CheckStep0(NTensionUpdated msg) {
		Messenger.RemoveListener<NTensionUpdated>(CheckStep0);
		StartCoroutine(Step1Wait());
	}

	IEnumerator Step1Wait() {
		yield return new WaitForSeconds(1);
		Step1();
	}

	/// <summary>
	/// Pausing here freezes the simulation until the player presses the textbox button, which sends
	/// CAdvanceTutorial.
	/// </summary>
	void Step1() {
		textboxEvent.Anchor = TextboxEvent.type.ENTITY;
		textboxEvent.text = step1Text;
		textboxEvent.showButton = true;
		textboxEvent.buttonLabel = step1Btn;
		textboxEvent.targetCoord = cableCoord;

		textboxEvent.Activate();

		pauseEvent.paused = true;
		pauseEvent.Activate();

		Messenger.AddListener<CAdvanceTutorial>(CheckStep1);
	}

	void CheckStep1(CAdvanceTutorial msg) {
		Messenger.RemoveListener<CAdvanceTutorial>(CheckStep1);
		Step2();
	}

	void Step2() {
		pauseEvent.paused = false;
		pauseEvent.Activate();
		Messenger.AddListener<NOverloadedEntity>(CheckStep2);
	}

	void CheckStep2(NOverloadedEntity msg) {
		Messenger.RemoveListener<NOverloadedEntity>(CheckStep2);
		Step3();
	}

	/// <summary>
	/// Only the text is replaced, so the entity anchor, the cable target, the button and its label
	/// all carry over from Step1. Unlocking the cable here is what lets the player delete it in
	/// Step6.
	/// </summary>
	void Step3() {
		textboxEvent.text = step3Text;
		textboxEvent.Activate();
		cable.Data.Locked = false;
		Messenger.AddListener<CAdvanceTutorial>(CheckStep3);
	}

	void CheckStep3(CAdvanceTutorial msg) {
		Messenger.RemoveListener<CAdvanceTutorial>(CheckStep3);
		Step4();
	}

	/// <summary>
	/// Grants one medium tower and unhides its button before the textbox is moved onto that
	/// button's GUI path. showButton and buttonLabel still carry their Step1 values, so the advance
	/// button stays visible.
	/// </summary>
	void Step4() {
		CUpdateCurrency currencyMsg = new CUpdateCurrency();
		currencyMsg.type = CurrencyType.TRANSMISSION_TOWER_MEDIUM;
		currencyMsg.amount = 1;
		currencyMsg.mode = GenericStatus.ADD;
		Messenger.Dispatch(currencyMsg);

		CToggleCableButton toggleMsg = new CToggleCableButton();
		toggleMsg.type = CurrencyType.TRANSMISSION_TOWER_MEDIUM;
		toggleMsg.hide = false;
		Messenger.Dispatch(toggleMsg);

		textboxEvent.text = step4Text;
		textboxEvent.uiHierarchyPath = "UI/ScreenSpace/DefaultPanel/CableSize/LayoutElement/BtnMedium";
		textboxEvent.Anchor = TextboxEvent.type.GUI;
		
		textboxEvent.Activate();
		Messenger.AddListener<CAdvanceTutorial>(CheckStep4);
	}

	void CheckStep4(CAdvanceTutorial msg) {
		Messenger.RemoveListener<CAdvanceTutorial>(CheckStep4);
		Step5();
	}

	void Step5() {
		showTapp.Anchor = ShowTappMarker.type.ENTITY;
		showTapp.targetCoord = cableCoord;
		showTapp.Activate();
		Messenger.AddListener<NSelectedEntity>(CheckStep5);
	}

	/// <summary>
	/// A selection at any other cell returns early and keeps the listener, so only selecting the
	/// cable advances.
	/// </summary>
	void CheckStep5(NSelectedEntity msg) {
		if(msg.entity.Data.Coord != cableCoord) {
			return;
		}
		Messenger.RemoveListener<NSelectedEntity>(CheckStep5);
		Step6();
	}

	void Step6() {
		showTapp.Anchor = ShowTappMarker.type.GUI;
		showTapp.uiHierarchyPath = "UI/ScreenSpace/CableInfoPanel/BtnDelete";
		showTapp.Activate();
		Messenger.AddListener<NDeselectedEntity>(CheckStep6);
		Messenger.AddListener<NRemovedEntity>(CheckStep7);
	}

	/// <summary>
	/// Deselecting before deleting goes back to Step5, which puts the marker on the cable again.
	/// Each handler removes both listeners, so only the first of the two events takes effect.
	/// </summary>
	void CheckStep6(NDeselectedEntity msg) {
		Messenger.RemoveListener<NDeselectedEntity>(CheckStep6);
		Messenger.RemoveListener<NRemovedEntity>(CheckStep7);
		Step5();
	}

	void CheckStep7(NRemovedEntity msg) {
		Messenger.RemoveListener<NDeselectedEntity>(CheckStep6);
		Messenger.RemoveListener<NRemovedEntity>(CheckStep7);
		Step8();
	}

	void Step8() {
		LoopEnter();
	}

	/// <summary>
	/// LoopCheck runs once right away, so a marker is shown before any message arrives.
	/// </summary>
	void LoopEnter() {
		Messenger.AddListener<CSetEntityBuildSize>(LoopCheck_1);
		Messenger.AddListener<NSelectedEntity>(LoopCheck_2);
		Messenger.AddListener<NDeselectedEntity>(LoopCheck_3);
		Messenger.AddListener<NPlacedEntity>(LoopCheck_4);

		LoopCheck();
	}

	void LoopExit() {
		Messenger.RemoveListener<CSetEntityBuildSize>(LoopCheck_1);
		Messenger.RemoveListener<NSelectedEntity>(LoopCheck_2);
		Messenger.RemoveListener<NDeselectedEntity>(LoopCheck_3);
		Messenger.RemoveListener<NPlacedEntity>(LoopCheck_4);
		Step9();
	}

	void LoopCheck_1(CSetEntityBuildSize msg) {
		LoopCheck();
	}

	void LoopCheck_2(NSelectedEntity msg) {
		LoopCheck();
	}

	void LoopCheck_3(NDeselectedEntity msg) {
		LoopCheck();
	}

	/// <summary>
	/// Placing any entity ends the loop, whatever its size or position.
	/// </summary>
	void LoopCheck_4(NPlacedEntity msg) {
		LoopExit();
	}

	/// <summary>
	/// The checks run in priority order. For example, with MEDIUM chosen and the entity at (18,19)
	/// selected, both early returns are skipped and the marker moves to (17,19). With any other
	/// size chosen, the marker stays on the medium button whatever is selected.
	/// </summary>
	void LoopCheck() {
		if(EntityConstruction.EntitySize != EntityType.MEDIUM) {
			showTapp.Anchor = ShowTappMarker.type.GUI;
			showTapp.uiHierarchyPath = "UI/ScreenSpace/DefaultPanel/CableSize/LayoutElement/BtnMedium";
			showTapp.Activate();
			return;
		}

		if(EntitySelector.CurrentlySelected == null || EntitySelector.CurrentlySelected.Data.Coord != consumerCoord) {
			showTapp.Anchor = ShowTappMarker.type.ENTITY;
			showTapp.targetCoord = consumerCoord;
			showTapp.Activate();
			return;
		}

		showTapp.Anchor = ShowTappMarker.type.ENTITY;
		showTapp.targetCoord = cableCoord;
		showTapp.Activate();
	}

	void Step9() {
		hideTapp.Activate();
	}
}
