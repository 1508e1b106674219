using SelvaLin;
using UnityEngine;
using UnityEngine.UI;
using ZendaTra;

namespace Zalvivo.UI
{
	/// <summary>
	/// The community screen: on show it asks the server for its level lists (page "list", a type 2
	/// reply) and fills content with a LevelPreviewBox card per top level; the random button starts
	/// a random stored level.
	/// </summary>
	public class CommunityPanel : UIPanel
	{
		public LevelPreviewBox cardPrefab;
		public Transform content;
		public Button randomButton;

		void Start()
		{
			randomButton.onClick.AddListener(LevelServer.RandomLevel);
		}

		public override void Show()
		{
			base.Show();
			// Back on the menu from here stays on the menu.
			NodeMapPanel.CommunityDirect = false;
			SelvaLinCall.Call("list", OnList);
		}

		private void OnList(BackendResponse response)
		{
			LevelListData list = response as LevelListData;
			if (list == null)
			{
				new Alert("No connection", "Could not get the community levels").SetPositiveButton("OK", () => { }).Show();
				return;
			}

			foreach (Transform card in content)
			{
				Destroy(card.gameObject);
			}
			foreach (LevelListData.Level level in list.top)
			{
				LevelPreviewBox card = Instantiate(cardPrefab, content);
				card.name = level.hash;
				card.SetData(level);
			}
		}
	}
}
