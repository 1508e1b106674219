using SollaVik;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Zalvivo.UI
{
	/// <summary>
	/// A button that dispatches the message it makes when clicked while interactable.
	/// </summary>
	public abstract class UIButton : MonoBehaviour, IPointerClickHandler
	{
		protected abstract Message CreateMessage(PointerEventData pointerData);

		protected virtual bool interactable
		{
			get { return true; }
			set { }
		}

		public void OnPointerClick(PointerEventData pointerData)
		{
			if (!interactable) return;

			Messenger.Dispatch(CreateMessage(pointerData));
		}
	}
}
