/*
 * Message types passed through Messenger: Messenger.Dispatch sends an instance, and
 * Messenger.AddListener<T> registers a handler for that exact type, as ZoomManager does with
 * NSetupComplete. Every class here only carries data in public fields; apart from the
 * constructors, none has behaviour. Many also implement IEntityMessage, exposing their own entity
 * field through that interface so any entity-related message can be read the same way. Some narrow
 * the field type, to ICircuitEntityBehaviour, CableBehaviour, IProducer or IConsumer, and convert
 * it back to IGameEntityBehaviour in the interface getter.
 */
using System;
using Zalvivo.Data;
using Zalvivo.Interfaces;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

using SollaVik;
using Zalvivo.NodeMenu;
using UnityEngine.SceneManagement;
using Zalvivo.Helpers;
using Zalvivo.Sim;
using Zalvivo.Managers;
using Zalvivo.Events;
using Assets.Scripts.EventSystem.Events;

namespace Zalvivo
{

	/// <summary>
	/// Sent with everything belonging to a node map at once, so listeners don't have to look up the
	/// pools, root object, gates or star animation themselves.
	/// </summary>
	public class NNodeMapLoaded : Message
	{
		public NodeMap nodeMap;
		public NodeMapPools pools;
		public GameObject go;
		public NodeMapGates gates;
		public NodeStarAnim anim;
	}

	public class NSceneLoaded : Message
	{
		/// <summary>
		/// Paired with the root objects of that scene, so a listener can search the scene's
		/// hierarchy without calling into the scene manager.
		/// </summary>
		public SceneName sceneName;
		public GameObject[] sceneRoots;
	}

	public class NAllScenesLoaded : Message
	{
		public List<Scene> scenes;
	}

	public class NNodeStarAnimDone : Message
	{
		public NodeGateBehaviour gate;
	}



	/// <summary>
	/// The one-argument constructor fixes type to GenericStatus.CUSTOM and leaves showPauseMenu at
	/// its initializer value. The three-argument one lets the caller choose the type, and its
	/// optional flag also defaults to true.
	/// </summary>
	public class CLoadLevel : Message
	{
		public GenericStatus type;
		public string levelName;
		/// <summary>
		/// The field initializer runs before either constructor body, so the name-only constructor
		/// still ends up with true.
		/// </summary>
		public bool showPauseMenu = true;
		public CLoadLevel(string name)
		{
			this.type = GenericStatus.CUSTOM;
			this.levelName = name;
		}
		public CLoadLevel(string levelName, GenericStatus levelType, bool showPausePanel = true)
		{
			this.levelName = levelName;
			this.type = levelType;
			this.showPauseMenu = showPausePanel;
		}
	}

	public class CPlayLevel : Message
	{
	}

	public class NPlayLevel : Message
	{
		public Level level;
		public LevelManager levelManager;
	}

	public class CUpdateCurrency : Message
	{
		public GenericStatus mode;
		public CurrencyType type;
		public int amount;
	}

	public class CUnloadLevel : Message
	{ }

	public class CSetEntityBuildSize : Message
	{
		public EntityType size;
	}

	public class CAdvanceTutorial : Message { }

	/// <summary>
	/// Other messages below reuse the same pattern.
	/// </summary>
	public class CCameraFocus : IEntityMessage, Message
	{
		/// <summary>
		/// This is an explicit interface implementation, so it does not clash with the public field
		/// of the same name below. Listeners that hold the concrete class read the field; code that
		/// holds only an IEntityMessage reaches the same object through this getter.
		/// </summary>
		IGameEntityBehaviour IEntityMessage.entity
		{
			get { return this.entity; }
		}
		public IGameEntityBehaviour entity;
		public bool positionIsWorldSpace;
		public Vector3 position;
		public float zoom;
	}

	public class CZoomToCoord : Message
	{
		public Point coord;
		public CameraZoomLevel zoomLevel;
	}

	public class CLimitEntitySelect : Message
	{
		public List<IGameEntityBehaviour> entities;
	}
	public class CToggleCableButton : Message
	{
		public CurrencyType type;
		public bool hide;
	}
	public class CAddEntity : Message
	{
		public EntityType type;
		public Point coord;
		public ICircuitEntityBehaviour neighbour;
	}
	public class CDeleteEntity : IEntityMessage, Message
	{
		IGameEntityBehaviour IEntityMessage.entity
		{
			get { return this.entity; }
		}
		public IGameEntityBehaviour entity;
	}
	public class NDeletedEntity : IEntityMessage, Message
	{
		IGameEntityBehaviour IEntityMessage.entity
		{
			get { return this.entity; }
		}
		public IGameEntityBehaviour entity;
	}
	/// <summary>
	/// The stored entity is an ICircuitEntityBehaviour, yet the getter returns it as
	/// IGameEntityBehaviour without a cast. That compiles only because ICircuitEntityBehaviour
	/// derives from IGameEntityBehaviour.
	/// </summary>
	public class CConnectCable : IEntityMessage, Message
	{
		IGameEntityBehaviour IEntityMessage.entity
		{
			get { return this.entity; }
		}
		/// <summary>
		/// The target coord travels together with a mode and the entity, so one message type can
		/// carry different kinds of cable operation.
		/// </summary>
		public Point coord;
		public GenericStatus mode;
		public ICircuitEntityBehaviour entity;
	}
	public class CConnectEntity : IEntityMessage, Message
	{
		IGameEntityBehaviour IEntityMessage.entity
		{
			get { return this.entity; }
		}
		public ICircuitEntityBehaviour entity;
	}
	/// <summary>
	/// Carries both an entity and the updateAll and reset flags, so one message can address a
	/// single icon or all of them.
	/// </summary>
	public class CSetNotificationIconAlpha : Message
	{
		public bool updateAll;
		public bool reset;
		public IGameEntityBehaviour entity;
		public float alpha;
	}
	public class CAddTimelineEventcard : Message
	{
		public EventCardEvent evt;
		public TimeLineEntry entry;
	}
	public class CTriggerEventcard : Message
	{
		public EventCardEvent evt;
		public TimeLineEntry entry;
	}
	public class CSelectEntity : IEntityMessage, Message
	{
		IGameEntityBehaviour IEntityMessage.entity
		{
			get { return this.entity; }
		}
		public IGameEntityBehaviour entity;
		public bool byUser;
	}
	public class CDeselectEntity : Message
	{
	}

	public class NHideGameCenter : Message
	{
		public bool hide;
		/// <summary>
		/// The constructor is the only way the flag is set here, so callers state the hide value
		/// when they create the message.
		/// </summary>
		public NHideGameCenter(bool hide)
		{
			this.hide = hide;
		}
	}

	/// <summary>
	/// Bundles the raw pointer event, a Key and the entity, so a handler has the input and its
	/// target in one object.
	/// </summary>
	public class NPointerDownBuild : IEntityMessage, Message
	{
		IGameEntityBehaviour IEntityMessage.entity
		{
			get { return this.entity; }
		}
		public PointerEventData pointerData;
		public Key key;
		public IGameEntityBehaviour entity;
	}
	public class NPointerDown : Message
	{
		public PointerEventData pointerData;
		public LayerName layer;
	}
	public class NPointerUp : Message
	{
		public PointerEventData pointerData;
		public LayerName layer;
	}
	public class NPointerClick : IEntityMessage, Message
	{
		IGameEntityBehaviour IEntityMessage.entity
		{
			get { return this.entity; }
		}
		public PointerEventData pointerData;
		public LayerName layer;
		public GameObject gameObject;
		public IGameEntityBehaviour entity;
	}
	public class NPointerDoubleClick : IEntityMessage, Message
	{
		IGameEntityBehaviour IEntityMessage.entity
		{
			get { return this.entity; }
		}
		public PointerEventData pointerData;
		public LayerName layer;
		public GameObject gameObject;
		public IGameEntityBehaviour entity;
	}

	public class NDefaultDataLoaded : Message
	{
		public DefaultData data;
	}

	public class NSetupComplete : Message
	{
		public ModuleRefs modules;
	}

	public class NLevelBeforeLoading : Message
	{
	}

	public class NLevelLoading : Message
	{
		public Level level;
		public LevelManager levelManager;

		/// <summary>
		/// Only levelManager is set by the constructor; level stays null until the sender assigns
		/// it before dispatching. NLevelLoaded and NLevelUnloading follow the same rule.
		/// </summary>
		public NLevelLoading(LevelManager levelManager)
		{
			this.levelManager = levelManager;
		}
	}

	public class NLevelLoaded : Message
	{
		public Level level;
		public LevelManager levelManager;

		public NLevelLoaded(LevelManager levelManager)
		{
			this.levelManager = levelManager;
		}
	}

	public class NLevelBeforeUnloading : Message
	{
	}

	public class NLevelUnloading : Message
	{
		public Level level;
		public LevelManager levelManager;

		public NLevelUnloading(LevelManager levelManager)
		{
			this.levelManager = levelManager;
		}
	}

	/// <summary>
	/// Shares its fields with CToggleCircuitEntity below, so a handler can copy entity and status
	/// straight across from one message to the other.
	/// </summary>
	public class NToggledCircuitEntity : Message
	{
		public ICircuitEntityBehaviour entity;
		public bool status;
	}

	public class CToggleCircuitEntity : Message
	{
		public ICircuitEntityBehaviour entity;
		public bool status;
	}



	// Entities
	public class NSpawnedEntity : IEntityMessage, Message
	{
		IGameEntityBehaviour IEntityMessage.entity
		{
			get { return this.entity; }
		}
		public IGameEntityBehaviour entity;
	}
	public class NPlacedEntity : IEntityMessage, Message
	{
		IGameEntityBehaviour IEntityMessage.entity
		{
			get { return this.entity; }
		}
		public IGameEntityBehaviour entity;
	}
	public class NRemovedEntity : IEntityMessage, Message
	{
		IGameEntityBehaviour IEntityMessage.entity
		{
			get { return this.entity; }
		}
		public IGameEntityBehaviour entity;
	}

	public class NBreakDownEntity : IEntityMessage, Message
	{
		IGameEntityBehaviour IEntityMessage.entity
		{
			get { return this.entity; }
		}
		/// <summary>
		/// The field is declared as ICircuitEntityBehaviour, and the getter above widens it to
		/// IGameEntityBehaviour.
		/// </summary>
		public ICircuitEntityBehaviour entity;
	}

	public class NOverloadedEntity : IEntityMessage, Message
	{
		IGameEntityBehaviour IEntityMessage.entity
		{
			get { return this.entity; }
		}
		public ICircuitEntityBehaviour entity;
	}

	public class NEntityNotification : IEntityMessage, Message
	{
		IGameEntityBehaviour IEntityMessage.entity
		{
			get { return this.entity; }
		}
		public EntityNotificationType type;
		public IGameEntityBehaviour entity;
		public bool show;
	}

	/// <summary>
	/// IProducer is not known to derive from IGameEntityBehaviour, so the getter uses an explicit
	/// cast. If the producer object does not also implement IGameEntityBehaviour, reading entity
	/// through the interface throws InvalidCastException; a null field yields null.
	/// NConsumptionChanged casts the same way.
	/// </summary>
	public class NProductionChanged : IEntityMessage, Message
	{
		IGameEntityBehaviour IEntityMessage.entity
		{
			get { return (IGameEntityBehaviour)this.entity; }
		}
		public IProducer entity;
		/// <summary>
		/// Both an absolute production value and a percentage are sent, so listeners need not work
		/// out one from the other.
		/// </summary>
		public float production;
		public float percentage;
	}

	public class NConsumptionChanged : IEntityMessage, Message
	{
		IGameEntityBehaviour IEntityMessage.entity
		{
			get { return (IGameEntityBehaviour)this.entity; }
		}
		public IConsumer entity;
		public float consumption;
	}

	public class NEntityConnected : IEntityMessage, Message
	{
		IGameEntityBehaviour IEntityMessage.entity
		{
			get { return this.entity; }
		}
		public ICircuitEntityBehaviour entity;
		/// <summary>
		/// The neighbour list travels with the entity, so listeners can update every affected
		/// connection from one message.
		/// </summary>
		public List<ICircuitEntityBehaviour> neighbours;
	}

	public class NEntityDisconnected : IEntityMessage, Message
	{
		IGameEntityBehaviour IEntityMessage.entity
		{
			get { return this.entity; }
		}
		public ICircuitEntityBehaviour entity;
		public List<ICircuitEntityBehaviour> neighbours;
	}

	public class NEntityConnectedToCircuit : IEntityMessage, Message
	{
		IGameEntityBehaviour IEntityMessage.entity
		{
			get { return entity; }
		}
		public ICircuitEntityBehaviour entity;
	}

	public class NEntityDisconnectedFromCircuit : IEntityMessage, Message
	{
		IGameEntityBehaviour IEntityMessage.entity
		{
			get { return this.entity; }
		}
		public ICircuitEntityBehaviour entity;
	}

	/// <summary>
	/// Unlike most entity messages, entity is a public, read-only property here rather than an
	/// explicit implementation. It is visible on the class itself and always mirrors the cable
	/// field. NCableReady and NTensionUpdated do the same.
	/// </summary>
	public class NMastAnimationComplete : IEntityMessage, Message
	{
		public IGameEntityBehaviour entity
		{
			get { return this.cable; }
		}
		public Zalvivo.Behaviours.Entities.CableBehaviour cable;
	}

	public class NCableReady : IEntityMessage, Message
	{
		public IGameEntityBehaviour entity
		{
			get { return this.cable; }
		}
		public Zalvivo.Behaviours.Entities.CableBehaviour cable;
	}

	public class NTensionUpdated : IEntityMessage, Message
	{
		public IGameEntityBehaviour entity
		{
			get { return this.cable; }
		}
		public Zalvivo.Behaviours.Entities.CableBehaviour cable;
		/// <summary>
		/// The old and new tension values are both sent so a listener can tell the direction of the
		/// change, for example 0.3 to 0.6 as a rise.
		/// </summary>
		public float oldvalue;
		public float newvalue;
	}

	public class NConsumerHappinessChanged : IEntityMessage, Message
	{
		IGameEntityBehaviour IEntityMessage.entity
		{
			// This uses 'as' rather than a cast, so a consumer that is not an IGameEntityBehaviour
			// gives null here instead of throwing.
			get { return this.entity as IGameEntityBehaviour; }
		}
		public IConsumer entity;
		public float value;
	}

	public class NNotificationAppear : IEntityMessage, Message
	{
		IGameEntityBehaviour IEntityMessage.entity
		{
			get { return this.entity; }
		}
		/// <summary>
		/// NNotificationAppear and NNotificationShow also carry the NotificationWindow instance,
		/// while NNotificationDisappear, NNotificationOpen and NNotificationClose carry only the
		/// entity and type.
		/// </summary>
		public IGameEntityBehaviour entity;
		public EntityNotificationType type;
		public NotificationWindow window;
	}

	public class NNotificationShow : IEntityMessage, Message
	{
		IGameEntityBehaviour IEntityMessage.entity
		{
			get { return this.entity; }
		}
		public IGameEntityBehaviour entity;
		public EntityNotificationType type;
		public NotificationWindow window;
	}

	public class NNotificationDisappear : IEntityMessage, Message
	{
		IGameEntityBehaviour IEntityMessage.entity
		{
			get { return this.entity; }
		}
		public IGameEntityBehaviour entity;
		public EntityNotificationType type;
	}

	public class NNotificationOpen : IEntityMessage, Message
	{
		IGameEntityBehaviour IEntityMessage.entity
		{
			get { return this.entity; }
		}
		public IGameEntityBehaviour entity;
		public EntityNotificationType type;
	}

	public class NNotificationClose : IEntityMessage, Message
	{
		IGameEntityBehaviour IEntityMessage.entity
		{
			get { return this.entity; }
		}
		public IGameEntityBehaviour entity;
		public EntityNotificationType type;
	}

	public class NGUIButtonClick : Message
	{
	}

	public class NUnlockLevelButton : Message
	{
		/// <summary>
		/// The sequence number is an Int32, the same type as int elsewhere in this file.
		/// </summary>
		public Int32 sequence;
	}

	public class NFlashingWarning : Message
	{
		public GameObject owner;
	}

	public class NCurrencyUpdated : Message
	{
		public CurrencyType type;
		public int amount;
	}

	public class NNotEnoughCurrency : Message
	{
		/// <summary>
		/// Reports which currency was short and which entity type was being paid for, so the
		/// listener can name both.
		/// </summary>
		public CurrencyType type;
		public EntityType entityType;
	}

	public class NHouseWindowUpdated : IEntityMessage, Message
	{
		IGameEntityBehaviour IEntityMessage.entity
		{
			get { return this.entity; }
		}
		public IGameEntityBehaviour entity;
		/// <summary>
		/// The percentage is sent along with a GenericStatus, letting one message type report
		/// progress and state changes for the window.
		/// </summary>
		public float percentage;
		public GenericStatus status;
	}

	public class NRepairJobUpdated : IEntityMessage, Message
	{
		IGameEntityBehaviour IEntityMessage.entity
		{
			get { return this.entity; }
		}
		public IGameEntityBehaviour entity;
		public GenericStatus status;
	}

	public class NSelectedEntity : IEntityMessage, Message
	{
		IGameEntityBehaviour IEntityMessage.entity
		{
			get { return entity; }
		}
		public EntityType type;
		public IGameEntityBehaviour entity;
	}
	public class NDeselectedEntity : IEntityMessage, Message
	{
		IGameEntityBehaviour IEntityMessage.entity
		{
			get { return this.entity; }
		}
		public IGameEntityBehaviour entity;
	}

	/// <summary>
	/// Carries only the new hz value; listeners that need the previous value must keep it
	/// themselves.
	/// </summary>
	public class NHzUpdated : Message
	{
		public float hz;
	}

	public class NCircuitChanged : Message
	{
	}
	public class NCircuitsUpdated : Message
	{
	}

	public class NWeatherUpdated : Message
	{
		public WeatherData weatherData;
	}

	/// <summary>
	/// Sends the raw WeatherData together with per-effect intensities and on/off flags, so visual
	/// listeners can read ready values without recomputing them from the data.
	/// </summary>
	public class NWeatherEffectsUpdated : Message
	{
		public WeatherData weatherData;
		public float rainIntensity;
		public float snowIntensity;
		public float windIntensity;
		public float sunIntensity;
		public bool lightRainEnabled;
		public bool heavyRainEnabled;
		public bool lightSunEnabled;
		public bool heavySunEnabled;
		public bool lightSnowEnabled;
		public bool heavySnowEnabled;
		public bool windEnabled;
		public bool glowdotEnabled;
	}

	public class NValueAdjusterChanged : Message
	{
		public float value;
		/// <summary>
		/// The binary flag travels with the value, so a listener can treat the adjuster as a
		/// two-state switch or a continuous one.
		/// </summary>
		public bool binary;
	}
}
