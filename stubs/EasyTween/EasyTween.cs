// Stand-in for the EasyTween UI tween asset (EasyTween): Open shows its target, Close hides it, without the tween.
using UnityEngine;

public class EasyTween : MonoBehaviour {
	/// <summary>The animated object; this object when unset.</summary>
	public RectTransform rectTransform;

	public void Open() {
		Target.SetActive(true);
	}

	public void Close() {
		Target.SetActive(false);
	}

	private GameObject Target {
		get { return rectTransform != null ? rectTransform.gameObject : gameObject; }
	}
}
