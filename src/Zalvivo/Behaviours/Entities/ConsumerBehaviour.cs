/*
 * Runs a power-consuming entity. It binds a ConsumerDefinition, exposes the circuit resistor and
 * wiring points, and lights a share of its window renderers that follows how much of its demand is
 * met. OnEnable builds the lists and finds the Audio, IconPoint and Powerlines children, Start
 * loads the window materials, and Placed gathers the renderers. Update then keeps the lit count in
 * step each frame. Consumption changes on the definition are sent on through Messenger.
 */
using System.Collections.Generic;
using UnityEngine;

using Zalvivo.Data;
using Zalvivo.Interfaces;
using Zalvivo.Managers;
using Zalvivo.Sim;
using Zalvivo.Sim.Elements;

using SollaVik;

namespace Zalvivo.Behaviours.Entities
{

  [System.Serializable]
  [AddComponentMenu("Zalvivo/Entities/Consumer")]
  public class ConsumerBehaviour : MonoBehaviour, ICircuitEntityBehaviour, IConsumer
  {
    /// <summary>
    /// Assigned from outside through CircuitElement; ActualConsumption reads its absolute current
    /// whenever Data.On is true.
    /// </summary>
    private ResistorPower resistor;

    public ModuleRefs Modules { get; set; }
    public ValueTension ConsumptionTension { get; set; }
    public bool isConnected { get; set; }
    public bool isDisrupted { get; set; }
    public PowerVizItem vizItem { get; set; }
    public NotificationWindow Notification { get; set; }
    public DummyGround Ground { get; set; }

    private NConsumptionChanged consumptionChanged;
    private Material matLightsOn;
    private Material matLightsOff;

    /// <summary>
    /// Placed adds each renderer to windows and windowsDark; TurnOnLight and TurnOffLight then move
    /// renderers between windowsDark and windowsLit.
    /// </summary>
    [SerializeField]
    private List<Renderer> windows;
    [SerializeField]
    private List<Renderer> windowsLit;
    [SerializeField]
    private List<Renderer> windowsDark;
    private bool hasWindows = false;

    [SerializeField]
    private ConsumerDefinition _data;
    public ConsumerDefinition Data
    {
      get { return _data; }
      // Unhooks the previous definition's event first, so a replaced definition no longer triggers
      // this behaviour's notifications.
      set
      {
        if (_data != null)
          _data.OnConsumptionChanged -= NotifyConsumptionChanged;

        _data = value;
        _data.Owner = this;
        _data.OnConsumptionChanged += NotifyConsumptionChanged;
      }
    }

    public float ActualConsumption
    {
      // Zero while the definition is off; otherwise the absolute current, capped at the configured
      // consumption, so a current of 7 with Consumption 5 gives 5.
      get { return !Data.On ? 0f : Mathf.Min(resistor.CurrentAbs, Data.Consumption); }
    }

    public ResistorPower CircuitElement
    {
      get { return resistor; }
      set { resistor = value; }
    }

    private List<ICircuitEntityBehaviour> _connections;
    public List<ICircuitEntityBehaviour> Connections { get { return _connections; } }

    private List<LineData> _lines;
    private Transform _wireHolder;
    public Transform WireHolder { get { return _wireHolder; } }
    private Transform _notificationAnchor;
    public Transform NotificationAnchor { get { return _notificationAnchor; } }
    private Transform _audioHolder;
    public Transform AudioHolder { get { return _audioHolder; } }
    private List<Transform> _wirePoints;
    public List<Transform> WirePoints { get { return _wirePoints; } }
    private List<GameObject> _wires;
    public List<GameObject> Wires { get { return _wires; } set { _wires = value; } }

    public int LineCount { get { return _lines.Count; } }

    public LineData GetLine(int n)
    {
      // Returns null both for an empty slot and for an index at or past the end of the list.
      return _lines.Count > n ? _lines[n] : null;
    }

    public void SetLine(int n, LineData value)
    {
      // Inserts only while fewer than four entries exist, shifting later ones up; OnEnable fills
      // four null slots, so after that the slot is replaced in place.
      if (_lines.Count < 4)
        _lines.Insert(n, value);
      else
        _lines[n] = value;
    }

    /// <summary>
    /// Empties a slot without shrinking the list, so the four direction indices stay stable.
    /// </summary>
    public void ClearLine(int n) { if (_lines.Count > n) _lines[n] = null; }

    void OnEnable()
    {
      // Load messages.
      consumptionChanged = new NConsumptionChanged();

      // Initialize lists.
      hasWindows = false;
      // These lists are rebuilt on every enable and drop any renderers gathered earlier, so
      // hasWindows is reset along with them.
      windows = new List<Renderer>(20);
      windowsDark = new List<Renderer>(20);
      windowsLit = new List<Renderer>(20);
      _wires = new List<GameObject>(20);
      _connections = new List<ICircuitEntityBehaviour>(4);

      ConsumptionTension = new ValueTension();

      // One message object is reused for every dispatch; only its consumption field changes
      // between sends.
      consumptionChanged.entity = this;

      // Get references to transforms.
      if (_audioHolder == null)
        _audioHolder = transform.Find("Audio");
      if (_notificationAnchor == null)
        _notificationAnchor = transform.Find("IconPoint");
      if (_wireHolder == null)
        _wireHolder = transform.Find("Powerlines");

      // Initialize the list of lines.
      if (_lines == null)
        _lines = new List<LineData>(4) { null, null, null, null };

      if (_wirePoints == null)
      {
        _wirePoints = new List<Transform>();
        for (int i = 0; i < 4; ++i)
          _wirePoints.Add(null);
      }

      // Children named for north, east, south and west fill slots 0 to 3; other children are
      // ignored, and a slot with no matching point stays null.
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

    void Start()
    {
      matLightsOn = ResourceManager.LoadMaterial("WindowsLit");
      matLightsOff = ResourceManager.LoadMaterial("WindowsDark");
    }

    void NotifyConsumptionChanged()
    {
      consumptionChanged.consumption = _data.Consumption;
      Messenger.Dispatch(consumptionChanged);
    }

    public void Placed()
    {
      // This function is called twice.
      // To prevent issues with duplicated elements in the windows list, bail out if we have windows.
      if (hasWindows)
        return;

      Transform windowObject = transform.Find("Windows");
      if (windowObject == null)
      {
        D.Log("No window object found in consumer: " + name + ". Skipping.");
        return;
      }

      hasWindows = true;

      // Every renderer under the Windows child starts dark; Update then lights them as demand is
      // met.
      Renderer[] windowsFound = windowObject.gameObject.GetComponentsInChildren<Renderer>();
      foreach (Renderer r in windowsFound)
      {
        windows.Add(r);
        windowsDark.Add(r);
      }
    }

    public void Lifted()
    {
      hasWindows = false;
    }

    void Update()
    {
      if (hasWindows)
        AdjustNumberOfLights();
    }

    private void AdjustNumberOfLights()
    {
      // With ActualConsumption 3, Consumption 5 and a tension of 0, percentage is 0.6, so ten
      // windows give floor(6) = 6 lit.
      float percentage = ActualConsumption / (Data.Consumption - ConsumptionTension);

      int litWindows = Mathf.FloorToInt(percentage * windows.Count);

      // If we don't have the amount of lit windows we want, adjust accordingly.
      if (windowsLit.Count < litWindows)
      {
        // Lights one window per pass and sends one NHouseWindowUpdated for each window, all with
        // the same percentage; the windows.Count cap ends the loop once every window is lit, even
        // when percentage exceeds 1.
        while (windowsLit.Count < litWindows && windowsLit.Count < windows.Count)
        {
          TurnOnLight();
          var message = new NHouseWindowUpdated();
          message.entity = this;
          message.percentage = percentage;
          message.status = GenericStatus.ON;
          Messenger.Dispatch(message);
        }
      }
      else if (windowsLit.Count > litWindows)
      {
        while (windowsLit.Count > litWindows && windowsLit.Count > 0)
        {
          TurnOffLight();
          var message = new NHouseWindowUpdated();
          message.entity = this;
          message.percentage = percentage;
          message.status = GenericStatus.OFF;
          Messenger.Dispatch(message);
        }
      }
    }

    private void TurnOffLight()
    {
      if (windowsLit.Count == 0)
        return;

      // Takes lit windows from the front and appends them to the dark list, so the window lit
      // earliest goes dark first.
      Renderer r = windowsLit[0];
      r.sharedMaterial = matLightsOff;
      windowsDark.Add(r);
      windowsLit.RemoveAt(0);
    }

    private void TurnOnLight()
    {
      if (windowsDark.Count == 0)
        return;

      Renderer r = windowsDark[0];
      r.sharedMaterial = matLightsOn;
      windowsLit.Add(r);
      windowsDark.RemoveAt(0);
    }

    #region Implementation of IGameEntityBehaviour
    IGameEntityDefinition IGameEntityBehaviour.Data { get { return Data; } }
    ICircuitEntityDefinition ICircuitEntityBehaviour.Data { get { return Data; } }
    CircuitElement ICircuitEntityBehaviour.CircuitElement { get { return CircuitElement; } }
    Transform IGameEntityBehaviour.transform { get { return transform; } }
    GameObject IGameEntityBehaviour.gameObject { get { return gameObject; } }
    #endregion
  }
}
