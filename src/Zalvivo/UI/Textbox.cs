/*
 * Shows a tutorial text box with an arrow pointing at a UI element, a scene object or a world
 * point, chosen in that priority by a show message. Each show stores a position function in
 * calculator, and Update re-places the box every frame while selected. SetPosition tests the
 * target's screen position against a central band and places the box, its pivot, arrow and
 * optional button on the side facing back toward the screen middle. Shows and advances are
 * counted, so the box hides only after every show has been advanced.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Zalvivo.Data;
using SollaVik;
using Zalvivo.Grids;
using Zalvivo.Sim;

namespace Zalvivo.UI
{
	[AddComponentMenu("Zalvivo/UI/Textbox")]
	public class Textbox : MonoBehaviour
	{
	    public CanvasScaler scaler;
	    public RectTransform square;
	    public RectTransform arrow;
	    public Text text;
		public Button button;

	    Transform targetWorld;
	    Vector3 targetWorldVector;
	    RectTransform targetUIElement;
	    bool selected;
	    RectTransform rt;
		Rect bounds;
	    /// <summary>
	    /// Starts as NullCalculator, which returns zero, rather than null, because SetPosition
	    /// calls it without a check.
	    /// </summary>
	    Func<Vector2> calculator;
	    Vector2 targetSize;
		Text buttonLabel;
		Canvas canvas;
	    int count;
	    ModuleRefs modules;
	    Vector2 screenOffset;

	    void Awake()
	    {
	        rt = GetComponent<RectTransform>();
	        selected = false;
	        calculator = NullCalculator;
	        targetSize = Vector2.one;

			button.onClick.AddListener(OnButtonClick);

			foreach (Transform child in button.transform)
			{
				buttonLabel = child.GetComponent<Text>();
				if (buttonLabel != null)
				{
					break;
				}
			}

			Messenger.AddListener<CShowTextBox>(OnShowTextBox);
			Messenger.AddListener<CAdvanceTutorial>(OnAdvance);
			Messenger.AddListener<NLevelLoading>(OnLevelLoading);
			Messenger.AddListener<NSetupComplete>(OnSetupComplete);
			Messenger.AddListener<NLevelUnloading>(OnLevelUnloading);
			canvas = transform.parent.GetComponent<Canvas>();

			gameObject.SetActive(false);
	    }

		void Start()
		{
			// Middle 40% of the screen on each axis: a 1000x800 screen gives x 300 to 700 and y
			// 240 to 560. It is set only here.
			bounds = new Rect(Screen.width * 0.3f, Screen.height * 0.3f, Screen.width * 0.4f, Screen.height * 0.4f);
		}


		void OnLevelUnloading(NLevelUnloading msg)
		{
			gameObject.SetActive(false);
		}

		void OnSetupComplete(NSetupComplete msg)
		{
			modules = msg.modules;
		}

	    void OnLevelLoading(NLevelLoading msg)
	    {
	        selected = false;
	        calculator = NullCalculator;
	        gameObject.SetActive(false);
	        count = 0;
	    }

		void OnAdvance(CAdvanceTutorial msg)
		{
		    // Each show adds one and each advance removes one; after two shows and one advance the
		    // box stays up, and resetting to zero stops extra advances going negative.
		    count--;
			if (count > 0)
			{
				return;
			}
			count = 0;
			selected = false;
			calculator = NullCalculator;
			gameObject.SetActive(false);
		}

		void OnButtonClick()
		{
			Messenger.Dispatch(new NGUIButtonClick());
			// This component's own OnAdvance also handles this, so the button closes the box
			// through the same count.
			Messenger.Dispatch(new CAdvanceTutorial());
		}

        void OnShowTextBox(CShowTextBox msg)
        {
            // Default clearance around world targets; UI targets replace it with their own size in
            // canvas units.
            targetSize.x = 32f;
            targetSize.y = 32f;

			Point coord = Point.zero;
	        screenOffset = msg.screenOffset;

			if (msg.uiElement != null)
            {
                targetUIElement = msg.uiElement;
                targetSize.x = targetUIElement.rect.width;
                targetSize.y = targetUIElement.rect.height;
                targetSize /= scaler.scaleFactor;

		        calculator = CalcTargetUIElementPos;
			}

            else
            {
	            if (msg.entity != null)
	            {
		            targetWorld = msg.entity.transform;
		            calculator = CalcTargetWorldPos;
		            modules.level.Grid.ConvertWorldSpaceToReal(targetWorld.position.x, targetWorld.position.z, ref coord);
	            }
	            else
	            {
		            targetWorldVector = msg.targetVector;
		            calculator = CalcTargetWorldVectorPos;
		            modules.level.Grid.ConvertWorldSpaceToReal(targetWorldVector.x, targetWorldVector.z, ref coord);
	            }

	            CZoomToCoord zoom = new CZoomToCoord();
	            zoom.coord = coord;
	            zoom.zoomLevel = CameraZoomLevel.NONE;
	            Messenger.Dispatch(zoom);
            }

            gameObject.SetActive(true);
	        selected = true;
	        SetPosition();

			text.text = msg.text;

			button.gameObject.SetActive(msg.showButton);
	        buttonLabel.text = msg.buttonLabel;

	        count++;

	        Canvas.ForceUpdateCanvases();
        }

		Vector2 CalcTargetWorldPos()
		{
			return Camera.main.WorldToScreenPoint(targetWorld.position) / scaler.scaleFactor;
		}

		Vector2 CalcTargetWorldVectorPos()
		{
			return Camera.main.WorldToScreenPoint(targetWorldVector) / scaler.scaleFactor;
		}

		Vector2 CalcTargetUIElementPos()
		{
			Vector2 pivotOffset = new Vector2(0.5f - targetUIElement.pivot.x, 0.5f - targetUIElement.pivot.y);
			Vector2 size = new Vector2(targetUIElement.rect.width * pivotOffset.x, targetUIElement.rect.height * pivotOffset.y);

			if (screenOffset != Vector2.zero)
			{
				// screenOffset is a fraction of the camera's pixel height: (0, 0.1) on a 720-pixel
				// view adds 72 to y.
				size += screenOffset * Camera.main.pixelHeight;
			}

			return (Vector2)targetUIElement.position / scaler.scaleFactor + size;
		}

	    void Update()
	    {
	        if (!selected) return;

	        SetPosition();
	    }
		
		void SetPosition()
	    {
		    Vector2 worldPos = calculator();
		    Vector2 pivot = new Vector2(0.5f, 0);
		    float rot = 0;
		    Vector2 offset = Vector2.zero;

		    float pushOut = arrow.rect.width / square.rect.width;
		    float space = 1 - (pushOut * 2 + 0.08f);

			// calculator returns canvas units, so it is scaled back to pixels for the pixel-based
			// bounds; each component is -1, 0 or 1.
			offset = BoundsOffset(worldPos * scaler.scaleFactor);

		    // Target above the band (y = -1) gives -180, left of it (x = 1) gives -90, right (x =
		    // -1) gives 90, otherwise 0.
		    rot = Mathf.Clamp(offset.y, -1, 0) * 180;

		    if (offset.y == 0)
		    {
			    rot = offset.x * -90;
		    }

			// Sideways case: the square is anchored on the edge facing the target, pivot x 0 when
			// the box sits to the right and 1 when to the left.
			if (offset.x != 0 && offset.y == 0)
			{
				pivot.x = 1 - Mathf.Clamp(offset.x, 0, 1);
				pivot.y = 0.5f;
			}

			else
			{
				if (offset.x != 0)
				{
					pivot.x = space - (offset.x + 1)* 0.5f * space + pushOut;
				}

				if (offset.y != 0)
				{
					// Maps offset.y 1 to pivot 0, so the box grows upward, and -1 to 1.04, so it
					// hangs below.
					pivot.y = 1.04f - (offset.y + 1) * 0.5f * 1.04f;
				}
			}


	        if(offset.y == 0 && offset.x == 0)
	        {
				offset.y = 1;
	        }


		    if (button.gameObject.activeSelf)
		    {
			    RectTransform buttonRect = button.GetComponent<RectTransform>();

				// val is the box's vertical direction, or -0.5 when the box is sideways; its sign
				// picks which side of the square the button goes.
				float val = offset.y;
				if(offset.y == 0) val = offset.x == 0 ? 1: -0.5f;
				float sign = Mathf.Sign(val);

			    Vector3 buttonPos = new Vector3((0.5f - pivot.x) * square.rect.width,
				    (val * square.rect.height + 5 * sign + buttonRect.rect.height * buttonRect.pivot.y * sign) * canvas.scaleFactor, 0);

				buttonPos /= scaler.scaleFactor;
				button.transform.localPosition = buttonPos;
			}

		    arrow.rotation = Quaternion.Euler(0, 0, rot);
		    arrow.localPosition = new Vector3(offset.x * arrow.rect.size.x * -0.2f, offset.y * arrow.rect.size.y * -0.3f, 0);

		    // Scales the unit direction by targetSize so the box clears the target: offset.y 1 on
		    // a 100-unit-tall element puts it 100 units above the element's center.
		    offset.x = offset.x * targetSize.x;
		    offset.y = offset.y * targetSize.y;
		    rt.anchoredPosition = worldPos + offset;
		    square.pivot = pivot;
	    }


	    float XBoundsOffset(float x)
	    {
		    if (x > bounds.x + bounds.width)
		    {
				return -1;
		    }

			if (x <= bounds.x)
			{
				return 1;
			}

			return 0;
		}

	    float YBoundsOffset(float y)
	    {
			if (y > bounds.y + bounds.height)
		    {
			    return -1;
		    }

			if (y <= bounds.y)
			{
				return 1;
			}
		    
		    return 0;
	    }

		Vector2 BoundsOffset(Vector2 coord)
		{
			Vector2 offset;

			offset.x = XBoundsOffset(coord.x);
			offset.y = YBoundsOffset(coord.y);

			// Near a corner both axes are outside; comparing the two ratios zeroes one of them, so
			// at most one component is nonzero.
			if (offset.x != 0 && offset.y != 0)
			{
				float x = offset.x > 0 ? (coord.x - (bounds.x + bounds.width)) / (Screen.width - (bounds.x + bounds.width)) :
				 (bounds.x - coord.x) / bounds.x;

				float y = offset.y > 0 ? (coord.y - (bounds.y + bounds.height)) / (Screen.height - (bounds.y + bounds.height)) :
					(bounds.y - coord.y) / bounds.y;


				if (x < y)
				{
					offset.y = 0;
				}
				else
				{
					offset.x = 0;
				}
			}


			return offset;
		}

		Vector2 NullCalculator()
		{
			return Vector2.zero;
		}
	}

}
