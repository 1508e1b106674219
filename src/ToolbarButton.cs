/*
 * Wraps a toolbar button whose label and icon are child objects found in Awake. Callers set its
 * text and sprite and attach event trigger entries.
 */
using UnityEngine;
using UnityEngine.UI;
using Zalvivo.Data;
using UnityEngine.EventSystems;

[RequireComponent(typeof(EventTrigger))]
public class ToolbarButton : MonoBehaviour
{
	public EntityType type;

	Text		labelComp;
	Image 		icon;
	EventTrigger trigger;

	void Awake()
	{
		// Needs children named exactly Label and Icon, or Awake fails here.
		labelComp = transform.Find("Label").GetComponent<Text>();
		icon      = transform.Find("Icon")	.GetComponent<Image>();
		trigger   = GetComponent<EventTrigger>();
	}

	public void SetIcon(Sprite sprite)
	{
		icon.sprite        = sprite;
	}

	public void SetLabel(string label)
	{
		labelComp.text 		= label;
	}

	public void AddTrigger(EventTrigger.Entry entry)
	{
		// Entries accumulate, so adding the same entry twice runs its callback twice.
		trigger.triggers.Add(entry);
	}
}
