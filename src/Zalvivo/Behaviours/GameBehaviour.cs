/*
 * Bootstraps the game from the root object. Awake resets its position, subscribes to setup
 * messages, builds the device table and scales the screen resolution. It then creates every
 * manager into one ModuleRefs, which other code gets by dispatching QGetModules or from
 * NSetupComplete. Start loads the audio, UI and node map scenes additively and creates input. When
 * NAllScenesLoaded arrives, level defaults load, setup completion is announced, the menu shows and
 * per-frame updates begin.
 */
using SyvoTra;
using SelvaLin;
using SollaVik;
using Zalvivo.Behaviours;
using Zalvivo.Behaviours.Entities;
using Zalvivo.Grids;
using Zalvivo.Helpers;
using Zalvivo.InputSystem;
using Zalvivo.Managers;
using Zalvivo.Sim;
using Zalvivo.UI;
using Zalvivo.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Zalvivo.Behaviours
{
[AddComponentMenu("Zalvivo/Game")]
public class GameBehaviour : MonoBehaviour
{
	public ModuleRefs modules;
	public AudioHooks audioHooks;
	public GoogleAnalyticsTracking gaTracking;
	public FacebookBalanse facebookBalanse;

	/// <summary>
	/// Stays false until OnAllScenesLoaded, so Update does no work while scenes are still loading.
	/// </summary>
	private bool systemReady;

	void Awake()
	{
		//Root gameobject for the entire project needs to start at zero
		this.transform.position = Vector3.zero;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		// Add listeners
		Messenger.AddListener<NDefaultDataLoaded>(OnDefaultsLoaded);
		Messenger.AddListener<NAllScenesLoaded>(OnAllScenesLoaded);
		Messenger.AddListener<QGetModules>(OnGetModules);

		//Global module references
		this.gaTracking = new GoogleAnalyticsTracking();
		this.facebookBalanse = new FacebookBalanse();
		DeviceTable.Create(); //Device info must be created before resolution is set or a crash occurs
		DeviceInfo devInfo = DeviceTable.Instance.GetInfo();
		// Scales the current size by the device factor and truncates. For example, 1920×1080 with
		// a factor of 0.75 gives 1440×810, requested fullscreen at 30 Hz.
		Screen.SetResolution((int)(Screen.width * devInfo.resolution),(int)(Screen.height * devInfo.resolution),true, 30); //performance reasons on android
		LocalizationManager.Create();
		this.audioHooks = new AudioHooks();

		//Manager setup
		this.modules = new ModuleRefs();
		this.modules.simulator = new Simulator();
		this.modules.saveData = new SaveDataManager();
		this.modules.vfx = new VFXManager();
		this.modules.ui = new UIManager();
		this.modules.powerViz = new PowerVizManager(transform);
		this.modules.entities = new EntityManager(transform);
		this.modules.level = new LevelManager(transform);
		this.modules.activity = new ActivityMonitor();
		this.modules.highScoreManager = new HighScoreManager();
		this.modules.ads = new AdsManager();

		// Order matters here: lineManager takes entities, and wireMan and linePulseManager take
		// lineManager, so each comes after the managers it is given.
		this.modules.lineManager = new LineManager(this.modules.entities);
		this.modules.wireMan = new WireManager(this.modules.lineManager);
		this.modules.linePulseManager = new LinePulseManager(transform, this.modules.level, this.modules.entities, this.modules.lineManager);

		this.modules.connectionManager = new ConnectionManager();
		this.modules.constructor = new EntityConstruction(transform);
		this.modules.repairer = new EntityRepairer();
		this.modules.currency = new CurrencyManager();
		this.modules.hzMonitor = new HzMonitor();
		this.modules.weather = new WeatherManager();
		this.modules.zoomManager = new ZoomManager();
		this.modules.scoreManager = new ScoreManager();
		this.modules.opinions = new OpinionManager();
		this.modules.gridmanager = new GridManager();
		this.modules.eventManager = new EventManager();

		//Managers add their listeners
		this.modules.wireMan.AddListeners();
		this.modules.entities.AddListeners();

		// Registers ReturnToMenu as the activity monitor's inactivity callback.
		this.modules.activity.OnInactive(ReturnToMenu);

		SetupAdsManager(this.modules.ads);
	}

	private void SetupAdsManager(AdsManager adsMan)
	{
		// Routes CShowAd messages to the ads manager and hooks its init, failure, finish and skip
		// events to the tracking object. Messages the manager emits are dispatched through
		// Messenger.
		Messenger.AddListener<CShowAd>(adsMan.OnShowAd);
		adsMan.OnInit(gaTracking.OnInitAds);
		adsMan.Create(new PlayerPrefsWrapper(), GetComponent<Geolocation>(),Ads.Init(adsMan));
		adsMan.OnAdFailed(gaTracking.OnAdFailed);
		adsMan.OnAdFinished(gaTracking.OnAdFinished);
		adsMan.OnAdSkipped(gaTracking.OnAdSkipped);
		adsMan.OnNextMessage(x => Messenger.Dispatch(x));
	}

	void Start()
	{
		//Load essential scenes
		GetComponent<SceneLoader>()
			.LoadAsync(SceneName.AUDIO, LoadSceneMode.Additive)
			.LoadAsync(SceneName.UI, LoadSceneMode.Additive)
			.LoadAsync(SceneName.NODE_MAP, LoadSceneMode.Additive);

		this.modules.mobileTouchCamera = Camera.main.GetComponent<MobileTouchCamera>();
		this.modules.input = InputModes.Create(transform.parent, this.modules.mobileTouchCamera);

		SelvaLin.SelvaLin.Init();
	}

	private void OnDefaultsLoaded(NDefaultDataLoaded msg)
	{
		// Unknown means no override, so the current localization is left as is.
		if (msg.data.languageOverride != SystemLanguage.Unknown)
			Loc.Load(msg.data.languageOverride);
	}

	private void OnGetModules(QGetModules msg)
	{
		// Answers the query by writing into the message, which is how the sender receives the
		// shared modules.
		msg.modules = this.modules;
	}

	private void ReturnToMenu()
	{
		Messenger.Dispatch(new CUnloadLevel());
		Messenger.Dispatch(new CShowPanel(null, UIPanelType.MENU));
	}

	private void OnAllScenesLoaded(NAllScenesLoaded loaded)
	{
		this.modules.level.LoadDefaults();

		NSetupComplete preReady = new NSetupComplete();
		preReady.modules = this.modules;
		Messenger.Dispatch(preReady);

		//Go to menu 
		this.modules.ui.ShowPanel(UIPanelType.MENU);
		systemReady = true;
	}

	void Update()
	{
		if (!systemReady)
			return;

		BackButtonManager.Update();
		this.modules.level.Update();
	}

	void OnApplicationQuit()
	{
		this.modules.level.Dispose();
		this.modules.entities.Dispose();
	}
}
}
