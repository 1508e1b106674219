/*
 * Outside the editor, a selected CONSUMER entity makes this panel dispatch a reused INFO_HOUSE
 * CShowPanel and fill the preview's thumbnail and localized name. Any deselection hides it, and
 * Show and Hide pass through to the preview's counted Show and Hide.
 */
using UnityEngine;
using SollaVik;
using Zalvivo.Data;

namespace Zalvivo.UI
{
	public class HouseInfoPanel : UIPanel 
	{
		public EntityPreview preview;

		CShowPanel showPanel;		

		void Start () 
		{
			showPanel = new CShowPanel (null, UIPanelType.INFO_HOUSE);
			SollaVik.Messenger.AddListener<NSelectedEntity>(OnSelectedEntity);
			SollaVik.Messenger.AddListener<NDeselectedEntity>(OnDeselectedEntity);
		}

		void OnDeselectedEntity (NDeselectedEntity msg)
		{
			Hide();
		}

		void OnSelectedEntity (NSelectedEntity msg)
		{
			if(UIPanelEditor.inEditor) { return; }

			if(msg.type.GetBaseType() != EntityType.CONSUMER) { return; }

			Messenger.Dispatch(showPanel);
			preview.SetSprite(msg.entity.Data.ThumbnailName);
			SollaVik.Loc.Get(msg.entity.Data.LocalizedName, SetName);
			SollaVik.Loc.Forget(msg.entity.Data.LocalizedName, SetName);			
		}

		void SetName (string str)
		{
            preview.entityTitle.text = str;
		}

		public override void Show()
		{
			base.Show ();
			preview.Show();
		}

		public override void Hide ()
		{
			// Every Hide, including one for a deselection while the panel is already hidden,
			// lowers the preview's counter, which stops at zero.
			base.Hide();
		    preview.Hide();
		}
	}
}
