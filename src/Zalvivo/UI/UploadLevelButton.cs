using UnityEngine;
using UnityEngine.UI;

namespace Zalvivo.UI
{
	/// <summary>
	/// Game over button for a level played from the editor: uploads the level draft once through
	/// LevelServer.UploadLevel and shows the link it got in linkLabel. Reset makes it ready for the
	/// next level; it may run before Awake, while the button is still hidden.
	/// </summary>
	public class UploadLevelButton : MonoBehaviour
	{
		public Text linkLabel;

		private void Awake()
		{
			GetComponent<Button>().onClick.AddListener(OnClick);
		}

		public void Reset()
		{
			GetComponent<Button>().interactable = true;
			if (linkLabel != null)
				linkLabel.text = string.Empty;
		}

		private void OnClick()
		{
			Button button = GetComponent<Button>();
			button.interactable = false;
			LevelServer.UploadLevel((success, path) =>
			{
				if (!success)
				{
					button.interactable = true;
					return;
				}
				D.Log("Level uploaded: " + path);
				if (linkLabel != null)
					linkLabel.text = path;
			});
		}
	}
}
