/*
 * Shows details for a selected cable, a transformer or a SWEDEN-tagged entity, but not in the
 * editor. A selection stores the entity, sets the lock icon and button visibility, requests the
 * thumbnail and localized name, and then dispatches a reused INFO_CABLE CShowPanel. Show wires the
 * repair and delete clicks, which dispatch reused request messages carrying the entity; Hide
 * unwires them and clears the entity.
 */
using UnityEngine;
using UnityEngine.UI;
using Zalvivo.Interfaces;
using Zalvivo.Data;

namespace Zalvivo.UI
{
	public class CableInfoPanel : UIPanel 
	{
		public Button btnRepair;
		public Button btnDelete;
		public Image imgLocked;
		public EntityPreview preview;

		ICircuitEntityBehaviour entity;
		QRepairRequest repairRequest;
		CShowPanel showPanel;
		CDeleteEntity delEntity;

		void Start () 
		{
			entity = null;
			showPanel = new CShowPanel (null, UIPanelType.INFO_CABLE);
			repairRequest = new QRepairRequest ();
			delEntity = new CDeleteEntity ();
			SollaVik.Messenger.AddListener<NSelectedEntity>(OnSelectedEntity);
			SollaVik.Messenger.AddListener<NDeselectedEntity>(OnDeselectedEntity);
			SollaVik.Messenger.AddListener<NToggledCircuitEntity> ((msg)=>{ OnCableOut(msg.entity); });
		}

		void OnDeselectedEntity (NDeselectedEntity msg)
		{
			Hide ();
		}

		void OnSelectedEntity (NSelectedEntity msg)
		{
			if(UIPanelEditor.inEditor) { return; }

			// Only CABLE or TRANSFORMER base types, or types tagged SWEDEN, get past this check;
			// any other selection leaves this panel untouched.
			if(msg.type.GetBaseType() != EntityType.CABLE && msg.type.GetBaseType() != EntityType.TRANSFORMER && !msg.type.HasTag(EntityType.SWEDEN) ) { return; }

			entity = msg.entity as ICircuitEntityBehaviour;
			UpdateButtons ();
			SpriteCacher.Get (msg.entity.Data.ThumbnailName, preview.SetSprite);
			SollaVik.Loc.Get (msg.entity.Data.LocalizedName, SetName);
			SollaVik.Loc.Forget (msg.entity.Data.LocalizedName, SetName);

			SollaVik.Messenger.Dispatch (showPanel);
		}

		void SetName (string str)
		{
			preview.entityTitle.text = str;
		}

		void UpdateButtons ()
		{
			imgLocked.gameObject.SetActive (entity.Data.Locked);
			// Delete is shown only when the entity is neither locked nor tagged BROKEN; the
			// non-short-circuit & evaluates both sides.
			btnDelete.gameObject.SetActive (!entity.Data.Locked & !entity.Data.Tags.HasTag(EntityTags.BROKEN));
			btnRepair.gameObject.SetActive (false);
		}

		void OnCableOut (ICircuitEntityBehaviour ent)
		{
			// This is a reference comparison, so toggles on any entity other than the selected one
			// leave the buttons as they are.
			if(ent != entity) { return; }
			UpdateButtons();
		}

		void OnClickRepair ()
		{
			SollaVik.Messenger.Dispatch(new NGUIButtonClick());
			repairRequest.entity = entity;
			SollaVik.Messenger.Dispatch (repairRequest);
			// If no handler set a job on the request, the buttons are not refreshed.
			if (repairRequest.job == null)
			{
				return; 
			}
			UpdateButtons ();
		}

		void OnClickDelete ()
		{
			SollaVik.Messenger.Dispatch(new NGUIButtonClick());
			delEntity.entity = entity;
			SollaVik.Messenger.Dispatch (delEntity);
		}

		public override void Show()
		{
			base.Show ();
			// Listeners are removed before they are added, so a repeat Show without Hide (the
			// same entity selected again) does not make clicks fire twice.
			btnRepair.onClick.RemoveListener (OnClickRepair);
			btnDelete.onClick.RemoveListener (OnClickDelete);
			btnRepair.onClick.AddListener (OnClickRepair);
			btnDelete.onClick.AddListener (OnClickDelete);
			// Deactivating and then reactivating makes Unity run OnDisable and OnEnable again,
			// even when the panel was already active.
			gameObject.SetActive (false);
			gameObject.SetActive (true);
			preview.Show ();
		}

		public override void Hide ()
		{
			base.Hide ();
			preview.Hide ();
			btnRepair.onClick.RemoveListener (OnClickRepair);
			btnDelete.onClick.RemoveListener (OnClickDelete);
			entity = null;
		}
	}
}
