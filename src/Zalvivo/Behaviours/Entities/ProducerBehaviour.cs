/*
 * Runs a power plant entity. It binds a ProducerDefinition, exposes a current source and wiring
 * points, and reports power and frequency. OnEnable finds the Powerlines, Audio and IconPoint
 * children. Start loads the window materials, and Placed gathers the window renderers. Update then
 * switches all windows lit or dark as production turns on or off. Production changes on the
 * definition are sent on through a reused NProductionChanged message.
 */
using System.Collections.Generic;
using UnityEngine;

using Zalvivo.Data;
using Zalvivo.Interfaces;
using Zalvivo.Managers;
using Zalvivo.Sim;
using Zalvivo.Sim.Elements;

using SollaVik;
using UnityEngine.UI;

namespace Zalvivo.Behaviours.Entities
{

  [System.Serializable]
  [AddComponentMenu("Zalvivo/Entities/Power plant")]
  public class ProducerBehaviour : MonoBehaviour, ICircuitEntityBehaviour, IProducer
  {
    #region Implementation of ICircuitEntityBehaviour

    public ModuleRefs Modules { get; set; }
    IGameEntityDefinition IGameEntityBehaviour.Data { get { return Data; } }
    ICircuitEntityDefinition ICircuitEntityBehaviour.Data { get { return Data; } }
    public ValueTension ProductionTension { get; set; }
    public bool isConnected { get; set; }
    public bool isDisrupted { get; set; }
    public DummyGround Ground { get; set; }
    public PowerVizItem vizItem { get; set; }
    public Transform NotificationAnchor { get { return _notificationAnchor; } }
    CircuitElement ICircuitEntityBehaviour.CircuitElement { get { return CircuitElement; } }
    Transform IGameEntityBehaviour.transform { get { return transform; } }
    GameObject IGameEntityBehaviour.gameObject { get { return gameObject; } }

    public bool _hasWindows = false;

    private NProductionChanged productionChanged = new NProductionChanged();
    /// <summary>
    /// Holds the production last applied to the windows, so materials are reassigned only when
    /// production changes; Placed seeds it.
    /// </summary>
    public float _producerTension = 0f; // Used to compare new production tension against old production tension.
    private Current currentSource;
    private List<Renderer> _windowList = new List<Renderer>();
    [SerializeField]
    private ProducerDefinition _data;

    private Material _lightsOnMaterial;
    private Material _lightsOffMaterial;
    #endregion

    #region Implement IProducer
    public ProducerDefinition Data
    {
      get { return _data; }
      set
      {
        if (_data != null)
          _data.OnProductionChanged -= NotifyProductionChanged;

        _data = value;
        _data.Owner = this;
        _data.OnProductionChanged += NotifyProductionChanged;
      }
    }

    public float Power
    {
      // Scales the source's power by 100, and gives 0 before a current source is assigned.
      get { return currentSource != null ? currentSource.Power * 100f : 0f; }
    }
    
    public float Hz
    {
      get
      {
        float percentage = Data.ProductionPercentage;

        CircuitData circuit = Modules.simulator.CircuitMonitor.GetCircuit(this);
        // On a missing circuit or one with no consumers, a producing plant reports HzMonitor.maxHz
        // and an idle one reports 100.
        if (circuit == null || circuit.consumers == 0)
          return percentage != 0f ? HzMonitor.maxHz : 100f;

        // On a loaded circuit, a producing plant reports the circuit's Hz and an idle one reports
        // 0.
        return percentage != 0f ? circuit.Hz : 0f;
      }
    }
    public Current CircuitElement
    {
      get { return currentSource; }
      set { currentSource = value; }
    }
    public NotificationWindow Notification { get; set; }

    private List<ICircuitEntityBehaviour> _connections = new List<ICircuitEntityBehaviour>(4);
    public List<ICircuitEntityBehaviour> Connections { get { return _connections; } }
    
    private List<LineData> _lines;

    public int LineCount { get { return _lines.Count; } }

    public LineData GetLine(int n)
    {
      return _lines.Count > n ? _lines[n] : null;
    }

    public void SetLine(int n, LineData value)
    {
      // Inserts only while fewer than four entries exist; OnEnable fills four null slots, so later
      // calls replace a slot in place.
      if (_lines.Count < 4)
        _lines.Insert(n, value);
      else
        _lines[n] = value;
    }

    public void ClearLine(int n) { if (_lines.Count > n) _lines[n] = null; }
    
    private Transform _wireHolder;
    public Transform WireHolder { get { return _wireHolder; } }
    private Transform _audioHolder;
    public Transform AudioHolder { get { return _audioHolder; } }
    private List<Transform> _wirePoints;
    public List<Transform> WirePoints { get { return _wirePoints; } }
    private Transform _notificationAnchor;
    private List<GameObject> _wires = new List<GameObject>();
    public List<GameObject> Wires { get { return _wires; } set { _wires = value; } }
    #endregion

    void OnEnable()
    {
      // Load messages.
      productionChanged.entity = this;

      // Get references to transforms.
      if (_wireHolder == null)
        _wireHolder = transform.Find("Powerlines");
      // Wire points are looked up only on the first enable; slots 0 to 3 hold the north, east,
      // south and west points, and any missing one stays null.
      if (_wirePoints == null)
      {
        _wirePoints = new List<Transform>() { null, null, null, null };
        int childCount = _wireHolder.childCount;
        for (int i = 0; i < childCount; ++i)
        {
          Transform child = _wireHolder.GetChild(i);
          switch (child.name)
          {
            case "Powerline_point_N":
              _wirePoints[0] = child;
              break;
            case "Powerline_point_E":
              _wirePoints[1] = child;
              break;
            case "Powerline_point_S":
              _wirePoints[2] = child;
              break;
            case "Powerline_point_W":
              _wirePoints[3] = child;
              break;
          }
        }
      }
      if (_audioHolder == null)
        _audioHolder = transform.Find("Audio");

      // Initialize the list of lines.
      if (_lines == null)
        _lines = new List<LineData>() { null, null, null, null };
      
      if (_notificationAnchor == null)
        _notificationAnchor = transform.Find("IconPoint");
    }

    void Start()
    {
      _lightsOnMaterial = ResourceManager.LoadMaterial("WindowsLit");
      _lightsOffMaterial = ResourceManager.LoadMaterial("WindowsDark");
    }

    void Update()
    {
      if (_hasWindows)
        AdjustNumberOfLights();
    }

    public void Placed()
    {
      // Seeding the cache here means the current production is treated as already shown, so
      // windows change only on a later change.
      _producerTension = _data.Production;
      Transform windowObject = transform.Find("Windows");
      if (windowObject == null)
      {
        return;
      }

      _hasWindows = true;

      // Renderers are appended on each call that finds a Windows child.
      Renderer[] windowsFound = windowObject.gameObject.GetComponentsInChildren<Renderer>();
      foreach (Renderer r in windowsFound)
      {
        _windowList.Add(r);
      }
    }

    public void Lifted()
    {
      _hasWindows = false;
    }

    void NotifyProductionChanged()
    {
      // Sends both the percentage and the absolute production in the same reused message.
      productionChanged.percentage = _data.ProductionPercentage;
      productionChanged.production = _data.Production;
      Messenger.Dispatch(productionChanged);
    }

    private void AdjustNumberOfLights()
    {
      // If production goes from 0 to 50, the cache becomes 50 and every window gets the lit
      // material; a return to 0 darkens them all, so lights are all or nothing.
      if (_producerTension != _data.Production)
      {
        _producerTension = _data.Production;
        if (_producerTension > 0f)
        {
          foreach (Renderer r in _windowList)
          {
            r.material = _lightsOnMaterial;
          }
        }
        else
        {
          foreach (Renderer r in _windowList)
          {
            r.material = _lightsOffMaterial;
          }
        }
      }
    }
  }
}
