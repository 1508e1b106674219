/*
 * Builds a context menu of five buttons from a prefab when the component wakes, then hides its
 * canvas. Each button raises one of the public callbacks when clicked. Show picks which size
 * buttons and whether the rotate button are visible from an entity config, moves the menu to a
 * position and enables the canvas. The drop button can be switched separately through the button's
 * own On and Off.
 */
using UnityEngine;
using System;
using Zalvivo.Data;
using Zalvivo.UI;

[RequireComponent(typeof(Canvas))]
public class ContextMenuController : MonoBehaviour
{
	public GameObject   btnPrefab;
	public Transform    container;

	private Canvas	canvas;

	private ContextButton btnSizeSmall;
	private ContextButton btnSizeMedium;
	private ContextButton btnSizeLarge;

	private ContextButton btnRotate;
	private ContextButton btnDrop;

	public Action<EntityType> 	OnSetSize;

	public Action               OnDrop;

	public Action               OnRotate;


	void Awake()
	{
		canvas = GetComponent<Canvas>();
		// Hands the main camera to the canvas, which it uses for rendering and pointer events.
		canvas.worldCamera = Camera.main;

		// The lambdas read the callback fields only at click time, so callers may assign
		// OnSetSize, OnRotate and OnDrop after Awake.
		btnSizeSmall  = CreateButton("IconSmall", () => OnSetSize(EntityType.SMALL));
		btnSizeMedium = CreateButton("IconMedium", () => OnSetSize(EntityType.MEDIUM));
		btnSizeLarge  = CreateButton("IconLarge", () => OnSetSize(EntityType.LARGE));

		btnRotate     = CreateButton("IconRotate", () => OnRotate());
		btnDrop       = CreateButton("IconDrop", () => OnDrop());

		// The menu stays invisible until Show(cfg, pos) is called.
		Hide();
	}

	ContextButton CreateButton(string icon, Action command)
	{
		var go = Instantiate(btnPrefab);
		// Buttons are created inactive, and Show turns on only those the config allows.
		go.SetActive(false);
		// Passing false keeps the prefab's local layout instead of its world position under the
		// container.
		go.transform.SetParent(container, false);

		var btn = go.GetComponent<ContextButton>();

		btn.Click += command;

		btn.SetIcon(SpriteCacher.GetSprite(icon));

		return btn;
	}

	public void DisableDropBtn()
	{
		btnDrop.Off();
	}

	public void EnableDropBtn()
	{
		btnDrop.On();
	}

	public void Hide()
	{
		canvas.enabled = false;
	}

	void Show()
	{
		canvas.enabled = true;
	}

	public void Show(EntityContextMenuConfig cfg, Vector3 pos)
	{
		// A size button is active only when its tag is in cfg.sizes, so sizes holding SMALL and
		// LARGE show two size buttons.
		btnSizeSmall.gameObject.SetActive (EntityTypeHelper.HasTag(cfg.sizes, EntityType.SMALL));
		btnSizeMedium.gameObject.SetActive(EntityTypeHelper.HasTag(cfg.sizes, EntityType.MEDIUM));
		btnSizeLarge.gameObject.SetActive (EntityTypeHelper.HasTag(cfg.sizes, EntityType.LARGE));

		btnRotate.gameObject.SetActive(cfg.rotations != EntityRotation.None);
		// Drop is made visible on every Show, and DisableDropBtn acts through the button's Off
		// rather than hiding it.
		btnDrop.gameObject.SetActive(true);

		transform.position = pos;
		Show();
	}

}
