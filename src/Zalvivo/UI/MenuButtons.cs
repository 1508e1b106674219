/*
 * Holds the menu screen's buttons, showing only Menu on Awake. Offers a helper that gives a button
 * exactly one click handler. Also holds a shared action that returns to the menu.
 */
namespace Zalvivo.UI
{
	using UnityEngine;
	using UnityEngine.Events;
	using UnityEngine.UI;

	public class MenuButtons : MonoBehaviour
	{
		public Button Menu;
		public Button Restart;
		public Button Retry;
		public Button Sound;
		public Button Highscore;
		public Button Next;
		public Button Start;
		public Button Continue;
		public Button Editor;

		private void Awake()
		{
			this.Menu.gameObject.SetActive(true);
			this.Restart.gameObject.SetActive(false);
			this.Retry.gameObject.SetActive(false);
			this.Sound.gameObject.SetActive(false);
			this.Highscore.gameObject.SetActive(false);
			this.Next.gameObject.SetActive(false);
			this.Start.gameObject.SetActive(false);
			this.Continue.gameObject.SetActive(false);
			this.Editor.gameObject.SetActive(false);
		}

		public static void SetOnClick(Button btn, UnityAction callback)
		{
			// Clearing first keeps repeated setup calls from stacking handlers.
			btn.onClick.RemoveAllListeners();
			btn.onClick.AddListener(callback);
		}

		/// <summary>
		/// Plays the click sound, unloads the level, then shows the menu panel, in that order.
		/// </summary>
		public static UnityAction GotoMenuDel = delegate()
		{
			SollaVik.Messenger.Dispatch(new NGUIButtonClick());
			SollaVik.Messenger.Dispatch(new CUnloadLevel());
			SollaVik.Messenger.Dispatch(new CShowPanel(null, UIPanelType.MENU));
		};
	}
}
