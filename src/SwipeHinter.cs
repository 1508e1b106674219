/*
 * Keeps an animated swipe marker on screen over a target named by a marker message: a UI element,
 * a scene object's transform or a fixed world point. A show message stores one of three position
 * functions in calculator. SetPosition adds offset to that function's result and applies it as the
 * anchored position. Camera zoom and move notifications call SetPosition again so the marker
 * follows the view. Hide, level load and level unload deactivate the object and clear calculator.
 * NSetupComplete must arrive before the first show, because the show path reads modules.level.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zalvivo;
using Zalvivo.Sim;
using SollaVik;

public class SwipeHinter : UIBehaviour
{
	Transform targetWorld;
	Vector3 targetWorldVector;
	RectTransform targetUIElement;
	Vector2 offset;
	public Animator animator;
	public CanvasScaler canvasScaler;
	ModuleRefs modules;
	/// <summary>
	/// One of the three Calc methods picked by the last show message, or null while hidden; null
	/// makes SetPosition return without moving anything.
	/// </summary>
	Func<Vector2> calculator;

	protected override void Awake()
	{
		base.Awake();

		Messenger.AddListener<CUpdateSwipeMarker>(OnUpdateMarker);
		Messenger.AddListener<NLevelLoading>(OnLevelLoading);
		Messenger.AddListener<NLevelUnloading>(OnLevelUnloading);

		Messenger.AddListener<NCameraZoomChange>((msg) => { SetPosition(); });
		Messenger.AddListener<NCameraPositionChange>((msg) => { SetPosition(); });
		Messenger.AddListener<NSetupComplete>(OnSetupComplete);

		gameObject.SetActive(false);
		calculator = null;

		// Rebind resets the animator to its default state before any show message sets the Up
		// flag.
		animator.Rebind();
	}

	void OnSetupComplete(NSetupComplete msg)
	{
		modules = msg.modules;
	}

	void OnLevelUnloading(NLevelUnloading msg)
	{
		gameObject.SetActive(false);
		calculator = null;
	}

	void OnLevelLoading(NLevelLoading msg)
	{
		gameObject.SetActive(false);
		calculator = null;
	}

	void OnUpdateMarker(CUpdateSwipeMarker msg)
	{
		if (msg.show)
		{
			Point coord = Point.zero;

			if (msg.entity != null)
			{
				targetWorld = msg.entity.transform;
				calculator = CalcTargetWorldPos;
				modules.level.Grid.ConvertWorldSpaceToReal(targetWorld.position.x, targetWorld.position.z, ref coord);
			}
			else
			{
				targetWorldVector = msg.targetVector;
				calculator = CalcTargetWorldVectorPos;
				modules.level.Grid.ConvertWorldSpaceToReal(targetWorldVector.x, targetWorldVector.z, ref coord);
			}

			// A UI element replaces the world target chosen just above, so it wins when a message
			// carries both.
			if (msg.uiElement != null)
			{
				targetUIElement = msg.uiElement;
				calculator = CalcTargetUIElementPos;
			}

			offset = msg.ssOffsett;
			SetPosition();
			gameObject.SetActive(true);
			animator.SetBool("Up", msg.up);
			Canvas.ForceUpdateCanvases();
		}

		else
		{
			gameObject.SetActive(false);
			calculator = null;
		}
	}

	void SetPosition()
	{
		if (calculator == null) return;

		// calculator returns canvas units (screen pixels divided by scaleFactor), so offset is in
		// canvas units too.
		Vector2 pos = calculator() + offset;
		(transform as RectTransform).anchoredPosition = pos;
	}

	Vector2 CalcTargetWorldPos()
	{
		return Camera.main.WorldToScreenPoint(targetWorld.position) / canvasScaler.scaleFactor;
	}

	Vector2 CalcTargetWorldVectorPos()
	{
		return Camera.main.WorldToScreenPoint(targetWorldVector) / canvasScaler.scaleFactor;
	}

	Vector2 CalcTargetUIElementPos()
	{
		// Shifts from the element's pivot to its center: pivot (0, 1) on a 200x60 rect gives (0.5,
		// -0.5) and a shift of (100, -30).
		Vector2 pivotOffset = new Vector2(0.5f - targetUIElement.pivot.x, 0.5f - targetUIElement.pivot.y);
		Vector2 size = new Vector2(targetUIElement.rect.width * pivotOffset.x, targetUIElement.rect.height * pivotOffset.y);
		return (Vector2)targetUIElement.position / canvasScaler.scaleFactor + size;
	}
}
