/*
 * More message types for Messenger, carrying data for UI actions such as community levels, ads,
 * menu scrolling, panels, modal windows, text boxes and tutorial tap or swipe markers. They are
 * plain public-field carriers; only CToggleUI and CShowPanel have constructors, which set every
 * field they declare.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using SollaVik;
using Zalvivo.Data;
using Zalvivo.Helpers;
using Zalvivo.Sim;
using Zalvivo.Interfaces;
using Zalvivo.UI;
using Zalvivo.Managers;
using Assets.Scripts.EventSystem.Events;
using Zalvivo.Events;
using Zalvivo.NodeMenu;
using UnityEngine.SceneManagement;

namespace Zalvivo
{
	// Community

	public class COpenLevelEditor : Message { }


	public class CLoadCommunityLevel : Message
	{
		public LevelResponseData responseData;
	}

	public class CShowAd : Message
	{
		/// <summary>
		/// Holds another Message object, so a follow-up message can travel inside this one.
		/// </summary>
		public Message nextMessage;
	}

	public class CScrollMainMenu : Message
	{
		public Vector2 position;

	}

	public class CToggleUI : Message
	{
		public bool hide;
		public CToggleUI(bool hide)
		{
			this.hide = hide;
		}
	}

	public class CShowPanel : Message
	{
		public PointerEventData pointerData;
		public UIPanelType panelType;

		public CShowPanel(PointerEventData pointerData, UIPanelType panelType)
		{
			this.pointerData = pointerData;
			this.panelType = panelType;
		}
	}

	public class COpenModalWindow : Message
	{
		/// <summary>
		/// Callbacks take no arguments and return nothing; OnOK and OnCancel may be left unset by
		/// the sender.
		/// </summary>
		public delegate void OnClick();

		public string message;
		public string labelOK;
		public string labelCancel;
		public bool showCancel;
		public OnClick OnOK;
		public OnClick OnCancel;
		public bool background;

	}
	public class CShowTextBox : Message
	{
		public IGameEntityBehaviour entity;
		public RectTransform uiElement;
		public string text;
		public string buttonLabel;
		public bool showButton;

		/// <summary>
		/// The world-space target and a screen-space offset are sent together with an optional
		/// entity or UI element.
		/// </summary>
		public Vector3 targetVector;
		public Vector2 screenOffset;
	}

	public class CUpdateTappMarker : Message
	{
		public IGameEntityBehaviour entity;
		public RectTransform uiElement;
		public Vector3 targetVector;
		public Vector2 ssOffsett;
		public bool show;
	}


	public class CUpdateSwipeMarker : Message
	{
		public IGameEntityBehaviour entity;
		public RectTransform uiElement;
		public Vector3 targetVector;
		public Vector2 ssOffsett;
		public bool show;
		/// <summary>
		/// The up flag, absent from the tap marker, sets the swipe direction.
		/// </summary>
		public bool up;
	}


	public class CShowHighscore : Message
	{
	}
	public class CShowAchievements : Message
	{
	}

	public class CCloseEventCard : Message
	{
	}
}
