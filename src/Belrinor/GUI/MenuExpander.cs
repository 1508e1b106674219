/*
 * Grows or shrinks a RectTransform's width or height between a closed and an opened size over
 * `openTime` seconds. Progress is held in `t` from 0 to 1. Update moves `t` each frame while
 * `expand` and `expanded` differ. The buttons, the pointer-exit timer and SetState only change
 * `expand`, and Update does the animating.
 */
namespace Belrinor.GUI
{
	using System.Collections;
	using UnityEngine;
	using UnityEngine.EventSystems;
	using UnityEngine.UI;

    public class MenuExpander : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
	    public enum MenuDirection { Horizontal, Verical }

	    public bool expand;
	    public bool expanded;

		public float openTime = 1f;

	    public float ExitCloseDelay;

		public float t;
		public MenuDirection direction;

		public float closedValue;
		public float openedValue;

		float lastTime;

	    public Button OpenButton;
	    public Button CloseButton;

	    public void SetState(bool state)
	    {
		    if(expand == state)
				return;

		    // Setting `expanded` opposite to the target makes `expand` and `expanded` differ, so
		    // Update starts animating on its next run.
		    expanded = !state;
		    expand= state;
	    }

		void Awake()
		{
			if(OpenButton)
				OpenButton.onClick.AddListener(Open);
			if (CloseButton)
				CloseButton.onClick.AddListener(Close);

			// Forcing a mismatch and calling Update once applies the size for the current `t` at
			// startup.
			expanded = !expand;
			Update();
		}

	    void Open()
	    {
			SetState(true);

		    if (OpenButton)
			    OpenButton.gameObject.SetActive(false);

		    if (CloseButton)
			    CloseButton.gameObject.SetActive(true);
	    }

		void Close()
	    {
			SetState(false);

		    if (CloseButton)
			    CloseButton.gameObject.SetActive(false);

		    if (OpenButton)
			    OpenButton.gameObject.SetActive(true);
		}



		void Update()
		{
			if(expand == expanded)
				return;

			if (expand)
			{
				// With openTime 1 and a 0.02 second frame, `t` rises by 0.02 per frame, so opening
				// takes 50 frames; `t` is clamped at 1 and 0.
				t += Time.deltaTime / openTime;
				if (t >= 1f)
				{
					t = 1f;
					expanded = true;
				}
			}
			else
			{
				t -= Time.deltaTime / openTime;
				if (t <= 0)
				{
					t = 0f;
					expanded = false;
				}
			}


			var rect = transform as RectTransform;
			if(rect == null)
				return;

			switch (direction)
			{
				case MenuDirection.Horizontal:
					// With closedValue 0, openedValue 200 and t 0.5, the width becomes 100 and the
					// height is kept.
					rect.sizeDelta = new Vector2(Mathf.Lerp(closedValue, openedValue, t), rect.sizeDelta.y);
					break;
				case MenuDirection.Verical:
					rect.sizeDelta = new Vector2(rect.sizeDelta.x, Mathf.Lerp(closedValue, openedValue, t));
					break;
			}
		}

	    public void OnPointerEnter(PointerEventData eventData)
	    {
			// Stops any pending TimeClose, so pointing back at the menu cancels the delayed close.
			StopAllCoroutines();
	    }

	    public void OnPointerExit(PointerEventData eventData)
	    {
		    // Each exit starts its own timer, and Close runs after ExitCloseDelay unless the
		    // pointer re-enters first.
		    StartCoroutine(TimeClose());
	    }

	    IEnumerator TimeClose()
	    {
		    yield return new WaitForSeconds(ExitCloseDelay);
		    Close();
	    }
	}
}
