/*
 * Owns the lifecycle of the playable level. Messenger commands load a level from a resource path,
 * from editor or community JSON, or reload the current one, and these load paths first dispatch
 * CUnloadLevel when a level is loaded. Load sets currentLevel, resets the simulator, builds or
 * drops the grid mesh, then dispatches NLevelLoading and NLevelLoaded in that order; the
 * NLevelLoading handler here instantiates the environment and tutorial prefabs. The simulator and
 * HzMonitor arrive with NSetupComplete, so loading, unloading and Update need setup first.
 * LineData gives each instance an id from a shared counter.
 */
using SollaVik;
using Zalvivo.Data;
using Zalvivo.Grids;
using Zalvivo.Interfaces;
using Zalvivo.Sim;
using Zalvivo.UI;
using Zalvivo.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace Zalvivo.Managers
{

    [System.Serializable]
    public class LevelManager
    {
        [SerializeField]
        private Level currentLevel;
        /// <summary>
        /// Holds the text of the last JSON-loaded level and is null after a file load; it decides
        /// how a CURRENT reload rebuilds the level.
        /// </summary>
        private string levelJson;
        private Transform parent;
        /// <summary>
        /// Set only by the editor path and cleared by the other loads and by UnloadLevel. A CURRENT
        /// reload keeps it.
        /// </summary>
        public static bool playFromEditor = false;

        /// <summary>
        /// Holds the path of the last file level for CURRENT reloads, and UnloadLevel empties it.
        /// </summary>
        private string currentLevelFilePath;
        private NLevelLoading levelLoading;
        private NLevelLoaded levelLoaded;

        private CShowPanel showPausePanel;

        private Transform environment;
        private Transform tutorial;
        private GameObject curEnvironment;
        private GameObject curTutorial;

        private HzMonitor hzMonitor;

        public delegate void UpdateDelegate();
        /// <summary>
        /// OnUpdate runs at the end of each Update, after the simulator and the monitor.
        /// </summary>
        public UpdateDelegate OnUpdate;

        public LevelManager(Transform prnt)
        {
            parent = prnt;
            currentLevel = null;

            showPausePanel = new CShowPanel(null, UIPanelType.MENU_PAUSE);

            // These roots are created once and reused as parents for each level's prefabs.
            environment = GOAssembler.Create().SetName("Environment").SetParent(parent, true).transform;
            tutorial = GOAssembler.Create().SetName("Tutorial").SetParent(parent, true).transform;

            // This Ground-layer collider is created once and kept across levels.
            GOAssembler ground = GOAssembler.Create().SetName("Ground").SetParent(parent, true).SetBoxCollider(new Vector3(1000f, 0f, 1000f), new Vector3(0.5f, 0, 0.5f)).SetLayer("Ground");

            Messenger.AddListener<CLoadLevel>(OnLoadLevel);
            Messenger.AddListener<CPlayLevel>(OnPlayLevel);
            Messenger.AddListener<NLevelLoading>(OnLevelLoading);
            Messenger.AddListener<CUnloadLevel>(OnUnloadLevel);
            Messenger.AddListener<CLoadCommunityLevel>(OnLoadCommunityLevel);
            Messenger.AddListener<NSetupComplete>(OnSetupComplete);
        }

        public bool CommunityLevel
        {
            get
            {
                // A level counts as a community level while response data is held. UnloadLevel and
                // the file and editor loads clear that data.
                return communityLevelResponseData != null;
            }
        }

        public LevelResponseData communityLevelResponseData { get; private set; }

        private void OnSetupComplete(NSetupComplete msg)
        {
            simulator = msg.modules.simulator;

            GOAssembler markers = GOAssembler.Create().SetName("GridMarkers").SetParent(parent, true);
            // 32 grid markers are pooled under a new GridMarkers object.
            msg.modules.gridmanager.PoolGridMarkers(markers.transform, 32);

            ConnectionValidator.Init(simulator.Circuit);

            hzMonitor = msg.modules.hzMonitor;
        }

        public void LoadDefaults()
        {
            // Without a defaults resource, no NDefaultDataLoaded is sent.
            TextAsset json = ResourceManager.LoadData("defaults");
            if (json == null) return;

            DefaultData data = SerializationUtil.ParseJSONAsset<DefaultData>(json);

            NDefaultDataLoaded msg = new NDefaultDataLoaded();
            msg.data = data;
            Messenger.Dispatch(msg);
        }

        private void OnLevelLoading(NLevelLoading msg)
        {
            // Levels without levelData get no prefabs.
            if (msg.level.levelData != null)
            {
                LoadPrefab(msg.level.levelData.environmentPrefab, ref curEnvironment, environment);
                LoadPrefab(msg.level.levelData.tutorialPrefab, ref curTutorial, tutorial);
            }
        }

        private void LoadPrefab(string assetPath, ref GameObject owner, Transform prefabParent)
        {
            // An empty path leaves owner unchanged.
            if (string.IsNullOrEmpty(assetPath)) return;

            GameObject prefab = ResourceManager.LoadPrefab(assetPath);
            owner = GOAssembler.Instantiate(prefab).SetParent(prefabParent, true).gameObject;
        }

        private void OnUnloadLevel(CUnloadLevel msg)
        {
            UnloadLevel();
        }

        public void UnloadLevel()
        {
            // Both notices go out while the level objects still exist.
            Messenger.Dispatch(new NLevelBeforeUnloading());
            Messenger.Dispatch(new NLevelUnloading(this));

            UnityEngine.Object.Destroy(curEnvironment);
            curEnvironment = null;

            UnityEngine.Object.Destroy(curTutorial);
            curTutorial = null;

            DisposeGrid();

            communityLevelResponseData = null;

            currentLevel = null;
            playFromEditor = false;
            currentLevelFilePath = string.Empty;

            // Unused assets are released once the references above have been dropped.
            Resources.UnloadUnusedAssets();
            simulator.Dispose();
        }

        private void OnPlayLevel(CPlayLevel msg)
        {
            PlayCurrentLevel();
        }

        public void PlayCurrentLevel()
        {
            // Nothing is sent unless a level is set.
            if (currentLevel == null) return;
            NPlayLevel inmsg = new NPlayLevel();
            inmsg.level = currentLevel;
            inmsg.levelManager = this;
            Messenger.Dispatch(inmsg);
        }

        private void OnLoadLevel(CLoadLevel msg)
        {
            bool showPauseMenu = msg.showPauseMenu;
            string levelFile = msg.levelName;

            // A CURRENT reload rebuilds JSON levels from the stored text and file levels from the
            // stored path.
            if (msg.type == GenericStatus.CURRENT)
            {
                if (levelJson != null)
                {
                    // Unloaded first like every other load, keeping where the level came from.
                    var response = communityLevelResponseData;
                    bool fromEditor = playFromEditor;
                    if (IsLevelLoaded()) Messenger.Dispatch(new CUnloadLevel());
                    communityLevelResponseData = response;
                    playFromEditor = fromEditor;
                    LoadJsonLevel(levelJson, showPauseMenu);
                    return;
                }
                levelFile = currentLevelFilePath;
            }

            LoadLevelFromName(levelFile);

            // The pause panel is dispatched even when LoadLevelFromName found no file.
            if (showPauseMenu) Messenger.Dispatch(showPausePanel);
        }

        public void LoadLevelFromName(string levelFilePath)
        {
            TextAsset levelJson = ResourceManager.LoadLevel(levelFilePath);
            // A missing file returns before unloading, so the loaded level stays.
            if (levelJson == null) return;
            if (IsLevelLoaded()) Messenger.Dispatch(new CUnloadLevel());

            Level deserLevel = SerializationUtil.ParseJSONAsset<Level>(levelJson);
            // fileName comes from the path and later names the leaderboard and
            // currentLevelFilePath.
            deserLevel.fileName = levelFilePath;

            communityLevelResponseData = null;
            // Clearing levelJson makes a later CURRENT reload use the file path.
            this.levelJson = null;
            playFromEditor = false;
            Load(deserLevel, false);
        }

        private void OnLoadCommunityLevel(CLoadCommunityLevel msg)
        {
            if (IsLevelLoaded()) Messenger.Dispatch(new CUnloadLevel());

            communityLevelResponseData = msg.responseData;
            playFromEditor = false;

            LoadJsonLevel(msg.responseData.data, true);
        }

        public void LoadLevelFromEditor(string json, bool showPauseMenu = true)
        {
            if (IsLevelLoaded()) Messenger.Dispatch(new CUnloadLevel());

            communityLevelResponseData = null;
            playFromEditor = true;

            LoadJsonLevel(json, showPauseMenu);
        }

        private void LoadJsonLevel(string json, bool showPauseMenu = true)
        {
            // A null result sends the main menu panel, and levelJson keeps its previous value.
            Level deserLevel = SerializationUtil.Deserialize<Level>(json);
            if (deserLevel == null)
            {
                Messenger.Dispatch(new CShowPanel(null, UIPanelType.MENU));
                return;
            }

            // The text is stored so a CURRENT reload can rebuild this level from it.
            levelJson = json;
            Load(deserLevel, true);

            if (showPauseMenu) Messenger.Dispatch(showPausePanel);
        }

        public void Load(Level level, bool customLevel = true)
        {
            Hacks.LocalizationHacks.SetLevel(level);
            Loc.Get(level.levelData.localizedLevelName, Hacks.LocalizationHacks.LevelName);
            Loc.Get(level.levelData.localizedLevelDesc, Hacks.LocalizationHacks.LevelDescription);

            Messenger.Dispatch(new NLevelBeforeLoading());

            // Fresh message objects are made for each load, each carrying this manager and then
            // the level.
            levelLoaded = new NLevelLoaded(this);
            levelLoading = new NLevelLoading(this);

            currentLevel = level;
            currentLevel.isLoaded = true;
            currentLevelFilePath = level.fileName;

            // The simulator is reset before the grid changes and before listeners hear of the new
            // level.
            simulator.Dispose();

            // Only JSON-built levels get a grid mesh; file levels drop any existing one.
            if (customLevel)
            {
                gridGO = GridManager.CreateGridMesh(parent, level.grid);
            }
            else
            {
                DisposeGrid();
            }

            levelLoading.level = currentLevel;
            levelLoaded.level = currentLevel;

            // NLevelLoading goes out before NLevelLoaded, and this manager creates its prefabs in
            // the NLevelLoading handler.
            Messenger.Dispatch(levelLoading);

            Messenger.Dispatch(levelLoaded);
        }

        private GOAssembler gridGO;
        private Simulator simulator;

        public void Update()
        {
            // Each frame runs the simulation, then the frequency read from its circuits, then any
            // OnUpdate subscriber.
            simulator.Update();
            hzMonitor.Update();
            if (this.OnUpdate != null) OnUpdate();
        }

        private void DisposeGrid()
        {
            if (gridGO == null) return;
            gridGO.Dispose();
            gridGO = null;
        }

        public bool IsLevelLoaded()
        {
            // ReferenceEquals tests for a null reference without using any == overload on Level.
            return !object.ReferenceEquals(currentLevel, null) && currentLevel.isLoaded;
        }

        public void Dispose()
        {
            simulator.Dispose();
        }

        public Zalvivo.Grids.Grid Grid
        {
            get
            {
                return currentLevel != null ? currentLevel.grid : null;
            }
        }

        public Transform root
        {
            get
            {
                return parent;
            }
        }

        public Level CurrentLevel
        {
            get
            {
                return currentLevel;
            }
        }
    }

    public class LineData
    {
        public LineData()
        {
            // The shared counter is incremented before use, so with it at 5 a new line gets id 6.
            _id = LineManager.LINE_ID_COUNTER += 1;
        }

        public int id
        {
            get { return _id; }
        }

        private int _id;

        public List<ICircuitEntityBehaviour> producers = new List<ICircuitEntityBehaviour>();
        public List<ICircuitEntityBehaviour> consumers = new List<ICircuitEntityBehaviour>();
        public List<ICircuitEntityBehaviour> transformers = new List<ICircuitEntityBehaviour>();
        public LinkedList<ICircuitEntityBehaviour> segments = new LinkedList<ICircuitEntityBehaviour>();
    }
}
