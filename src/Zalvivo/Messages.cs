/*
 * Declares the payload classes that game systems send to one another. Most derive from
 * SollaVik.Message and cover score, progress, game over, camera zoom, UI panel and event-card
 * notifications. Others implement IEntityMessage so that a receiver can read the entity they
 * concern through one interface. ModuleRefs gathers references to the game's manager objects so
 * that a single QGetModules message can carry all of them together.
 */
using System;
using Zalvivo.Behaviours.Entities;
using Zalvivo.Data;
using SyvoTra;
using Zalvivo.Managers;
using Zalvivo.Sim;
using Zalvivo.Interfaces;
using Zalvivo.Grids;
using Zalvivo.InputSystem;
using Zalvivo.UI;
using UnityEngine;

namespace Zalvivo
{
	     /// <summary>
        /// Gameplay
        /// </summary>

        public class NScoreUpdated : SollaVik.Message
        {
            public	float progress;
            public	float delta;
            public	bool isActive;
            public	float time;
            public	float score;
            public	GenericStatus status;
            public  int stars;
            public string hint;

            
        }
        public class NProgressUpdated : SollaVik.Message
        {
            public  float delta;
            public  float value;
        }
        public class NTriggerProgressAudio : SollaVik.Message
        {
            public  float value;
            public  int sequence;
            public  int sequenceMax;
            public  int sequenceDelta;
        }
        public class NGameOver : SollaVik.Message
        {
            public	int stars;
            public	float score;
            public	float time;
            public  GenericStatus status;
        }
        public class NCameraPositionChange : SollaVik.Message
        {
            public Vector3 cameraPosition;
        }

        public class NCameraZoomChange : SollaVik.Message
        {
            public float cameraZoom;
            public CameraZoomLevel cameraZoomLevel;
        }

        public class NZoomLevelChange : SollaVik.Message
        {
            public CameraZoomLevel zoomLevel;
        }

        /// <summary>
        /// The public field is what senders set. The explicit interface member exposes the same
        /// object to code that handles any IEntityMessage, without adding a second public member.
        /// </summary>
        public class NFocusedEntityChanged : IEntityMessage
        {
            public IGameEntityBehaviour entity;
            IGameEntityBehaviour IEntityMessage.entity => entity;
        }

        /// <summary>
        /// The three event-card messages have no fields, so only their type tells them apart. The
        /// same holds for NTimeUpdate.
        /// </summary>
        public class NEventCardOpen : SollaVik.Message
        {
        }
        public class NEventCardClose : SollaVik.Message
        {
        }
        public class NEventCardClosed : SollaVik.Message
        {
        }

        public class NEnterPanel : SollaVik.Message
        {
            public UI.UIPanelType type;
        }

        public class NExitPanel : SollaVik.Message
        {
            public UI.UIPanelType type;
        }

        /// <summary>
        /// non complex messages
        /// </summary>
        public class NCustomEvent : SollaVik.Message {

            public string eventName;

        }
        /// <summary>
        /// This is the minimal entity-targeted message, carrying nothing but the target entity
        /// through the same field and interface pattern as the others.
        /// </summary>
        public class NEntityMessage : IEntityMessage { public IGameEntityBehaviour entity; IGameEntityBehaviour IEntityMessage.entity => entity; }

        /// <summary>
        /// The field is typed SwedenBehaviour and narrows what senders can pass. Returning it as
        /// IGameEntityBehaviour compiles only because that type converts implicitly to the
        /// interface.
        /// </summary>
        public class CToggleSwedenMode : IEntityMessage
        {
            public SwedenBehaviour entity;
            IGameEntityBehaviour IEntityMessage.entity => entity;
            
            public bool producerEnabled;
        }

        /// <summary>
        /// Complex messaging
        /// </summary>

	    public class NTimeUpdate : SollaVik.Message{}

        public class QCurrencyAvailable : SollaVik.Message
        {
            public CurrencyType type;
            public int amount;
        }

        /// <summary>
        /// Pairs the target entity with a RepairJob and a duration, so one message carries
        /// everything a handler needs to act on it.
        /// </summary>
        public class QRepairRequest : IEntityMessage
        {
            public IGameEntityBehaviour entity;
            IGameEntityBehaviour IEntityMessage.entity => entity;
            public RepairJob job;
            public float duration;
        }

        public class QVisibleCableButtons : SollaVik.Message
        {
            public bool value;
        }
        public class QVisibleAdjuster : SollaVik.Message
        {
            public bool value;
        }

        public class QGetModules : SollaVik.Message
        {
            public ModuleRefs modules;
        }



        /// <summary>
        /// Serializable lets Unity store these references and show them in the inspector when a
        /// ModuleRefs is a field of a serialized component.
        /// </summary>
        [Serializable]
        public class ModuleRefs
        {
            public CurrencyManager currency;
            public EntityManager entities;
            public EntityRepairer repairer;
            public EntityConstruction constructor;
            public LevelManager level;
            public Simulator simulator;
            public HzMonitor hzMonitor;
            public WeatherManager weather;
            public ScoreManager scoreManager;
            public SaveDataManager saveData;
            public MobileTouchCamera mobileTouchCamera;
	        public ZoomManager zoomManager;
            public LineManager lineManager;
            public EventManager eventManager;
            public LinePulseManager linePulseManager;
            public HighScoreManager highScoreManager;
            public ConnectionManager connectionManager;
            public UIManager ui;
            public AdsManager ads;
            public VFXManager vfx;
            public Utils.ActivityMonitor activity;
            public InputModes input;
            public WireManager wireMan;
            public PowerVizManager powerViz;
            public AutoTiler autoTiler;
            public OpinionManager opinions;
            public GridManager gridmanager;

        }

}
