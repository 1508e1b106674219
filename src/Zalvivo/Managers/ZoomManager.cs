/*
 * Follows the camera's zoom and, at the closest zoom level, picks which consumer entity the camera
 * is focused on. The constructor only subscribes to NSetupComplete; that handler takes its
 * transforms from mobileTouchCamera, fills the zoom-level table, subscribes to camera zoom and
 * position messages and broadcasts the starting level. Each zoom message stores the raw zoom,
 * announces a level change when the level differs, re-picks the focus and slides the audio
 * listener; position messages only re-pick the focus. The two outgoing event objects are single
 * reused instances whose fields are overwritten before every dispatch, so a listener that keeps a
 * reference will later see newer values.
 */
using System.Collections.Generic;
using SollaVik;

using UnityEngine;

using Zalvivo.Data;
using Zalvivo.Behaviours.Entities;
using Zalvivo.Interfaces;

namespace Zalvivo.Managers
{
	public class ZoomManager
	{
		/// <summary>
		/// All four transforms stay null until OnSetupComplete runs. The zoom and move handlers are
		/// registered only after they are assigned.
		/// </summary>
		private Transform focusPoint;
		private Transform audioListener;
		private Transform anchor;
		private Transform camera;

		private IGameEntityBehaviour focusedEntity;
		private Collider focusedCollider;

		/// <summary>
		/// The last raw zoom from NCameraZoomChange. It is used as the interpolation factor for the
		/// audio listener and returned by GetZoomValue(NONE).
		/// </summary>
		private float zoom;


		private float focusSphereRadius = 0.55f;
		/// <summary>
		/// A bonus taken off the distance of the already focused collider, so focus doesn't flicker
		/// between two consumers at almost equal range. With the current one at 0.30 and another at
		/// 0.25, the current scores 0.10 and keeps the focus.
		/// </summary>
		private float focusedDistanceSubtraction = 0.2f;

		private CameraZoomLevel zoomLevel = CameraZoomLevel.OVERVIEW;

		/// <summary>
		/// Entries must stay in ascending value order; findCurrentZoomLevel and GetZoomLevel both
		/// rely on it.
		/// </summary>
		private List<KeyValuePair<CameraZoomLevel, float>> zoomLevelValues = new List<KeyValuePair<CameraZoomLevel, float>>();

		/// <summary>
		/// These are reused for every broadcast rather than allocated per dispatch.
		/// </summary>
		private NFocusedEntityChanged entityFocusChangeEvent = new NFocusedEntityChanged();
		private NZoomLevelChange zoomLevelChangeEvent = new NZoomLevelChange();

		public ZoomManager()
		{
			// Register event listeners
			Messenger.AddListener<NSetupComplete>(OnSetupComplete);
		}

		private void OnSetupComplete(NSetupComplete msg)
		{
			audioListener = msg.modules.mobileTouchCamera.audioListener.transform.parent;
			anchor = msg.modules.mobileTouchCamera.transform.parent;
			camera = msg.modules.mobileTouchCamera.transform;
			focusPoint = msg.modules.mobileTouchCamera.focusPoint;

			if (anchor == null)
				D.Err("Missing anchor transform");

			if (audioListener == null)
				D.Err("Missing audiolistener");




			// Default zoom levels to catch the camera controller callback values
			zoomLevelValues.Add(new KeyValuePair<CameraZoomLevel, float>(CameraZoomLevel.OVERVIEW, 0f));
			// The three thresholds split zoom into OVERVIEW below 0.4, NORMAL from 0.4 to below
			// 0.8, and DETAIL from 0.8 up.
			zoomLevelValues.Add(new KeyValuePair<CameraZoomLevel, float>(CameraZoomLevel.NORMAL, 0.4f));
			zoomLevelValues.Add(new KeyValuePair<CameraZoomLevel, float>(CameraZoomLevel.DETAIL, 0.8f));



			// These are subscribed only now, after the transforms they use have been assigned.
			Messenger.AddListener<NCameraZoomChange>(OnCameraZoomed);
			Messenger.AddListener<NCameraPositionChange>(OnCameraMoved);



			// The initial broadcast announces OVERVIEW, the field's starting value, before any
			// camera message arrives.
			zoomLevelChangeEvent.zoomLevel = zoomLevel;
			Messenger.Dispatch(zoomLevelChangeEvent);
		}

		public IGameEntityBehaviour FocusedEntity
		{
			get { return focusedEntity; }
		}

		public CameraZoomLevel ZoomLevel
		{
			get
			{
				return zoomLevel;
			}
		}

		/// <summary>
		/// Recomputes the focused entity and dispatches entityFocusChangeEvent only when the
		/// focused collider actually changes, including a change to none.
		/// </summary>
		private void GetFocusedEntity()
		{
			// Reset entity on all zoomLevel except detail
			if (zoomLevel != CameraZoomLevel.DETAIL)
			{
				// Outside DETAIL, focus is cleared and announced only if something was focused, so
				// repeated updates at other levels send nothing.
				if (focusedEntity != null)
				{
					focusedCollider = null;
					focusedEntity = entityFocusChangeEvent.entity = null;
					Messenger.Dispatch(entityFocusChangeEvent);
				}
				return;
			}

			// Do the sphere overlap and find 'eligible' entities (focusable)
			Collider newCol = null;


			// Only colliders on the "Entities" layer inside the sphere around focusPoint are
			// returned; trigger colliders are ignored.
			Collider[] overlaps = Physics.OverlapSphere(focusPoint.position, focusSphereRadius, 1 << LayerMask.NameToLayer("Entities"), QueryTriggerInteraction.Ignore);


			if (overlaps.Length > 0)
			{
				Collider eligible = null;
				float shortestDistance = Mathf.Infinity;
				foreach (Collider c in overlaps)
				{
					IGameEntityBehaviour ge = c.GetComponent<IGameEntityBehaviour>();

					// Skip colliders without an entity
					if (ge == null) { continue; }

					// Skip non-consumers
					if (ge.Data.Type.GetBaseType() != EntityType.CONSUMER)
						continue;

					// Save the first 
					if (eligible == null)
						eligible = c;

					// Find teh closest ones and handle the previous collider diferently
					float distance = Vector3.Distance(focusPoint.position, c.bounds.center);
					// The previously focused collider is measured closer than it really is.
					if (c == focusedCollider)
						distance -= focusedDistanceSubtraction;
					if (distance < shortestDistance)
					{
						eligible = c;
						shortestDistance = distance;
					}
				}

				if (eligible != null)
				{
					newCol = eligible;
				}
			}
			else
				newCol = null;

			// If the collider is the same as before, return
			if (newCol == focusedCollider)
				return;

			// If we have found an entity...
			if (newCol != null)
			{
				// Save...
				focusedCollider = newCol;
				// The entity is fetched again from the chosen collider, and the same value goes
				// both into the field and into the reused event.
				focusedEntity = entityFocusChangeEvent.entity = focusedCollider.GetComponent<IGameEntityBehaviour>();
			}
			else
			{
				// Otherwise, reset...
				focusedCollider = null;
				focusedEntity = entityFocusChangeEvent.entity = null;
			}

			// ... and broadcast
			Messenger.Dispatch(entityFocusChangeEvent);
		}

		/// <summary>
		/// The zoom level must be updated before GetFocusedEntity runs, because that method decides
		/// from zoomLevel whether focusing applies at all.
		/// </summary>
		private void OnCameraZoomed(NCameraZoomChange msg)
		{
			this.zoom = msg.cameraZoom;


			// Update zoom level
			if (this.zoomLevel != msg.cameraZoomLevel)
			{
				this.zoomLevel = msg.cameraZoomLevel;

				zoomLevelChangeEvent.zoomLevel = zoomLevel;
				Messenger.Dispatch(zoomLevelChangeEvent);
			}

			GetFocusedEntity();

			PositionAudioListener();
		}

		private void PositionAudioListener()
		{
			// Vector3.Lerp clamps zoom to the range 0 to 1: 0 puts the listener at the camera, 1
			// at the anchor, and 0.4 forty percent of the way towards the anchor.
			audioListener.position = Vector3.Lerp(camera.position, anchor.position, zoom);
		}

		private void OnCameraMoved(NCameraPositionChange msg)
		{
			GetFocusedEntity();
		}

		/// <summary>
		/// Traced for zoom 0.5: it is not below 0 or above 0.8. The loop sets OVERVIEW at 0, then
		/// NORMAL at 0.4, and breaks at DETAIL because 0.5 &lt; 0.8, so the result is NORMAL. A
		/// negative zoom gives OVERVIEW.
		/// </summary>
		private CameraZoomLevel findCurrentZoomLevel()
		{
			float zoom = this.zoom;

			if (zoom < zoomLevelValues[0].Value)
			{
				return zoomLevelValues[0].Key;
			}

			if (zoom > zoomLevelValues[zoomLevelValues.Count - 1].Value)
			{
				return zoomLevelValues[zoomLevelValues.Count - 1].Key;
			}

			CameraZoomLevel zoomLevel = CameraZoomLevel.NONE;

			foreach (KeyValuePair<CameraZoomLevel, float> kvp in zoomLevelValues)
			{
				if (zoomLevel == CameraZoomLevel.NONE)
					zoomLevel = kvp.Key;

				if (zoom < kvp.Value)
					break;

				zoomLevel = kvp.Key;
			}

			return zoomLevel;
		}

		/// <summary>
		/// Return a float describing zoom at a certain CameraZoomLevel, NONE returns the current value.
		/// </summary>
		public float GetZoomValue(CameraZoomLevel zoomLevel)
		{
			// NONE is a request for the live value rather than a table lookup.
			if (zoomLevel == CameraZoomLevel.NONE)
				return this.zoom;

			foreach (KeyValuePair<CameraZoomLevel, float> kvp in zoomLevelValues)
			{
				if (kvp.Key == zoomLevel)
					return kvp.Value;
			}

			// A level missing from the table yields 0, the same value as OVERVIEW.
			return 0;
		}

		/// <summary>
		/// Convert a zoom value to a zoom level Enum
		/// </summary>
		public CameraZoomLevel GetZoomLevel(float zoomFactor)
		{
			CameraZoomLevel cameraZoomLevel = CameraZoomLevel.OVERVIEW;
			foreach (KeyValuePair<CameraZoomLevel, float> kvp in zoomLevelValues)
			{
				// The 0.001 tolerance absorbs float error: 0.7995 counts as DETAIL. Because the
				// list is ascending, the last threshold reached wins, and values below 0 stay
				// OVERVIEW.
				if (zoomFactor + 0.001f >= kvp.Value)
				{
					cameraZoomLevel = kvp.Key;
				}
			}
			return cameraZoomLevel;

		}
	}
}
