/*
 * Three timeline events drive on-screen guidance through Messenger messages. TextboxEvent sends
 * CShowTextBox. ShowTappMarker sends CUpdateTappMarker with show true, and HideTappMarker sends it
 * with show false. The two anchored events pick a target by Anchor. ENTITY uses the
 * ICircuitEntityBehaviour at targetCoord, or the world position of that grid cell if no entity is
 * there. GUI uses a RectTransform located by its stored hierarchy path. Only that path string is
 * kept across saves, and the transform is looked up again on every read.
 */
using Zalvivo;
using Zalvivo.Data;
using Zalvivo.Events;
using Zalvivo.Interfaces;
using UnityEngine;

namespace Assets.Scripts.EventSystem.Events
{
	[FullSerializer.fsObject(MemberSerialization = FullSerializer.fsMemberSerialization.OptIn)]
	public class TextboxEvent : EventBase 
	{
		[SerializeField]
		public type Anchor;
		[SerializeField]
		public Vector2 ScreenOffset;

		public enum type
		{
			ENTITY,
			GUI
		}

		[SerializeField]
		public Zalvivo.Sim.Point targetCoord;
		[SerializeField]
		public string text;
		[SerializeField]
		public bool showButton;
		[SerializeField]
		public string buttonLabel;

		/// <summary>
		/// Not serialized. After loading, the UI target is rebuilt from uiHierarchyPath alone.
		/// </summary>
		RectTransform _target;

		[SerializeField]
		public string uiHierarchyPath = string.Empty;
		public RectTransform TargetTransform
		{
			get
			{
				// Any non-empty path triggers a fresh GameObject.Find on each read and overwrites
				// _target. A missing object therefore yields null even if a transform was assigned
				// earlier.
				if (uiHierarchyPath != string.Empty)
				{
					var targetObject = GameObject.Find(uiHierarchyPath);
					_target = targetObject != null ? targetObject.GetComponent<RectTransform>() : null;
				}
				return _target;
			}
			
			set 
			{
				_target = value;
				// Builds the path by walking up the parents and prepending each name, e.g. Canvas,
				// Panel, Button gives "Canvas/Panel/Button" for GameObject.Find. value must be
				// non-null because its gameObject is read at once.
				Transform childtransform = value;
				var completePath = childtransform.gameObject.name;
				while (childtransform.parent != null)
				{
					childtransform = childtransform.parent;
					completePath = childtransform.gameObject.name + "/" + completePath;
				}
				uiHierarchyPath = completePath;
			}
		}

		public override void Activate()
		{
			var message = new CShowTextBox() { text = text, showButton = showButton, buttonLabel = buttonLabel, screenOffset = ScreenOffset };

			switch (Anchor)
			{
				case type.ENTITY:
					ICircuitEntityBehaviour entity;
					// An entity on the cell is preferred; otherwise the box points at the cell's
					// converted world position instead.
					if (modules.entities.GetEntityAt<ICircuitEntityBehaviour>(targetCoord, out entity))
					{
						message.entity = entity;
					}
					else
					{
						var worldPos = Vector3.zero;
						modules.level.Grid.ConvertRealCoordToWorldSpace(targetCoord.x, targetCoord.y, ref worldPos);
						message.targetVector = worldPos;
					}
					break;
				case type.GUI:

					// If the UI element cannot be found, nothing is dispatched and no textbox
					// appears. TargetTransform is read twice here, and each read runs a Find.
					if (TargetTransform == null)
					{
						return;
					}

					message.uiElement = TargetTransform;
					break;
				default:
					break;
			}

			SollaVik.Messenger.Dispatch<CShowTextBox>(message);
		}
	}




	[FullSerializer.fsObject(MemberSerialization = FullSerializer.fsMemberSerialization.OptIn)]
	public class ShowTappMarker : EventBase
	{
		[SerializeField]
		public type Anchor;

		public enum type
		{
			ENTITY,
			GUI
		}

		[SerializeField]
		public Zalvivo.Sim.Point targetCoord;
		[SerializeField]
		public Vector2 ssOffsett;

		RectTransform _target;

		[SerializeField]
		public string uiHierarchyPath = string.Empty;
		/// <summary>
		/// Uses the same path-based lookup and path-building setter as
		/// TextboxEvent.TargetTransform.
		/// </summary>
		public RectTransform TargetTransform
		{
			get
			{
				if (uiHierarchyPath != string.Empty)
				{
					var targetObject = GameObject.Find(uiHierarchyPath);
					_target = targetObject != null ? targetObject.GetComponent<RectTransform>() : null;
				}
				return _target;
			}

			set
			{
				_target = value;
				Transform childtransform = value;
				var completePath = childtransform.gameObject.name;
				while (childtransform.parent != null)
				{
					childtransform = childtransform.parent;
					completePath = childtransform.gameObject.name + "/" + completePath;
				}
				uiHierarchyPath = completePath;
			}
		}

		public override void Activate()
		{
			// The message carries show true plus the screen-space offset. The switch below fills
			// in either the entity, the world point or the UI element.
			var message = new CUpdateTappMarker() { show = true, ssOffsett = ssOffsett};

			switch (Anchor)
			{
				case type.ENTITY:
					ICircuitEntityBehaviour entity;
					if (modules.entities.GetEntityAt<ICircuitEntityBehaviour>(targetCoord, out entity))
					{
						message.entity = entity;
					}
					else
					{
						var worldPos = Vector3.zero;
						modules.level.Grid.ConvertRealCoordToWorldSpace(targetCoord.x, targetCoord.y, ref worldPos);
						message.targetVector = worldPos;
					}
					break;
				case type.GUI:

					// If the GUI target is missing, the marker is not shown at all.
					if (TargetTransform == null)
					{
						return;
					}

					message.uiElement = TargetTransform;
					break;
				default:
					break;
			}

			SollaVik.Messenger.Dispatch<CUpdateTappMarker>(message);
		}
	}



	[FullSerializer.fsObject(MemberSerialization = FullSerializer.fsMemberSerialization.OptIn)]
	public class HideTappMarker : EventBase
	{
		public override void Activate()
		{
			// Hiding needs no target, so all fields other than show keep their defaults.
			var message = new CUpdateTappMarker() { show = false };
			SollaVik.Messenger.Dispatch<CUpdateTappMarker>(message);
		}
	}


}
