/*
 * Tells a press-and-hold apart from a drag on a UI object. Pointer down starts a hold timer, and
 * Update reports its progress. Staying down for half a second fires Lift, while moving past a
 * small distance first cancels the hold and fires BeginDrag. Only a drag begun that way fires
 * EndDrag when it ends. Every handler ignores input while inactive, and -1 is reported whenever a
 * hold stops.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using UnityEngine.UI;

public class EntityMover : MonoBehaviour, 
	IBeginDragHandler, IEndDragHandler, IDragHandler, 
	IPointerDownHandler, IPointerUpHandler
{
	public Action 	BeginDrag;
	public Action	EndDrag;
	public Action	Lift;


	bool _active = false;

	/// <summary>
	/// Setting this shows or hides the GameObject and cancels any pending hold.
	/// </summary>
	public bool active {
		set {
			_active = value;
			gameObject.SetActive(_active);
			holding = false;
		}
		get {
			return _active;
		}
	}

	bool holding;
	bool dragging;
	float holdBeginTime;

	/// <summary>
	/// Gets hold progress, where 0 means just pressed and -1 means the hold ended; the no-op
	/// default lets it be called without a null check.
	/// </summary>
	public Action<float> 	holdTimeUpdated = f=>{};

	Vector2 dragStart;

	/// <summary>
	/// Compared with a squared distance, so a drag starts once the pointer moves more than 2
	/// pixels.
	/// </summary>
	const float dragThreshold = 4;
	static float holdTime = .5F;

	void Update()
	{
		if( !holding ) return;

		// Real time ignores Time.timeScale, so holds still complete while the game is paused.
		var t = Time.realtimeSinceStartup - holdBeginTime;

		// Progress is sent before the check, so it can slightly exceed 1, for example 0.52 / 0.5 =
		// 1.04, just before Lift.
		holdTimeUpdated(t/holdTime);

		if( t > holdTime ) {
			holding = false;

			if( Lift != null) Lift();

			holdTimeUpdated(-1);
		}
	}

	#region IBeginDragHandler implementation
	public void OnBeginDrag(PointerEventData eventData)
	{
		if( !active ) return;

		dragStart = eventData.position;
	}
	#endregion

	#region IEndDragHandler implementation
	public void OnEndDrag(PointerEventData eventData)
	{
		if( !active ) return;

		// Drags that never crossed the threshold during a hold produce no EndDrag.
		if( !dragging ) return;
		dragging = false;

		if( EndDrag != null) EndDrag();
	}
	#endregion

	#region IDragHandler implementation
	public void OnDrag(PointerEventData eventData)
	{
		if( !active ) return;

		// Movement starts a drag only while a hold is pending, so after Lift or pointer up it is
		// ignored.
		if( holding )
		{
			if ( (dragStart - eventData.position).sqrMagnitude > dragThreshold)  {

				holding = false;
				holdTimeUpdated(-1f);
				if( BeginDrag != null ) BeginDrag();

				dragging = true;
			}
		}
	}
	#endregion

	#region IPointerDownHandler implementation
	public void OnPointerDown(PointerEventData eventData)
	{
		if( !active) return;


		holding = true;
		holdTimeUpdated(0);
		holdBeginTime = Time.realtimeSinceStartup;
	}
	#endregion

	#region IPointerUpHandler implementation
	public void OnPointerUp(PointerEventData eventData)
	{
		if( !active ) return;

		holding = false;
		holdTimeUpdated(-1);
	}
	#endregion
}
