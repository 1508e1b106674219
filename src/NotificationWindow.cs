/*
 * Shows a floating UI label over a game entity and keeps it pinned to that entity's screen
 * position, shrinking it into an edge arrow when the label point falls outside the screen margins.
 * A manager sets owner and OnHide, then calls Show, which picks an icon visualization for the
 * notification type and subscribes to Messenger events; Hide removes those subscriptions and
 * closes. Open and Close animate the size with DOTween and send open and close messages, and a
 * closed window is handed back through OnHide and deactivated. For producer notifications the
 * window also shows potential output and a frequency readout that flashes red while the frequency
 * is out of balance.
 */
using DG.Tweening;
using SollaVik;
using Zalvivo;
using Zalvivo.Behaviours.Entities;
using Zalvivo.Data;
using Zalvivo.Interfaces;
using Zalvivo.Managers;
using Zalvivo.UI;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class NotificationWindow : UIBehaviour, ISelectHandler, IPointerClickHandler
{
	/// <summary>
	/// The entity this window follows; the producer paths cast it to SwedenBehaviour or IProducer
	/// depending on its SWEDEN tag.
	/// </summary>
	[HideInInspector]
	public IGameEntityBehaviour owner;

	/// <summary>
	/// Called when the window finishes closing; Close and TweenComplete run DoHide only when this
	/// is set, so without it a closed window stays active.
	/// </summary>
	public Action<NotificationWindow> OnHide;

	public Text textField;

	public Image icon;

	public Image coloredImage;

	public CanvasScaler canvasScaler;

	public RectTransform Rotation;

	public RectTransform Content;

	public RectOffset Padding;

	public EntityNotificationType notificationType;

	public CanvasGroup iconContainer;

	public RectTransform DefaultIcon;

	public RectTransform ProducerIcon;

	public RectTransform producerArrow;

	public RectTransform producerTextContainer;

    [SerializeField]
	private Text mainValueText;

    [SerializeField]
	private Text decimalValueText;

    [SerializeField]
	private Text noDecimalValueText;

	/// <summary>
	/// The visualization chosen by setupIconNotification; it is the only one of the three left
	/// active after Show.
	/// </summary>
	private IconVisualization currentIconViz;

	public IconVisualization iconOnly;

	public IconVisualization Progress;

	public IconVisualization ProgressWithIcon;

    public SelectBtn selectButton;

    [SerializeField]
	private Image hzDisplay;

	private IGameEntityBehaviour producer;

	private bool isFlashing;

	private const float flashOnTime = 0.1f;

	/// <summary>
	/// HyperTime moments that end the current flash and start the next; Update moves them forward
	/// each time it switches state.
	/// </summary>
	private float nextOffTime;

	private float nextOnTime;

	private bool currentFlashState;

	private CanvasGroup[] alphaGroups;

	private string[] powerOffTexts;

	private NNotificationShow notificationShow;

	private const float _offscreenLimitTop = 50f;

	private const float _offscreenLimitBottom = 25f;

	private bool open;

	/// <summary>
	/// Pause between flashes, set by the Hz setter; the flash itself always lasts flashOnTime.
	/// </summary>
	private float flashOffTime = 1f;

    private float _hz = 50f;

    /// <summary>
    /// Query objects are reused for every dispatch, so their value is reset before each send.
    /// </summary>
    private QVisibleCableButtons cableButtonsQuery = new QVisibleCableButtons();

	private QVisibleAdjuster adjusterQuery = new QVisibleAdjuster();

	/// <summary>
	/// One message instance shared by all windows; its owner is overwritten before each dispatch.
	/// </summary>
	private static NFlashingWarning _flashingWarning = new NFlashingWarning();

	/// <summary>
	/// True while the owner's current production is above zero, read through SwedenBehaviour for
	/// SWEDEN-tagged entities and through IProducer otherwise.
	/// </summary>
	private bool _on
	{
		get
		{
			if (EntityTypeHelper.HasTag(owner.Data.Type, EntityType.SWEDEN))
			{
				return (owner as SwedenBehaviour).Data.Production > 0f;
			}
			return (owner as IProducer).Data.Production > 0f;
		}
	}

	protected override void Awake()
	{
		notificationShow = new NNotificationShow();
		// Nine shutdown messages; each Loc.Get callback writes its string into the matching slot,
		// which SelectPowerOffText later reads.
		powerOffTexts = new string[9];
		Loc.Get(2017, delegate(string str)
		{
			powerOffTexts[0] = str;
		});
		Loc.Get(2018, delegate(string str)
		{
			powerOffTexts[1] = str;
		});
		Loc.Get(2019, delegate(string str)
		{
			powerOffTexts[2] = str;
		});
		Loc.Get(2020, delegate(string str)
		{
			powerOffTexts[3] = str;
		});
		Loc.Get(2021, delegate(string str)
		{
			powerOffTexts[4] = str;
		});
		Loc.Get(2022, delegate(string str)
		{
			powerOffTexts[5] = str;
		});
		Loc.Get(2023, delegate(string str)
		{
			powerOffTexts[6] = str;
		});
		Loc.Get(2024, delegate(string str)
		{
			powerOffTexts[7] = str;
		});
		Loc.Get(2025, delegate(string str)
		{
			powerOffTexts[8] = str;
		});
	}

	private void Start()
	{
		// Asks for the module set through the messenger and gives its repairer to all three
		// visualizations, so any of them can be chosen later.
		QGetModules qGetModules = new QGetModules();
		Messenger.Dispatch(qGetModules);
		iconOnly.Init(qGetModules.modules.repairer);
		Progress.Init(qGetModules.modules.repairer);
		ProgressWithIcon.Init(qGetModules.modules.repairer);
	}

	public void ReShow()
	{
		// Sends the current owner, type and window again in a reused message without changing any
		// state here.
		notificationShow.entity = owner;
		notificationShow.type = notificationType;
		notificationShow.window = this;
		Messenger.Dispatch(notificationShow);
	}

	public void Show(NotificationManager.NotificationSettings settings)
	{
		// Clears the entity of every visualization before setupIconNotification assigns the owner
		// to the chosen one.
		iconOnly.gameObject.SetActive(value: true);
		Progress.gameObject.SetActive(value: false);
		ProgressWithIcon.gameObject.SetActive(value: false);
		iconOnly.entity = null;
		Progress.entity = null;
		ProgressWithIcon.entity = null;
		notificationType = settings.type;
        selectButton.entity = owner;
		setupIconNotification(settings);
		// Producer windows listen for frequency, circuit and production changes and show the value
		// panel; other types listen for selection so they can open and close with it.
		if (notificationType == EntityNotificationType.PRODUCER)
		{
			DefaultIcon.gameObject.SetActive(value: false);
			ProducerIcon.gameObject.SetActive(value: true);
			Rotation.gameObject.SetActive(value: false);
			Messenger.AddListener<NHzUpdated>(OnUpdatedHz);
			Messenger.AddListener<NCircuitChanged>(OnCircuitChanged);
			Messenger.AddListener<NProductionChanged>(OnProductionChanged);
			iconOnly.icon.gameObject.SetActive(value: false);
			UpdateProducerDisplay();
			base.transform.SetAsLastSibling();
		}
		else
		{
			Messenger.AddListener<NDeselectedEntity>(OnDeSelect);
			Messenger.AddListener<NSelectedEntity>(OnSelectEntity);
			iconOnly.icon.gameObject.SetActive(value: true);
			DefaultIcon.gameObject.SetActive(value: true);
			ProducerIcon.gameObject.SetActive(value: false);
		}
		textField.text = settings.text;
		// Shortage notifications replace the given text with one of the localized shutdown
		// strings.
		if (settings.type == EntityNotificationType.POWER_SHORTAGE)
		{
			textField.text = SelectPowerOffText();
		}
		// Forces layout so Content.sizeDelta is current before position and size are computed from
		// it.
		Canvas.ForceUpdateCanvases();
		UpdatePosition();
		// A closed window starts collapsed to zero size; an open one re-tweens to content size
		// plus padding over 0.1 s.
		if (!open)
		{
			(base.transform as RectTransform).sizeDelta = Vector2.zero;
		}
		else
		{
			(base.transform as RectTransform).DOSizeDelta(Content.sizeDelta + new Vector2(Padding.horizontal, Padding.vertical), 0.1f);
		}
		base.transform.localScale = Vector3.one;
		// The appear message goes out only when the window turns from inactive to active, not on
		// repeated Show calls for a visible window.
		if (!base.gameObject.activeSelf)
		{
			NNotificationAppear nNotificationAppear = new NNotificationAppear();
			nNotificationAppear.entity = owner;
			nNotificationAppear.type = notificationType;
			nNotificationAppear.window = this;
			Messenger.Dispatch(nNotificationAppear);
			base.gameObject.SetActive(value: true);
		}
		// Collected here, including canvas groups under inactive children, so SetAlpha can reach
		// them; SetAlpha depends on Show having run.
		alphaGroups = base.gameObject.GetComponentsInChildren<CanvasGroup>(includeInactive: true);
		Messenger.AddListener<NFocusedEntityChanged>(OnFocusChange);
		Messenger.AddListener<CSetNotificationIconAlpha>(OnSetIconAlpha);
		Messenger.AddListener<NDeletedEntity>(OnEntityDeleted);
	}

	public void Hide()
	{
		// Which listeners are removed depends on notificationType, so it must still be the type
		// Show set in order to remove the same listeners Show added.
		if (notificationType == EntityNotificationType.PRODUCER)
		{
			Messenger.RemoveListener<NHzUpdated>(OnUpdatedHz);
			Messenger.RemoveListener<NProductionChanged>(OnProductionChanged);
			Messenger.RemoveListener<NCircuitChanged>(OnCircuitChanged);
		}
		else
		{
			Messenger.RemoveListener<NSelectedEntity>(OnSelectEntity);
			Messenger.RemoveListener<NDeselectedEntity>(OnDeSelect);
		}
		Close();
		Messenger.RemoveListener<NFocusedEntityChanged>(OnFocusChange);
		Messenger.RemoveListener<CSetNotificationIconAlpha>(OnSetIconAlpha);
		Messenger.RemoveListener<NDeletedEntity>(OnEntityDeleted);
	}

	private void setupIconNotification(NotificationManager.NotificationSettings settings)
	{
		// BREAKDOWN and UNDER_CONSTRUCTION use progress with icon in red, POWER_SHORTAGE progress
		// in blue, NOT_CONNECTED the plain icon in black, and every other type the plain icon
		// tinted with the settings color.
		switch (settings.type)
		{
		case EntityNotificationType.BREAKDOWN:
		case EntityNotificationType.UNDER_CONSTRUCTION:
			currentIconViz = ProgressWithIcon;
            currentIconViz.Color = ColorManager.instance.red;
			break;
		case EntityNotificationType.POWER_SHORTAGE:
			currentIconViz = Progress;
            currentIconViz.Color = ColorManager.instance.blue;
			break;
		case EntityNotificationType.NOT_CONNECTED:
			currentIconViz = iconOnly;
            currentIconViz.Color = ColorManager.instance.black;
			break;
		default:
			currentIconViz = iconOnly;
			currentIconViz.Color = settings.color;
			break;
		}
		currentIconViz.type = settings.type;
		currentIconViz.entity = owner;
		// All three are turned off first so exactly one visualization stays active.
		Rotation.gameObject.SetActive(value: true);
		iconOnly.gameObject.SetActive(value: false);
		Progress.gameObject.SetActive(value: false);
		ProgressWithIcon.gameObject.SetActive(value: false);
		currentIconViz.gameObject.SetActive(value: true);
		icon.sprite = settings.icon;
	}

	/// <summary>
	/// Left margin in canvas units: 100 while the adjuster query comes back true, 25 otherwise.
	/// </summary>
	private float _offscreenLimitLeft
	{
		get
		{
			adjusterQuery.value = false;
			Messenger.Dispatch(adjusterQuery);
			return (!adjusterQuery.value) ? 25 : 100;
		}
	}

	/// <summary>
	/// Same rule as the left margin, driven by the cable buttons query.
	/// </summary>
	private float _offscreenLimitRight
	{
		get
		{
			cableButtonsQuery.value = false;
			Messenger.Dispatch(cableButtonsQuery);
			return (!cableButtonsQuery.value) ? 25 : 100;
		}
	}

	/// <summary>
	/// Area, in canvas units, where a label counts as onscreen. For a 1920x1080 screen at scale
	/// factor 1 with both queries false it is x 25, y 25, width 1870, height 1005.
	/// </summary>
	private Rect offscreenLimit
	{
		get
		{
			return new Rect(_offscreenLimitLeft, _offscreenLimitBottom, Screen.width / canvasScaler.scaleFactor - _offscreenLimitLeft - _offscreenLimitRight, Screen.height / canvasScaler.scaleFactor - _offscreenLimitBottom - _offscreenLimitTop);
		}
	}

	private void UpdatePosition()
	{
		if (owner == null)
		{
			return;
		}
		// The label point is the owner's NotificationAnchor when set, else 0.8 world units above
		// the entity, converted from pixels to canvas units by the scale factor and then raised 25
		// units.
		Vector2 labelPos = (!(owner.NotificationAnchor != null)) ? ((Vector2)Camera.main.WorldToScreenPoint(owner.transform.position + Vector3.up * 0.8f) / canvasScaler.scaleFactor) : ((Vector2)Camera.main.WorldToScreenPoint(owner.NotificationAnchor.position) / canvasScaler.scaleFactor);
		labelPos += Vector2.up * 25f;
		Vector2 entityPos = (Vector2)Camera.main.WorldToScreenPoint(owner.transform.position) / canvasScaler.scaleFactor;
		float angle = 0f;
		bool offscreen = !offscreenLimit.Contains(labelPos);
		// Offscreen producer windows swap the value panel for the default icon and its rotating
		// pointer.
		if (notificationType == EntityNotificationType.PRODUCER)
		{
			if (offscreen)
			{
				DefaultIcon.gameObject.SetActive(value: true);
				ProducerIcon.gameObject.SetActive(value: false);
				Rotation.gameObject.SetActive(value: true);
			}
			else
			{
				DefaultIcon.gameObject.SetActive(value: false);
				ProducerIcon.gameObject.SetActive(value: true);
				Rotation.gameObject.SetActive(value: false);
			}
		}
		if (offscreen)
		{
			Close();
			// PointToNormalized clamps to 0..1, so mapping back gives labelPos clamped into the
			// limit rect; with the rect above, a label at (2000, 500) lands at (1895, 500).
			Vector2 normalized = Rect.PointToNormalized(this.offscreenLimit, labelPos) * 2f - Vector2.one;
			Vector2 edgePos = Rect.NormalizedToPoint(this.offscreenLimit, (normalized + Vector2.one) / 2f);
			// The angle points from the edge point toward the entity: atan2(dx, -dy) is 0 when the
			// entity is straight below, and positive dx with zero dy gives 90 degrees.
			Vector2 direction = entityPos - edgePos;
			if (direction != Vector2.zero)
			{
				angle = Mathf.Atan2(direction.x, 0f - direction.y);
			}
			labelPos = edgePos;
			// Offscreen labels are drawn at 60% size and the select button is disabled.
			base.transform.localScale = Vector3.one * 0.6f;
			selectButton.enabled = false;
		}
		else
		{
			base.transform.localScale = Vector3.one;
			selectButton.enabled = true;
		}
		if (Rotation != null)
		{
			// Converts the radian angle to degrees for the z rotation; onscreen windows get 0.
			Rotation.localRotation = Quaternion.Euler(0f, 0f, angle * 57.29578f);
		}
		(base.transform as RectTransform).anchoredPosition = labelPos;
	}

	private void DoHide()
	{
		// Returns the window to the hidden state Show starts from: inactive, with all three
		// visualizations cleared and off.
		producer = null;
		base.gameObject.SetActive(value: false);
		NNotificationDisappear nNotificationDisappear = new NNotificationDisappear();
		nNotificationDisappear.entity = owner;
		nNotificationDisappear.type = notificationType;
		Messenger.Dispatch(nNotificationDisappear);
		iconOnly.entity = null;
		Progress.entity = null;
		ProgressWithIcon.entity = null;
		iconOnly.gameObject.SetActive(value: false);
		Progress.gameObject.SetActive(value: false);
		ProgressWithIcon.gameObject.SetActive(value: false);
	}

	private void OnEntityDeleted(NDeletedEntity msg)
	{
		// Closes only for its own owner; other deletions are ignored.
		if (msg.entity == owner)
		{
			Close();
		}
	}

	private void OnUpdatedHz(NHzUpdated msg)
	{
		UpdateProducerDisplay();
	}

	private void OnProductionChanged(NProductionChanged msg)
	{
		UpdateProducerDisplay();
	}

	private void OnCircuitChanged(NCircuitChanged msg)
	{
		UpdateProducerDisplay();
	}

	private void UpdateProducerDisplay()
	{
		// Only PRODUCER-tagged owners update the value text and pass their frequency to the Hz
		// setter.
		if (!(owner == null) && EntityTypeHelper.HasTag(owner.Data.Type, EntityType.PRODUCER))
		{
			SetValueText();
			if (EntityTypeHelper.HasTag(owner.Data.Type, EntityType.SWEDEN))
			{
				Hz = (owner as SwedenBehaviour).Hz;
			}
			else
			{
				Hz = (owner as IProducer).Hz;
			}
		}
	}

	private void OnSetIconAlpha(CSetNotificationIconAlpha msg)
	{
		// The message applies to every window when updateAll is set, otherwise only to the owner's
		// window.
		if (!msg.updateAll && msg.entity != owner)
		{
			return;
		}
		// Without reset the alpha can only go down: 0.3 applies over 1, but a later 0.8 is ignored
		// until a reset message.
		if (!msg.reset && msg.alpha > iconContainer.alpha)
		{
			return;
		}
		SetAlpha(msg.alpha);
		// Any alpha below fully opaque also stops clicks on the icon container and the select
		// button.
		if (msg.alpha < 1f)
		{
			iconContainer.blocksRaycasts = false;
			iconContainer.interactable = false;
            selectButton.GetComponent<Button>().interactable = false;
		}
		else
		{
            iconContainer.blocksRaycasts = true;
			iconContainer.interactable = true;
            selectButton.GetComponent<Button>().interactable = true;
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// Each activation starts fully visible and clickable, undoing a lowered alpha from before
		// the window was hidden.
		iconContainer.alpha = 1f;
		iconContainer.blocksRaycasts = true;
		iconContainer.interactable = true;
        selectButton.GetComponent<Button>().interactable = true;
	}

	private void SetValueText()
	{
		// Potential output is shown divided by ten with one decimal, in invariant culture so the
		// split on '.' holds in every locale. Example: 57 gives "5.7", shown as "5" and ",7"; 0
		// shows just "0"; 123 gives "12.3", whose two-digit main part shows alone as "12".
		float production = ((!EntityTypeHelper.HasTag(owner.Data.Type, EntityType.SWEDEN)) ? (owner as IProducer).Data.PotentialProduction : (owner as SwedenBehaviour).Data.PotentialProduction);
		string formatted = (production / 10f).ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);
		string[] parts = formatted.Split('.');
		string main = parts[0];
		string post = ((parts.Length <= 1) ? "0" : parts[1]);
		if (main == "0" && post == "0" || main.Length > 1)
		{
			decimalValueText.enabled = false;
			mainValueText.enabled = false;
			noDecimalValueText.enabled = true;
			noDecimalValueText.text = main;
		}
		else
		{
			noDecimalValueText.enabled = false;
			mainValueText.enabled = true;
			decimalValueText.enabled = true;
			mainValueText.text = main;
			decimalValueText.text = "," + post;
		}
	}

	public void SetAlpha(float alpha)
	{
		foreach (CanvasGroup canvasGroup in alphaGroups)
		{
			canvasGroup.alpha = alpha;
		}
	}

	private void Update()
	{
		if (notificationType != EntityNotificationType.PRODUCER)
		{
			return;
		}
		if (producer == null)
		{
			producer = owner;
		}
		Color hzColor = HzMonitor.GetHzColor(_hz);
		bool isOn = false;
		bool userEditable = false;
		if (EntityTypeHelper.HasTag(owner.Data.Type, EntityType.SWEDEN))
		{
			SwedenBehaviour swedenBehaviour = owner as SwedenBehaviour;
			isOn = swedenBehaviour.Data.On;
			userEditable = swedenBehaviour.Data.UserEditable;
		}
		else
		{
			IProducer producer = owner as IProducer;
			isOn = producer.Data.On;
			userEditable = producer.Data.UserEditable;
		}
		// Goes black and stops flashing when the owner is neither producing and switched on nor
		// user editable, or when the frequency color is already black.
		if ((!(_on && isOn) && !userEditable) || hzColor == ColorManager.instance.black)
		{
			hzDisplay.color = ColorManager.instance.black;
			this.iconOnly.Color = ColorManager.instance.black;
			isFlashing = false;
			return;
		}
		// At nextOnTime the display turns red for flashOnTime and a warning is sent; at
		// nextOffTime it returns to the frequency color. With flashOffTime 1 and a start at t, red
		// shows from t to t+0.1 and the next flash starts at t+1.1.
		if (!isFlashing)
		{
			currentFlashState = false;
		}
		else if (nextOnTime < SollaVik.HyperTime.time)
		{
			currentFlashState = true;
			nextOnTime = SollaVik.HyperTime.time + flashOnTime + flashOffTime;
			nextOffTime = SollaVik.HyperTime.time + flashOnTime;
			_flashingWarning.owner = owner.gameObject;
			Messenger.Dispatch(_flashingWarning);
		}
		else if (nextOffTime < SollaVik.HyperTime.time)
		{
			currentFlashState = false;
			nextOnTime = SollaVik.HyperTime.time + flashOffTime;
			nextOffTime = SollaVik.HyperTime.time + flashOnTime + flashOffTime;
		}
		// The readout and the plain icon always share the same color.
		Color color = ((!currentFlashState) ? hzColor : ColorManager.instance.redFlash);
		hzDisplay.color = color;
		iconOnly.Color = color;
	}

	/// <summary>
	/// Write-only; setting it decides whether and how fast Update flashes and where the arrow sits.
	/// </summary>
	public float Hz
	{
		set
		{
			_hz = value;
			HzMonitor.HzBalanceStatus status = HzMonitor.GetStatus(_hz);
			if (status != HzMonitor.HzBalanceStatus.Balanced)
			{
				isFlashing = true;
				// flashOffLevel is the deviation from perfectHz as a share of the span up to maxHz. For
				// example, halfway to maxHz gives 0.5 and halves the off time. A bigger imbalance
				// flashes faster, never below minFlashOffTime.
				float flashOffLevel = Mathf.Abs(_hz - HzMonitor.perfectHz) / (HzMonitor.maxHz - HzMonitor.perfectHz);
				flashOffTime = Mathf.Clamp((1f - flashOffLevel) * PowerAdjuster.maxFlashOffTime, PowerAdjuster.minFlashOffTime, PowerAdjuster.maxFlashOffTime);
			}
			else
			{
				isFlashing = false;
			}
			// Exactly 100 hides the arrow whatever the status; otherwise Under sets the arrow to 0
			// degrees, Over to 180, and the text moves 3.5 units left to make room.
			if (_hz == 100f)
			{
				producerArrow.gameObject.SetActive(value: false);
				producerTextContainer.anchoredPosition = new Vector2(0f, 0f);
			}
			else if (status == HzMonitor.HzBalanceStatus.Under)
			{
				producerArrow.gameObject.SetActive(value: true);
				producerTextContainer.anchoredPosition = new Vector2(-3.5f, 0f);
				producerArrow.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
			}
			else if (status == HzMonitor.HzBalanceStatus.Over)
			{
				producerTextContainer.anchoredPosition = new Vector2(-3.5f, 0f);
				producerArrow.gameObject.SetActive(value: true);
				producerArrow.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 180f));
			}
			else
			{
				producerArrow.gameObject.SetActive(value: false);
				producerTextContainer.anchoredPosition = new Vector2(0f, 0f);
			}
		}
	}

	private void OnSelectEntity(NSelectedEntity msg)
	{
		// Opens only when this owner is selected and its base type is CONSUMER; selecting anything
		// else closes it.
		if (msg.entity != owner || EntityTypeHelper.GetBaseType(msg.entity.Data.Type) != EntityType.CONSUMER)
		{
			Close();
		}
		else
		{
			Open();
		}
	}

	private void OnDeSelect(NDeselectedEntity msg)
	{
		Close();
	}

	private void OnFocusChange(NFocusedEntityChanged msg)
	{
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		EventSystem.current.SetSelectedGameObject(base.gameObject, eventData);
	}

	/// <summary>
	/// Always tweens to content size plus padding over 0.2 s and then calls onComplete; the open
	/// message and moving to the front happen only when it was closed.
	/// </summary>
	public void Open(Action onComplete = null)
	{
		(base.transform as RectTransform).DOSizeDelta(Content.sizeDelta + new Vector2(Padding.horizontal, Padding.vertical), 0.2f).OnComplete(delegate
		{
			onComplete?.Invoke();
		});
		if (!open)
		{
			base.transform.SetAsLastSibling();
			NNotificationOpen nNotificationOpen = new NNotificationOpen();
			nNotificationOpen.entity = owner;
			nNotificationOpen.type = notificationType;
			Messenger.Dispatch(nNotificationOpen);
			open = true;
		}
	}

	/// <summary>
	/// When open, sends a close message and tweens to zero size, finishing in TweenComplete. When
	/// already closed, it hides at once if OnHide is set and does nothing otherwise; UpdatePosition
	/// calls this every frame while offscreen.
	/// </summary>
	public void Close()
	{
		if (!open)
		{
			if (OnHide != null)
			{
				OnHide(this);
				DoHide();
			}
			return;
		}
		NNotificationClose nNotificationClose = new NNotificationClose();
		nNotificationClose.entity = owner;
		nNotificationClose.type = notificationType;
		Messenger.Dispatch(nNotificationClose);
		(base.transform as RectTransform).DOSizeDelta(Vector2.zero, 0.2f).OnComplete(TweenComplete);
		// Cleared immediately, so a second Close during the tween takes the already-closed path.
		open = false;
	}

	private void TweenComplete()
	{
		if (OnHide != null)
		{
			OnHide(this);
			DoHide();
		}
	}

	public void OnSelect(BaseEventData eventData)
	{
	}

	private void LateUpdate()
	{
		// Hides the icon while the owner is in EntityConstruction.HasConnectedIcon, then
		// repositions after every Update of the frame.
		iconContainer.gameObject.SetActive(!EntityConstruction.HasConnectedIcon.Contains(owner));
		UpdatePosition();
		// While open, a selection on a child of the window is moved to the window itself.
		if (open && !(EventSystem.current.currentSelectedGameObject == null) && EventSystem.current.currentSelectedGameObject.transform.IsChildOf(base.transform))
		{
			EventSystem.current.SetSelectedGameObject(base.gameObject);
		}
	}

	private string SelectPowerOffText()
	{
		// The index is floor(Random.value * 8), which is 0 to 7 and reaches 8 only when
		// Random.value is exactly 1.
		int max = powerOffTexts.Length - 1;
		int index = Mathf.FloorToInt(UnityEngine.Random.value * max);
		return powerOffTexts[index];
	}
}
