namespace Zalvivo.UI
{
	using System.Collections.Generic;
	using Assets.Scripts.EventSystem.Events;
	using DG.Tweening;
	using SollaVik;
	using Zalvivo.Data;
	using Zalvivo.Events;
	using Zalvivo.Interfaces;
	using UnityEngine;
	using UnityEngine.UI;

	/// <summary>
	/// Shows timeline event cards: each added card becomes a mini card laid along the top of the
	/// screen. Triggering a card pauses HyperTime, enlarges a big card from the mini card's spot
	/// and fades in a close button. Closing animates the big card away and restarts time once the
	/// tween ends. Listeners register in Start, and a level load clears the card list and rebuilds
	/// the mini-card container.
	/// </summary>
	public class EventCardWindow : MonoBehaviour {
		private bool isBreakdownEvent;
		private EventCardData currentEventCard;
		private List<EventCardData> eventCards;
		private GameObject miniContainer;
		private IGameEntityBehaviour lastBreakdownEntity;


		public LevelProgressBar progressBar;

		public GameObject minicardPrefab;
		public CanvasScaler canvasScaler;

		public RectTransform bigCard;
		public Button closeButton;
		public Image icon;
		public Text title;
		public Text body;
		public Image colorBackground;

		private NEventCardOpen eventCardOpen = new NEventCardOpen();
		private NEventCardClose eventCardClose = new NEventCardClose();
		private NEventCardClosed eventCardClosed = new NEventCardClosed();

		private void Start() {
			this.closeButton.gameObject.SetActive(false);
			this.bigCard.gameObject.SetActive(false);
			Messenger.AddListener<NLevelUnloading>(OnLevelUnloading);
			Messenger.AddListener<NLevelBeforeLoading>(OnLevelLoading);
			Messenger.AddListener<CAddTimelineEventcard>(OnAddEventCard);
			Messenger.AddListener<CTriggerEventcard>(OnEventCardTrigger);
			Messenger.AddListener<NBreakDownEntity>(OnBreakDownEntity);
			Messenger.AddListener<CCloseEventCard>(OnCloseEventCard);
			this.setupContainer();
		}

		private void OnCloseEventCard(CCloseEventCard msg) {
			this.CloseEventTrigger();
		}

		private void OnLevelLoading(NLevelBeforeLoading msg) {
			this.bigCard.gameObject.SetActive(false);
			this.closeButton.gameObject.SetActive(false);
			this.setupContainer();
		}

		private void OnLevelUnloading(NLevelUnloading msg) {
			this.bigCard.gameObject.SetActive(false);
			this.closeButton.gameObject.SetActive(false);
			if (this.miniContainer != null) {
				Destroy(this.miniContainer);
			}
		}

		/// <summary>
		/// Replaces the card list and the container that holds the mini cards, destroying the old
		/// container, and stretches the new one over this object.
		/// </summary>
		private void setupContainer() {
			this.eventCards = new List<EventCardData>();
			if (this.miniContainer != null) {
				Destroy(this.miniContainer);
			}
			this.miniContainer = new GameObject();
			this.miniContainer.transform.SetParent(this.transform);
			this.miniContainer.name = "MiniCards";
			RectTransform t = this.miniContainer.AddComponent<RectTransform>();
			t.anchorMin = new Vector2(0f, 0f);
			t.anchorMax = new Vector2(1f, 1f);
			t.localScale = Vector3.one;
			t.localPosition = Vector3.zero;
			t.offsetMax = new Vector2(0f, 0f);
			t.offsetMin = new Vector2(0f, 0f);
			t.pivot = new Vector2(0, 1);
			// Moves the container two sibling places earlier, so siblings drawn later (such as the
			// big card) render over it.
			t.SetSiblingIndex(t.GetSiblingIndex() - 2);
		}

		private void OnAddEventCard(CAddTimelineEventcard msg) {
			EventCardData data = new EventCardData();
			data.evt = msg.evt;
			data.entry = msg.entry;
			data.miniCard = Instantiate(this.minicardPrefab, Vector3.zero, Quaternion.identity).GetComponent<RectTransform>();
			data.miniCard.SetParent(this.miniContainer.transform);
			data.miniCard.gameObject.SetActive(true);
			data.miniCard.sizeDelta = this.minicardPrefab.GetComponent<RectTransform>().sizeDelta;
			data.miniCard.localScale = this.minicardPrefab.GetComponent<RectTransform>().localScale;
			// The entry time is read as a percentage of screen width. With pixelWidth 1920,
			// scaleFactor 2 and time 50, x is 960 × 0.5 − 6 = 474 and y is 1080 / 2 = 540.
			float t = data.entry.time / 100f;
			data.miniCard.anchoredPosition = new Vector2(Camera.main.pixelWidth / this.canvasScaler.scaleFactor * t - 12 / this.canvasScaler.scaleFactor, Camera.main.pixelHeight / this.canvasScaler.scaleFactor);

			this.eventCards.Add(data);
		}

		private EventCardData findCard(EventCardEvent evt) {
			// Returns the first card whose event is == to `evt`, or null when none was added.
			foreach (EventCardData e in this.eventCards) {
				if (e.evt == evt) {
					return e;
				}
			}
			return null;
		}

		private void OnEventCardTrigger(CTriggerEventcard msg) {
			EventCardData data = this.findCard(msg.evt);
			if (data == null) {
				D.Err("Triggering a card that was not inited");
				return;
			}

			this.currentEventCard = data;
			this.currentEventCard.miniCard.gameObject.SetActive(false);

			HyperTime.Pause();
			this.bigCard.gameObject.SetActive(true);

			this.title.text = data.evt.title;
			this.body.text = data.evt.text;

			// Events without an icon reference count as breakdowns; they show the repair sprite
			// and close toward the broken entity.
			this.isBreakdownEvent = data.evt.iconRef == null || data.evt.iconRef == string.Empty;
			if (this.isBreakdownEvent) {
				this.icon.sprite = SpriteCacher.GetSprite("EventRepair");
			}
			else {
				this.icon.sprite = SpriteCacher.GetSprite(data.evt.iconRef);
			}

			// The big card starts flipped, at 1/15 scale, at the mini card's spot, then tweens to
			// the centre at full size.
			this.bigCard.localRotation = Quaternion.Euler(new Vector3(0, 180, 30));
			this.bigCard.localScale = Vector3.one / 15f;
			this.bigCard.position = this.currentEventCard.miniCard.position + new Vector3(12, 15, 0) / this.canvasScaler.scaleFactor;


			this.closeButton.gameObject.SetActive(true);
			this.closeButton.image.color = new Color(0, 0, 0, 0);
			this.bigCard.DOLocalRotate(Vector3.zero, 1f, RotateMode.Fast).SetEase(Ease.OutBack).SetDelay(0.5f);
			this.bigCard.DOAnchorPos(Vector3.zero, 1f).SetEase(Ease.OutBack);
			this.bigCard.DOScale(Vector3.one, 1f).SetEase(Ease.OutSine);
			// The button stays disabled until its 1.5 second fade ends, matching the 0.5 second
			// delay plus the 1 second rotation.
			this.closeButton.interactable = false;
			this.closeButton.image.DOColor(new Color(0, 0, 0, 0.7f), 1.5f).OnComplete(this.MakeButtonInteractable);


			Messenger.Dispatch(this.eventCardOpen);
		}

		public void MakeButtonInteractable() {
			this.closeButton.interactable = true;
		}

		/// <summary>
		/// Relies on a card having been triggered, because currentEventCard is read without a
		/// check.
		/// </summary>
		public void CloseEventTrigger() {
			this.closeButton.interactable = false;
			this.closeButton.gameObject.SetActive(false);
			this.closeButton.image.DOColor(new Color(0, 0, 0, 0), 1f);
			Vector3 pos = this.currentEventCard.miniCard.position + new Vector3(12, 15, 0) / this.canvasScaler.scaleFactor;
			Vector3 scale = Vector3.zero;
			// Breakdowns fly to the broken entity's screen position and zoom the camera there.
			// Repeating cards shrink back to mini-card size at their slot. Other cards drop 20
			// units while shrinking to zero.
			if (this.isBreakdownEvent && this.lastBreakdownEntity != null) {
				pos = Camera.main.WorldToScreenPoint(this.lastBreakdownEntity.transform.position);
				CZoomToCoord camMsg = new CZoomToCoord();
				camMsg.coord = this.lastBreakdownEntity.Data.Coord;
				camMsg.zoomLevel = CameraZoomLevel.NONE;
				Messenger.Dispatch(camMsg);
			}
			else if (this.currentEventCard.entry.repeat) {
				scale = Vector3.one / 15f;
			}
			else {
				pos += new Vector3(0, -20, 0);
			}
			this.bigCard.DOLocalRotate(new Vector3(0, 180, 30), 1f, RotateMode.Fast).SetEase(Ease.InSine);
			this.bigCard.DOScale(scale, 1f).SetEase(Ease.InSine);
			this.bigCard.DOMove(pos, 1f).SetEase(Ease.InSine).OnComplete(this.StartTime);

			Messenger.Dispatch(this.eventCardClose);
		}

		/// <summary>
		/// Runs when the closing move ends; only repeating cards get their mini card back before
		/// HyperTime resumes.
		/// </summary>
		private void StartTime() {
			if (this.currentEventCard.entry.repeat) {
				this.currentEventCard.miniCard.gameObject.SetActive(true);
			}
			this.bigCard.gameObject.SetActive(false);
			HyperTime.Start();
			Messenger.Dispatch(this.eventCardClosed);
		}

		private void OnBreakDownEntity(NBreakDownEntity msg) {
			// Kept so the next breakdown card closes toward this entity.
			this.lastBreakdownEntity = msg.entity;
		}
	}

	/// <summary>
	/// Ties a timeline event and its entry to the mini card made for it.
	/// </summary>
	public class EventCardData {
		public EventCardEvent evt;
		public TimeLineEntry entry;
		public RectTransform miniCard;
	}
}
