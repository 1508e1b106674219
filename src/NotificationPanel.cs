/*
 * Builds a NotificationManager on Init from this panel's transform, window prefab and
 * CanvasScaler; Hide deliberately does nothing.
 */
using Zalvivo.Managers;
using Zalvivo.UI;
using UnityEngine;
using UnityEngine.UI;

public class NotificationPanel : UIPanel
{
	public NotificationManager notMan;
	public GameObject windowPrefab;

	public override void Init()
	{
		notMan = new NotificationManager(transform, windowPrefab, gameObject.GetComponent<CanvasScaler>());
	}

	public override void Hide()
	{
	}
}
