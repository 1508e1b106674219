/*
 * Two events show and hide a swipe marker by dispatching an update message. ShowSwipeMarker
 * anchors the marker to a board coordinate, using either the entity there or that cell's world
 * position. It can also anchor to a UI element found by its scene hierarchy path. HideSwipeMarker
 * only sends show = false.
 */
using FullSerializer;
using SollaVik;
using Zalvivo.Behaviours.Entities;
using Zalvivo.Data;
using Zalvivo.Events;
using Zalvivo.Sim;
using UnityEngine;

namespace Assets.Scripts.EventSystem.Events
{
	[fsObject(MemberSerialization = fsMemberSerialization.OptIn)]
	public class ShowSwipeMarker : EventBase
	{
		private RectTransform _target;

		[SerializeField]
		public string uiHierarchyPath = string.Empty;

		[SerializeField]
		public type Anchor;

		[SerializeField]
		public Point targetCoord;

		[SerializeField]
		public bool Up;

		[SerializeField]
		public Vector2 ssOffsett;

		public RectTransform TargetTransform
		{
			get
			{
				// A non-empty path always wins: the target is looked up again on each read, so the
				// stored reference only matters when the path is empty. No match gives null.
				if (uiHierarchyPath != string.Empty)
				{
					var targetObject = GameObject.Find (this.uiHierarchyPath);
					this._target = targetObject != null ? targetObject.GetComponent<RectTransform> () : null;
				}
				return this._target;
			}
			set
			{
				// The setter stores the element and rebuilds its full path from the root, so a
				// Button under Panel under Canvas gives "Canvas/Panel/Button". Only that path is
				// serialized, which lets the target be found again later.
				this._target = value;

				Transform current = value.transform;
				string s = current.gameObject.name;
				while (current.parent != null) {
					current = current.parent;
					s = current.gameObject.name + "/" + s;
				}
				this.uiHierarchyPath = s;
			}
		}

		public override void Activate ()
		{
			Zalvivo.CUpdateSwipeMarker message;
			message = new Zalvivo.CUpdateSwipeMarker ();
			message.show = true;
			message.ssOffsett = ssOffsett;
			message.up = Up;
			Zalvivo.Interfaces.ICircuitEntityBehaviour entity;

			switch(Anchor)
			{
				case type.ENTITY:
				if (modules.entities.GetEntityAt (targetCoord, out entity))
				{
					message.entity = entity;
				}
				else
				{
					// With no entity at the coordinate, the marker points at the cell's world
					// position instead.
					Vector3 pos = Vector3.zero;
					modules.level.Grid.ConvertRealCoordToWorldSpace (targetCoord.x, targetCoord.y, ref pos);
					message.targetVector = pos;
				}
				break;
				case type.GUI:
				// A GUI anchor whose path finds nothing sends no message at all.
				if (TargetTransform == null)
				{
					return;
				}
				message.uiElement = TargetTransform;
				break;
			}
 
			Messenger.Dispatch (message);
		}

		public enum type
		{
			ENTITY = 0,
			GUI
		}
	}

	[fsObject(MemberSerialization = fsMemberSerialization.OptIn)]
	public class HideSwipeMarker : EventBase
	{
		public override void Activate ()
		{
			Zalvivo.CUpdateSwipeMarker message;
			message = new Zalvivo.CUpdateSwipeMarker ();
			message.show = false;

			Messenger.Dispatch (message);
		}
	}
}
