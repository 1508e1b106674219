using UnityEngine.UI;
using SollaVik;
using TMPro;
using UnityEngine;

namespace Zalvivo.UI
{
	public class ModalWindow : UIPanel
	{
		public TextMeshProUGUI message;
		public Button btnOK;
		public Text labelBtnOK;
		public Button btnCancel;
		public Text labelBtnCancel;
		public Image background;

		private COpenModalWindow.OnClick onOKCallback;
		private COpenModalWindow.OnClick onCancelCallback;

		private void Awake()
		{
			type = UIPanelType.MODAL_WINDOW;
			// Draws above other panels that have a lower sorting order.
			canvas.sortingOrder = 100;

			btnOK.onClick.AddListener(OnClickOK);
			btnCancel.onClick.AddListener(OnClickCancel);
			Messenger.AddListener<COpenModalWindow>(OnOpenModal);
		}

		private void OnOpenModal(COpenModalWindow msg)
		{
			Show();

			message.text = msg.message;
			labelBtnOK.text = msg.labelOK;
			onOKCallback = msg.OnOK;

			btnCancel.gameObject.SetActive(msg.showCancel);
			if (msg.showCancel)
			{
				labelBtnCancel.text = msg.labelCancel;
				onCancelCallback = msg.OnCancel;
			}
			else
			{
				// Without a cancel button a no-op is stored, so the previous dialog's cancel
				// callback can't fire.
				onCancelCallback = VoidClick;
			}

			background.enabled = msg.background;
		}

		private void OnClickOK()
		{
			// Hides before the callback so a callback that opens another dialog isn't hidden right
			// away; the callback is cleared before it runs so it fires only once and a dialog it
			// opens keeps its own.
			Hide();

			var callback = onOKCallback;
			onOKCallback = null;
			if (callback != null)
				callback();
		}

		private void VoidClick()
		{
		}

		private void OnClickCancel()
		{
			Hide();

			var callback = onCancelCallback;
			onCancelCallback = null;
			if (callback != null)
				callback();
		}
	}
}
