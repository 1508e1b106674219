/*
 * Runs the level editor panel: it builds a toolbar that spawns entities, keeps a pool of drag
 * handles over the selected entity's tiles, and drives a lift, move, rotate, resize and drop cycle
 * for that entity against the grid. State is shared through the selected entity, the lifted and
 * dragging flags and the level being edited. Other systems talk to it only through Messenger
 * notifications, which it filters by Visible. Opening loads a draft from PlayerPrefs, closing
 * serializes it back, and Play saves the draft plus a screenshot into a Draft folder before
 * loading the level to play. A chain of tutorial flags advances across dragging, dropping and
 * lifting.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.EventSystem;
using Assets.Scripts.EventSystem.Events;
using SollaVik;
using Mandarin;
using Zalvivo.Behaviours.Entities;
using Zalvivo.Data;
using Zalvivo.Sim;
using Zalvivo.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Interfaces = Zalvivo.Interfaces;
using Data = Zalvivo.Data;
using Events = Zalvivo.Events;

using Zalvivo.UI;
using Zalvivo.Managers;

public class UIPanelEditor : UIPanel
{
	#region Static

	/// <summary>
	/// Static, so other code can read it without a panel reference; set on opening the editor and
	/// cleared in NewHide, and OnLoadCommunityLevel acts only while it is true.
	/// </summary>
	public static bool inEditor = false;

	/// <summary>
	/// Height added to a lifted entity and its movers so they float above the grid; it is added to
	/// the snapped position each time, never accumulated on itself.
	/// </summary>
	static Vector3 liftOffset = Vector3.up * 0.2f;
	/// <summary>
	/// Size of the mover pool; SetEntityMovers places one mover per tile and ignores any tiles past
	/// this count.
	/// </summary>
	static int entityMoverCount = 20;

	#endregion

	#region PrivateFields

	Level _level;

	bool isDragging;
	Interfaces.IGameEntityBehaviour selectedEntity;
	RaycastHit hit;

	[SerializeField]
	ContextMenuController contextMenu;

	Zalvivo.ModuleRefs modules;

	EntityMover[] entityMovers;

	[SerializeField]
	Canvas holdTimerCanvas;
	[SerializeField]
	Image holdTimerImage;

	#endregion

	#region PrivateProperties

	/// <summary>
	/// Backing field; ResetLevel and NewHide read it directly to check for a lifted entity.
	/// </summary>
	bool _lifted;

	/// <summary>
	/// Every assignment, even one to the same value, marks the level untested, toggles the toolbar
	/// tweens and re-sends the selection limit.
	/// </summary>
	bool lifted
	{
		get { return _lifted; }
		set
		{
			_lifted = value;
			_level.tested = false;
			if (_lifted)
			{
				animToolbar.Close();
                animCableSize.Close();
				// While lifted, the limit lists only the selected entity, so selectedEntity must
				// already be set before lifted becomes true.
				Zalvivo.CLimitEntitySelect msg = new Zalvivo.CLimitEntitySelect();
				msg.entities = new List<Interfaces.IGameEntityBehaviour>() { selectedEntity };
				Messenger.Dispatch(msg);
			} else
			{
				animToolbar.Open();
                animCableSize.Open();
                Zalvivo.CLimitEntitySelect msg = new Zalvivo.CLimitEntitySelect();
				// A null list clears the limit set when lifting.
				msg.entities = null;
				Messenger.Dispatch(msg);
			}
		}
	}
	#endregion

	#region Serialized fields

	[Header("Toolbar")]
	[SerializeField]
	EasyTween animCableSize;

	[SerializeField]
	EasyTween animToolbar;
	public GameObject toolbarButtonPrefab;
	public Transform containerToolbar;
	[SerializeField]
	Button btnReset;
	[SerializeField]
	Button btnMenu;
	[SerializeField]
	Button btnConfig;

	/// <summary>
	/// Filled in Awake; each flag combination becomes one toolbar button in this order.
	/// </summary>
	Data.EntityType[] buttons;

	[SerializeField]
	int resetMessageLoc = 1024;
	[SerializeField]
	int resetOkLoc = 1025;
	[SerializeField]
	int resetCancelLoc = 1026;

	[Header("Entity inspector")]
	[SerializeField]
	EasyTween animDelete;

	[SerializeField]
	Button btnDelete;
	public EntityPreview preview;
	public PowerAdjuster powerAdjuster;

	[Header("Config panel")]
	[SerializeField]
	LevelEditorConfigPanel configPanel;

	[SerializeField]
	Button btnReturn;
	[SerializeField]
	Button btnPlay;

	#endregion

	#region MonoBehaviours

	List<ToolbarButton> _toolbarButtons;

	/// <summary>
	/// Count of board entities cached by UpdateEntityWarning and reused by OnSetCurrency.
	/// </summary>
	int entitycount = 0;
	const int MAX_ENTITY_COUNT = 100;

	/// <summary>
	/// Context menu options per entity type; keys are combined flags, and entries without rotations
	/// or sizes keep the defaults of EntityContextMenuConfig. GetCtxMenuConfig falls back to looser
	/// keys when the exact type is missing.
	/// </summary>
	Dictionary<Data.EntityType, EntityContextMenuConfig> commandMap = new Dictionary<Data.EntityType, EntityContextMenuConfig>()
	{
		{ Data.EntityType.CONSUMER, new EntityContextMenuConfig() { rotations = EntityRotation.All, sizes = Data.EntityType.SMALL | Data.EntityType.MEDIUM | Data.EntityType.LARGE } },
		{ Data.EntityType.PRODUCER | Data.EntityType.SUN, new EntityContextMenuConfig() },
		{ Data.EntityType.PRODUCER | Data.EntityType.WIND, new EntityContextMenuConfig() },
		{ Data.EntityType.PRODUCER | Data.EntityType.WATER, new EntityContextMenuConfig() { rotations = EntityRotation.N | EntityRotation.W } },
		{ Data.EntityType.DECOR | Data.EntityType.FOREST, new EntityContextMenuConfig() { sizes = Data.EntityType.SMALL | Data.EntityType.MEDIUM | Data.EntityType.LARGE, rotations = EntityRotation.All } },
		{ Data.EntityType.DECOR | Data.EntityType.MOUNTAIN, new EntityContextMenuConfig() { sizes = Data.EntityType.SMALL | Data.EntityType.MEDIUM | Data.EntityType.LARGE, rotations = EntityRotation.All } },
		{ Data.EntityType.TRANSFORMER, new EntityContextMenuConfig() }
	};

	/// <summary>
	/// Seconds of perfect progress time per event; SetLevelEvents adds one extra slot, so 3 events
	/// give 20.
	/// </summary>
	const float timePerEvent = 5f;
	
	void Awake()
	{
		buttons = new Data.EntityType[]
		{
			Data.EntityType.CONSUMER | Data.EntityType.MEDIUM,
			Data.EntityType.PRODUCER | Data.EntityType.WATER,
			Data.EntityType.PRODUCER | Data.EntityType.WIND,
			Data.EntityType.PRODUCER | Data.EntityType.SUN,
			Data.EntityType.TRANSFORMER,
			Data.EntityType.SMALL | Data.EntityType.DECOR | Data.EntityType.FOREST,
			Data.EntityType.SMALL | Data.EntityType.DECOR | Data.EntityType.MOUNTAIN
		};

		_toolbarButtons = new List<ToolbarButton>();

		

		// btn is declared inside the loop, so each trigger lambda captures its own button and
		// type.
		for (int i = 0; i < buttons.Length; i++)
		{
			GameObject btnInstance = Instantiate(toolbarButtonPrefab);
			ToolbarButton btn = btnInstance.GetComponent<ToolbarButton>();
			btnInstance.transform.SetParent(containerToolbar, false);
			btn.type = buttons[i];
			btn.AddTrigger(UIUtils.CreateTrigger(EventTriggerType.PointerDown, (BaseEventData eventData) =>
			{
				// Pressing a button while something is lifted does nothing, so only one spawned
				// entity floats at a time.
				if (lifted)
					return;
				// Spawn comes first so selectedEntity holds the new entity before the lifted
				// setter puts it into the selection limit message.
				SpawnEntity(btn.type);
				lifted = true;
				Messenger.Dispatch(new Zalvivo.CDeselectEntity());
				selectedEntity.transform.position += liftOffset;
				EntityContextMenuConfig config = GetCtxMenuConfig(selectedEntity.Data.Type);
				contextMenu.Show(config, selectedEntity.transform.position + Vector3.up);
				// Starting the drag on pointer down lets the new entity follow the cursor at once;
				// Update moves it while isDragging is true.
				OnBeginDrag();
			}));
			btn.AddTrigger(UIUtils.CreateTrigger(EventTriggerType.PointerUp, (BaseEventData eventData) =>
			{
				OnEndDrag();
			}));
			_toolbarButtons.Add(btn);
		}


		// Pool of invisible box colliders laid over the selected entity's tiles, so the player can
		// grab a multi-tile entity at any of its tiles.
		Transform entityMoverHolder = GOAssembler.Create().SetName("entityMovers").transform;

		entityMovers = new EntityMover[entityMoverCount];
		for (int i = 0; i < entityMoverCount; i++)
		{
			// Copy of the loop counter so the AddComponent callback stores into the right slot
			// whenever it runs.
			int index = i;
			GOAssembler builder = GOAssembler.Create()
				.SetName("Editor EntityMover")
				.SetParent(entityMoverHolder, true);

			builder.AddComponent<BoxCollider>(boxCollider =>
			{
				// Flat 1.1 by 1.1 box, 0.25 high, lifted by half its height so it sits on the tile
				// surface.
				boxCollider.size = new Vector3(1.1f, 0.25f, 1.1f);
				boxCollider.center = new Vector3(0, 0.125f, 0);
			})
			.AddComponent<EntityMover>(mover =>
			{
				mover.active = false;
				mover.BeginDrag += OnBeginDrag;
				mover.EndDrag += OnEndDrag;
				mover.Lift += LiftSelected;
				mover.holdTimeUpdated += HoldTimeUpdate;
				entityMovers[index] = mover;
			});
		}

		contextMenu.OnDrop += DropSelected;
		contextMenu.OnSetSize += SetSizeSelected;
		contextMenu.OnRotate += RotateSelected;
		btnDelete.onClick.AddListener(DeleteSelected);

        btnReset.onClick.AddListener(OnResetLevelClick);
        btnMenu.onClick.AddListener(OnMenuClick);

		btnConfig.onClick.AddListener(() => {
			configPanel.gameObject.SetActive(true);
                    // The config tutorial runs only until its OK button stores the key, so
                    // dismissing it marks it seen.
                    if (!PlayerPrefs.HasKey("LevelEditorTutorial2"))
                    {
                        Messenger.Dispatch(new Zalvivo.CAdvanceTutorial());
                        var dialog = new Zalvivo.COpenModalWindow
                        {
                            message = Loc.Get(4095),
                            showCancel = false,
                            background = true,
                            labelOK = Loc.Get(4082),
                            OnOK = () => {
                                PlayerPrefs.SetInt("LevelEditorTutorial2", 1);
                            }
                        };
                        Messenger.Dispatch(dialog);
                    }
		});
		btnReturn.onClick.AddListener(() => { configPanel.gameObject.SetActive(false); });
        btnPlay.onClick.AddListener(OnPlayClick);

        configPanel.OnSetEventCount += SetLevelEvents;
		configPanel.OnSetCurrency = OnSetCurrency;
		configPanel.OnClickAlert += OnClickAlert;
		// aka entity limit

		Messenger.AddListener<Zalvivo.NSelectedEntity>(OnSelectedEntity);
		Messenger.AddListener<Zalvivo.NSpawnedEntity>(OnEntitySpawned);
		Messenger.AddListener<Zalvivo.NDeselectedEntity>(OnDeselectedEntity);
		Messenger.AddListener<Zalvivo.QCurrencyAvailable>(OnCurrencyAvailable);
		Messenger.AddListener<Zalvivo.CLoadCommunityLevel>(OnLoadCommunityLevel);
		Messenger.AddListener<Zalvivo.COpenLevelEditor>(OnOpenEditor);
		Messenger.AddListener<Zalvivo.NSetupComplete>(OnSetupComplete);
		Messenger.AddListener<Zalvivo.NDefaultDataLoaded>(OnDefaultsLoaded);

		// A negative time hides the hold timer until a mover reports progress.
		HoldTimeUpdate( -1);

		// Calls base.Hide directly because this class overrides Hide with an empty body.
		base.Hide();
	}

	void OnLoadCommunityLevel(Zalvivo.CLoadCommunityLevel msg)
	{
		if (!inEditor)
			return;
		// Loading a community level leaves the editor, and playFromEditor is cleared so the loaded
		// level is not treated as an editor test run.
		LevelManager.playFromEditor = false;
		NewHide();
	}

	void OnClickAlert()
	{
		string msg = string.Empty;
		string lbl = string.Empty;
		// Both strings are filled by callbacks before the dialog is built and dispatched.
		Loc.Get(4080, (string s) =>
		{
			msg = s;
		});
		Loc.Get(4081, (string s) => {
			lbl = s;
		});
		Messenger.Dispatch(new Zalvivo.COpenModalWindow
		{
			message = msg,
			showCancel = false,
			background = true,
			labelOK = lbl
		});
	}

	/// <summary>
	/// Gives each toolbar button the icon and label of the first default entity whose type equals
	/// the button's type exactly.
	/// </summary>
	void OnDefaultsLoaded(Zalvivo.NDefaultDataLoaded msg)
	{
		foreach (var btn in _toolbarButtons)
		{
			foreach(var entity in msg.data.entities)
			{
				if(entity.Type == btn.type)
				{
					btn.SetIcon(SpriteCacher.GetSprite(entity.ThumbnailName));
					Loc.Get(entity.LocalizedGeneralizedName, btn.SetLabel);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Applies the currency amount, then checks board entities plus tower and transformer counts
	/// against MAX_ENTITY_COUNT. For example 90 entities and 11 lines give 101, above 100, so the
	/// alert shows; exactly 100 hides it here, while UpdateEntityWarning already alerts at 100.
	/// </summary>
	void OnSetCurrency(CurrencyType currency, int amount)
	{
		var msg = new Zalvivo.CUpdateCurrency();
		msg.type = currency;
		msg.amount = amount;
		msg.mode = GenericStatus.SET;
		Messenger.Dispatch(msg);

		int totalLineAmount = modules.currency.GetNumCurrency(CurrencyType.TRANSMISSION_TOWER_SMALL);
		totalLineAmount += modules.currency.GetNumCurrency(CurrencyType.TRANSMISSION_TOWER_MEDIUM);
		totalLineAmount += modules.currency.GetNumCurrency(CurrencyType.TRANSMISSION_TOWER_LARGE);
		totalLineAmount += modules.currency.GetNumCurrency(CurrencyType.TRANSFORMER);
		if(entitycount + totalLineAmount > MAX_ENTITY_COUNT)
		{
			configPanel.ShowAlert();
		} else
		{
			configPanel.HideAlert();
		}
	}

	/// <summary>
	/// Changes the answer to currency queries in place while the editor is visible: transformer
	/// amounts are lowered by 99 and all other types raised by 99.
	/// </summary>
	void OnCurrencyAvailable(Zalvivo.QCurrencyAvailable msg)
	{
		if (!Visible)
		{
			// Ignore if not in editor
			return;
		}
		if(msg.type == CurrencyType.TRANSFORMER)
		{
			msg.amount -= 99;
		} else {
			msg.amount += 99;
		}
		
	}

	/// <summary>
	/// Stores the module references that almost every other method uses, so this must arrive before
	/// the editor is opened.
	/// </summary>
	void OnSetupComplete(Zalvivo.NSetupComplete msg)
	{
		modules = msg.modules;
	}

	void OnOpenEditor(Zalvivo.COpenLevelEditor msg)
	{
        configPanel.gameObject.SetActive(false);
		inEditor = true;

		// Clears the selection while the previous _level is still set.
		SelectEntity(null);
		_level = null;

		HyperTime.Start();

        try
        {
            // A stored draft takes priority; an empty or missing draft starts a default level with
            // no events.
            string serializedData = PlayerPrefs.GetString("LevelDraft", string.Empty);
            if (!string.IsNullOrEmpty(serializedData))
            {
                _level = SerializationUtil.Deserialize<Level>(serializedData);
				_level.fileName = "Default"; // To make sure the thumbnail image is overwritten.
            }
            else
            {
                _level = Level.GetDefaultLevel();
                SetLevelEvents(0);
            }

            // Any level already loaded is unloaded first so the draft does not load on top of it.
            if (modules.level.IsLevelLoaded())
            {
                Messenger.Dispatch(new Zalvivo.CUnloadLevel());
            }
            modules.level.Load(_level, true);
        } catch(Exception e)
        {
            D.Err("Error loading level:\n" + e);
            if(modules.level.IsLevelLoaded())
            {
                Messenger.Dispatch(new Zalvivo.CUnloadLevel());
            }
            _level = Level.GetDefaultLevel();
            SetLevelEvents(0);
            modules.level.Load(_level, true);
        }

        configPanel.UpdateData(_level);
        UpdateEntityWarning();

		Messenger.Dispatch(new Zalvivo.CShowPanel(null, UIPanelType.EDITOR));

        SetCableButtons();

        // First-run tutorial: its OK opens a textbox on the toolbar and keeps it in
        // dragTutorialEvent, which OnBeginDrag then advances.
        if (!PlayerPrefs.HasKey("LevelEditorTutorial1"))
        {
            var dialog = new Zalvivo.COpenModalWindow
            {
                message = Loc.Get(4091),
                showCancel = false,
                background = true,
                labelOK = Loc.Get(4081),
                OnOK = () => {
                    TextboxEvent textbox = new TextboxEvent() {
                        text = Loc.Get(4092),
                        Anchor = TextboxEvent.type.GUI,
                        uiHierarchyPath = "UI/ScreenSpace/LevelEditor/Toolbar/ToolbarContainer"
                    };
                    textbox.Init(modules, null);
                    textbox.Activate();
                    dragTutorialEvent = textbox;
                }
            };
            Messenger.Dispatch(dialog);
            
        }
	}

    /// <summary>
    /// Reuses one message object, changing its fields between dispatches: the transformer button is
    /// hidden and the three tower sizes are shown, then the build size is set to small.
    /// </summary>
    void SetCableButtons()
    {
        var state = new Zalvivo.CToggleCableButton();
        state.hide = true;
        // You need to add and remove buttons, in case the number of buttons have changed since last time.
        state.type = CurrencyType.TRANSFORMER;
        Messenger.Dispatch(state);
        
        state.hide = false;
        state.type = CurrencyType.TRANSMISSION_TOWER_LARGE;
        Messenger.Dispatch(state);

        state.type = CurrencyType.TRANSMISSION_TOWER_MEDIUM;
        Messenger.Dispatch(state);

        state.type = CurrencyType.TRANSMISSION_TOWER_SMALL;
        Messenger.Dispatch(state);

        // Set end tile to small by default
        var enddropdown = new Zalvivo.CSetEntityBuildSize();
        enddropdown.size = EntityType.SMALL;
        Messenger.Dispatch(enddropdown);
    }

	/// <summary>
	/// The lifted parameter hides the property of the same name, so this only decides the height.
	/// Each active mover sits over coord plus one tile offset; for coord (3,4) and tiles
	/// (0,0),(1,0), movers 0 and 1 go to (3,4) and (4,4) and movers 2 to 19 are disabled.
	/// </summary>
	void SetEntityMovers(Point coord, Point[] tiles, bool lifted)
	{
		for (int i = 0; i < entityMoverCount; ++i)
		{
			if (i >= tiles.Length)
			{
				entityMovers[i].active = false;
				continue;
			}
			
				Vector3 pos = Vector3.zero;
				modules.level.Grid.ConvertRealCoordToWorldSpace( coord.x + tiles[i].x, coord.y + tiles[i].y, ref pos);
				entityMovers[i].transform.position = pos;
			if (lifted)
			{
				entityMovers[i].transform.position += liftOffset;
			}
			entityMovers[i].active = true;
		}
	}

	/// <summary>
	/// Deactivates the mover GameObjects, which is stronger than the active flag cleared in
	/// SetEntityMovers.
	/// </summary>
	void HideEntityMovers()
	{
		for (int i = 0; i < entityMoverCount; ++i)
			entityMovers[i].gameObject.SetActive(false);
	}
	
	/// <summary>
	/// The three text IDs are serialized fields, so the dialog text can be set per scene.
	/// </summary>
	void OnResetLevelClick()
	{
		var dialog = new Zalvivo.COpenModalWindow();
		dialog.OnOK = ResetLevel;
		dialog.background = false;
		dialog.showCancel = true;


		Loc.Get(resetMessageLoc, (string s) =>
		{
			dialog.message = s;
		});
		Loc.Get(resetOkLoc, (string s) =>
		{
			dialog.labelOK = s;
		});
		Loc.Get(resetCancelLoc, (string s) =>
		{
			dialog.labelCancel = s;
		});

		Messenger.Dispatch(dialog);
	}

	void ResetLevel()
	{
        // A lifted entity is off the board and out of the stage, so it is deleted rather than kept
        // floating.
        if(_lifted)
        {
            DeleteSelected();
        }
		SelectEntity(null);

        Messenger.Dispatch(new Zalvivo.CUnloadLevel());

        _level = Level.GetDefaultLevel();
        SetLevelEvents(0);

        modules.level.Load(_level, true);
        configPanel.UpdateData(_level);
        SetCableButtons();

        // Clearing the draft makes the next OnOpenEditor start from the default level.
        PlayerPrefs.SetString("LevelDraft", string.Empty);
        PlayerPrefs.Save();

		UpdateEntityWarning();

    }

	/// <summary>
	/// Negative time or a lifted entity hides the timer; otherwise time becomes the image fill,
	/// which Image clamps to 0..1, and the canvas sits one unit above selectedEntity, which must
	/// therefore be set.
	/// </summary>
	void HoldTimeUpdate(float time)
	{
		if(time < 0 || lifted)
		{
			holdTimerImage.fillAmount = 0;
			holdTimerCanvas.enabled = false;
		} else
		{
			holdTimerCanvas.transform.position = selectedEntity.transform.position + Vector3.up;
			holdTimerCanvas.enabled = true;
			holdTimerImage.fillAmount = time;
		}
	}

	void RotateSelected()
	{
		_level.tested = false;
		Point[] tiles = selectedEntity.Data.Tiles;
		int originalIndex = selectedEntity.Data.Rotation;
		// retrieve the allowed rotations
		EntityRotation allowedRotations = GetCtxMenuConfig(selectedEntity.Data.Type).rotations;
		int nextIndex = originalIndex;
		int i = 0;
		// Scans the four rotations starting after the current one, so the current index is tested
		// last. For index 1 with allowed bits 1 and 8, p=2 tests mask 4 and fails, p=3 tests mask
		// 8 and picks 3.
		int p = originalIndex + 1;
		while ( i < 4)
		{
			p = p % 4; // must wrap to get all 4 rotations
			int mask = (int)Mathf.Pow(2, p);
			if( ((int)allowedRotations & mask) > 0)
			{
				// The log of the mask is just p again.
				nextIndex = (int)Mathf.Log(mask, 2);
				break;
			}
			++i;
			++p;
		}
		
		// If no bit matched, nextIndex is still the original, and Points.Rotate's result becomes
		// the stored rotation.
		nextIndex = Points.Rotate(tiles, originalIndex, nextIndex);
		selectedEntity.Data.Tiles = tiles;
		selectedEntity.Data.Rotation = nextIndex;
		int degrees = nextIndex.GetDegrees();
		selectedEntity.transform.localRotation = Quaternion.Euler(0, degrees, 0);
		// Drop is enabled first and disabled again only if a rotated tile lands on an occupied
		// cell.
		contextMenu.EnableDropBtn();
		modules.gridmanager.HideMarkers();
		if(MarkOccupiedTiles(selectedEntity.Data.Coord, selectedEntity.Data.Tiles))
		{
			contextMenu.DisableDropBtn();
		}
	}

	void SetSizeSelected(EntityType size)
	{
		if (!Visible)
		{
			// Ignore if not in editor
			return;
		}

		// Resizing applies only to a lifted entity; a same-size request returns before anything is
		// respawned.
		if (!lifted) return;

		if (size == selectedEntity.Data.Type.GetSizeType())
			return;

		_level.tested = false;
		Point pt = selectedEntity.Data.Coord;


		EntityType fixedType = selectedEntity.Data.Type.SetSizeType(size);
		// The size is changed by despawning and spawning a new entity of the resized type at the
		// old coordinate, so selectedEntity is replaced.
		modules.entities.Despawn(selectedEntity);
		SelectEntity(modules.entities.Spawn(fixedType));
		modules.entities.SetPosition(selectedEntity, pt);
		selectedEntity.transform.position += liftOffset;
		SetEntityMovers(selectedEntity.Data.Coord, selectedEntity.Data.Tiles, true);
        modules.gridmanager.HideMarkers();
        if(MarkOccupiedTiles(selectedEntity.Data.Coord, selectedEntity.Data.Tiles))
		{
			contextMenu.DisableDropBtn();
		} else
		{
			contextMenu.EnableDropBtn();
		}
	}

	
	Coroutine deselectEntityRoutine = null;
	/// <summary>
	/// Waits until end of frame so that a new selection in the same frame can cancel this and keep
	/// the delete panel open instead of closing it.
	/// </summary>
	IEnumerator DeselectDelayed()
	{
		yield return new WaitForEndOfFrame();
		if(selectedEntity != null)
		{
			animDelete.Close();
		}
		selectedEntity = null;
		deselectEntityRoutine = null;
	}

	/// <summary>
	/// A null entity hides the power adjuster and movers at once but clears selectedEntity only
	/// after the delayed routine; a second null call while one is pending starts no other routine.
	/// </summary>
	void SelectEntity(Interfaces.IGameEntityBehaviour entity)
	{
		// Handle power adjusting
		if(entity == null)
		{
			powerAdjuster.SetProducer(null);
			powerAdjuster.isOpen = false;
			powerAdjuster.gameObject.SetActive(false);
			HideEntityMovers();
			if(deselectEntityRoutine == null)
				deselectEntityRoutine = StartCoroutine(DeselectDelayed());
			return;
		} else
		{
			if(deselectEntityRoutine != null)
			{
				StopCoroutine(deselectEntityRoutine);
				deselectEntityRoutine = null;
			}
			// The delete panel opens only when going from no selection to one, not when switching
			// entities.
			if (selectedEntity == null)
			{
				animDelete.Open();
			}
		}
		selectedEntity = entity;
		// Cables get no movers; every other entity gets movers at ground height.
		if(!(selectedEntity is CableBehaviour))
		{
			SetEntityMovers(selectedEntity.Data.Coord, selectedEntity.Data.Tiles, false);
		} else
		{
			HideEntityMovers();
		}
		preview.SetSprite(entity.Data.ThumbnailName);

		// Only producers show the power adjuster, which is given the entity as a
		// ProducerBehaviour.
		if(entity.Data.Type.IsType(EntityType.PRODUCER))
		{
			powerAdjuster.SetProducer(entity as ProducerBehaviour);
			powerAdjuster.isOpen = true;
			powerAdjuster.gameObject.SetActive(true);
		} else
		{
			powerAdjuster.SetProducer(null);
			powerAdjuster.isOpen = false;
			powerAdjuster.gameObject.SetActive(false);
		}

		// Forget is called with the same callback right after Get.
		Loc.Get(entity.Data.LocalizedName, SetName);
		Loc.Forget(entity.Data.LocalizedName, SetName);
	}

	void SetName(string str)
	{
		preview.entityTitle.text = str;
	}
	

	void MoveSelected(Vector3 pos)
	{
		if (!Visible)
		{
			// Ignore if not in editor
			return;
		}

		// Ignores positions on the entity's current cell or outside the grid; Update places the
		// movers again after this call, using the new coordinate.
		if (!lifted) return;

		Point tempCoord = Point.zero;
		_level.grid.ConvertWorldSpaceToReal(pos.x, pos.z, ref tempCoord);
		if (selectedEntity.Data.Coord == tempCoord)
			return;
		if (!modules.level.Grid.PointWithinGrid(tempCoord))
			return;
		contextMenu.EnableDropBtn();
		modules.gridmanager.HideMarkers();
		selectedEntity.transform.position = pos + liftOffset;
		SetEntityMovers(selectedEntity.Data.Coord, selectedEntity.Data.Tiles, true);
		// The entity's coordinate changes here, after the movers were placed from the old one.
		modules.entities.SetPosition(selectedEntity, tempCoord);
		
		if (MarkOccupiedTiles(selectedEntity.Data.Coord, selectedEntity.Data.Tiles))
		{
			contextMenu.DisableDropBtn();
		}
		_level.tested = false;
	}

	/// <summary>
	/// Shows a marker on every tile, flagged when occupied, and returns true if any tile is
	/// occupied; it keeps looping after a hit so all tiles are marked.
	/// </summary>
	bool MarkOccupiedTiles(Point coord, Point[] tiles)
	{
		bool retval = false;
		for (int i = 0; i < tiles.Length; ++i)
		{
			Point point = coord + tiles[i];
			Vector3 pos = Vector3.zero;
			modules.level.Grid.ConvertRealCoordToWorldSpace(point.x, point.y, ref pos);
			if (modules.level.Grid.CoordIsOccupied(point))
			{
				retval = true;
				modules.gridmanager.ShowMarker(pos, true);
			} else
			{
				modules.gridmanager.ShowMarker(pos, false);
			}
		}
		return retval;
	}

	void UpdateEntityWarning()
	{
		List<Interfaces.ICircuitEntityBehaviour> entities = new List<Interfaces.ICircuitEntityBehaviour>();
		// Fills the list with the entities on the board; a lifted entity has been removed from the
		// board and is not counted.
		modules.entities.GetEntitiesOnBoard(ref entities);
		entitycount = entities.Count;
		if(entities.Count >= MAX_ENTITY_COUNT)
		{
			configPanel.ShowAlert();
		} else
		{
			configPanel.HideAlert();
		}
	}
	
	void OnEntitySpawned(Zalvivo.NSpawnedEntity msg)
	{
		if (!Visible)
		{
			// Ignore if not in editor
			return;
		}
		// Every entity spawned while the editor is visible is marked Locked.
		msg.entity.Data.Locked = true;
	}

	void SpawnEntity(EntityType entityType)
	{
		if (!Visible)
		{
			// Ignore if not in editor
			return;
		}

		SelectEntity(modules.entities.Spawn(entityType));

		_level.tested = false;
	}

	/// <summary>
	/// Looks up the exact type first, then the type passed through SetSizeType(0), then its base
	/// type; toolbar types such as SMALL | DECOR | FOREST have no exact key and depend on the later
	/// lookups. With no match a default config is returned.
	/// </summary>
	EntityContextMenuConfig GetCtxMenuConfig(EntityType type)
	{
		EntityContextMenuConfig retval;
		if (commandMap.TryGetValue(type, out retval))
			return retval;
		if (commandMap.TryGetValue(type.SetSizeType(0), out retval))
			return retval;
		if (commandMap.TryGetValue(type.GetBaseType(), out retval))
			return retval;
			
		D.Log("Could not find commands for", type);
		return new EntityContextMenuConfig();
	}
	void ShowCtxMenu()
	{
		EntityContextMenuConfig ctxConfig = GetCtxMenuConfig(selectedEntity.Data.Type);

		contextMenu.Show(ctxConfig, selectedEntity.transform.position + Vector3.up);
	}
	
	void DeleteSelected()
	{
		if (!Visible)
		{
			// Ignore if not in editor
			return;
		}
		// Clearing lifted first restores the toolbar and removes the selection limit before the
		// entity is deleted.
		lifted = false;

		_level.tested = false;

		Zalvivo.CDeleteEntity msg = new Zalvivo.CDeleteEntity();
		// The entity is stored in the message before SelectEntity(null) starts the deselection.
		msg.entity = selectedEntity;
		contextMenu.Hide();
		modules.gridmanager.HideMarkers();
		SelectEntity(null);
		Messenger.Dispatch(msg);
		UpdateEntityWarning();
	}

	void LiftSelected()
	{
		if (!Visible)
		{
			// Ignore if not in editor
			return;
		}
		if (lifted)
			return;

		if (selectedEntity == null)
			return;

		lifted = true;
		Messenger.Dispatch(new Zalvivo.CDeselectEntity());
		// Removing the entity's data from the stage and the entity from the board before the
		// occupancy check means the check runs against the board without it.
		_level.stage.Remove(selectedEntity.Data);

		modules.entities.RemoveFromBoard(selectedEntity);
		selectedEntity.transform.position += liftOffset;
		SetEntityMovers(selectedEntity.Data.Coord, selectedEntity.Data.Tiles, true);
		ShowCtxMenu();

		if(MarkOccupiedTiles(selectedEntity.Data.Coord, selectedEntity.Data.Tiles))
		{
			contextMenu.DisableDropBtn();
		}

		// Lifting after the drop tutorial moves on to the play tutorial, which DropSelected shows
		// on the next drop.
		if(_showLiftTutorial)
		{
			Messenger.Dispatch(new Zalvivo.CAdvanceTutorial());
			_showLiftTutorial = false;
			_showPlayTutorial = true;
		}
	}

	void DropSelected()
	{
		if (!Visible)
		{
			// Ignore if not in editor
			return;
		}
		if (!lifted)
			return;

		Point[] tiles = selectedEntity.Data.Tiles;
		// Any occupied target tile cancels the drop and leaves the entity lifted.
		for(int i = 0; i < tiles.Length; ++i)
		{
			if (_level.grid.CoordIsOccupied(selectedEntity.Data.Coord + tiles[i]))
				return;
		}

		modules.gridmanager.HideMarkers();
		// Lifted is cleared before placing, so the toolbar reopens and the selection limit is
		// lifted before CSelectEntity is sent.
		lifted = false;
		modules.entities.PlaceOnBoard(selectedEntity);
		SetEntityMovers(selectedEntity.Data.Coord, selectedEntity.Data.Tiles, false);
		_level.stage.Add(selectedEntity.Data);
		// AutoTile runs after the entity is back on the board and in the stage.
		modules.entities.AutoTile();
		contextMenu.Hide();

		Messenger.Dispatch(new Zalvivo.CSelectEntity() { entity = selectedEntity });

		UpdateEntityWarning();

		if(_showLiftTutorial)
		{
			TextboxEvent textbox = new TextboxEvent()
			{
				text = Loc.Get(4093),
				Anchor = TextboxEvent.type.ENTITY,
				targetCoord = selectedEntity.Data.Coord
			};
			textbox.Init(modules, null);
			textbox.Activate();
		}
		// The first-run tutorial key is stored only when this dialog's OK is pressed.
		if(_showPlayTutorial)
		{
			_showPlayTutorial = false;

			Messenger.Dispatch(new Zalvivo.CAdvanceTutorial());
			var dialog = new Zalvivo.COpenModalWindow
			{
				message = Loc.Get(4094),
				showCancel = false,
				background = true,
				labelOK = Loc.Get(4082),
				OnOK = () => {
					PlayerPrefs.SetInt("LevelEditorTutorial1", 1);
				}
			};
			Messenger.Dispatch(dialog);
		}
	}
    void OnSelectedEntity(Zalvivo.NSelectedEntity msg)
	{
		if (!Visible)
		{
			// Ignore if not in editor
			return;
		}
		// While an entity is lifted, another selection is undone at once so the lifted entity
		// stays selected.
		if(lifted)
		{
			Messenger.Dispatch(new Zalvivo.CDeselectEntity());
			return;
		}
		SelectEntity(msg.entity);
	}

	void OnDeselectedEntity(Zalvivo.NDeselectedEntity msg)
	{
		if (!Visible)
			return;
		if (lifted)
			return;
		SelectEntity(null);
	}

	/// <summary>
	/// Each frame while dragging, the cursor ray hits the Ground layer within 1000 units, the hit
	/// is snapped to the grid, and the entity and movers follow; frames with no hit leave the
	/// entity where it is.
	/// </summary>
	void Update()
	{
		if (!Visible)
			return;

		if (!isDragging) return;

		bool hitGround = Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, 1000f, 1 << LayerMask.NameToLayer("Ground"));

		if (!hitGround) return;

		Vector3 v = Vector3.zero;
		_level.grid.SnapWorldSpaceToGrid(hit.point.x, hit.point.z, ref v);
		MoveSelected(v);
		selectedEntity.transform.position = v + liftOffset;
		SetEntityMovers(selectedEntity.Data.Coord, selectedEntity.Data.Tiles, true);
	}

	Events.EventBase dragTutorialEvent;
	bool _showLiftTutorial = false;
	bool _showPlayTutorial = false;

	void OnBeginDrag()
	{
		if (!Visible)
		{
			// Ignore if not in editor
			return;
		}
		// Dragging starts only for a lifted entity and only once until OnEndDrag.
		if (!lifted || isDragging)
			return;
		
		// The first drag after the toolbar textbox advances the tutorial and enables the drop
		// textbox in DropSelected.
		if(dragTutorialEvent != null)
		{
			Messenger.Dispatch(new Zalvivo.CAdvanceTutorial());
			dragTutorialEvent = null;
			_showLiftTutorial = true;
		}
		isDragging = true;
		contextMenu.Hide();
		modules.mobileTouchCamera.LockPanning();
	}

	void OnEndDrag()
	{
		if (!Visible)
		{
			// Ignore if not in editor
			return;
		}
		// Ending a drag reopens the context menu that OnBeginDrag hid.
		if (!isDragging)
			return;
		isDragging = false;
		ShowCtxMenu();
	}

	/// <summary>
	/// Rebuilds the timeline with evenly spaced repeating events across 0 to 100. For 4 events the
	/// times are 12.5, 37.5, 62.5 and 87.5, and perfectProgressTime is 25; with 0 the loop never
	/// runs, so there is no division by zero.
	/// </summary>
	void SetLevelEvents(int events)
	{
		if (!Visible)
			return;
		_level.timeLine.TimeLineEntries.Clear();
		_level.levelData.perfectProgressTime = ((events + 1) * timePerEvent);
		for (int i = 0; i < events; ++i)
		{
			_level.timeLine.TimeLineEntries.Add(new Events.TimeLineEntry()
			{
                time = (i + 0.5f) * (100f / events),
				Events =
				{
					new AdvancedBreakDownEvent()
					{
						duration = 8
					},
					new EventCardEvent()
					{
						localizedText = 5001,
						localizedTitle = 5000
					}
				},
				repeat = true
			});
		}
	}

	/// <summary>
	/// Left empty so generic Hide requests do not close the editor; NewHide is the path that closes
	/// it.
	/// </summary>
	public override void Hide()
	{
	}

    void OnMenuClick()
    {
        NewHide();
        Messenger.Dispatch(new Zalvivo.CUnloadLevel());
        LevelManager.playFromEditor = false;
        Messenger.Dispatch(new Zalvivo.CShowPanel(null, UIPanelType.MENU));
    }

    void OnPlayClick()
    {
        // Set before NewHide so the play run is marked as coming from the editor.
        LevelManager.playFromEditor = true;
        NewHide();
        SaveUploadData(OnScreenshotComplete);
    }

    void OnScreenshotComplete()
    {
        Messenger.Dispatch(new Zalvivo.CUnloadLevel());
        modules.level.LoadLevelFromEditor(PlayerPrefs.GetString("LevelDraft"), true);
    }

	/// <summary>
	/// Returns at once when not visible, so calling it twice does not save twice. Any drag is ended
	/// and a lifted entity deleted before the level is serialized into the draft, so neither ends
	/// up in the saved level.
	/// </summary>
	public void NewHide()
	{
        if (!Visible)
        {
            return;
        }
        inEditor = false;
        OnEndDrag();
        if (_lifted)
        {
            DeleteSelected();
        }
        // Cleared directly rather than through SelectEntity, since the level is about to be
        // dropped.
        selectedEntity = null;
        Messenger.Dispatch(new Zalvivo.CDeselectEntity());

        
        string serializedData = SerializationUtil.Serialize(_level);
		PlayerPrefs.SetString("LevelDraft", serializedData);
		PlayerPrefs.Save();
		// _level is null after this until OnOpenEditor assigns it again.
		_level = null;
		animCableSize.Close();
		animToolbar.Close();
		animDelete.Close();
		base.Hide();
	}

    /// <summary>
    /// The draft JSON is written right after the capture is started, and the level is loaded by
    /// onComplete only after the preview bytes are written.
    /// </summary>
    void SaveUploadData(Action onComplete)
    {
        string path = Application.persistentDataPath;
        if(!Directory.Exists(path + "/Draft")) {
            Directory.CreateDirectory(path + "/Draft");
        }
        CaptureImage.Capture((bytes)=> {
            File.WriteAllBytes(path + "/Draft/preview.jpg", bytes);
            if(onComplete != null)
            {
                onComplete();
            }
        });

        File.WriteAllText(path + "/Draft/data.json", PlayerPrefs.GetString("LevelDraft"));
    }

    /// <summary>
    /// Reopens the toolbar tweens that NewHide closed.
    /// </summary>
    public override void Show()
	{
		base.Show();
		animCableSize.Open();
		animToolbar.Open();
	}

	
	#endregion
}
