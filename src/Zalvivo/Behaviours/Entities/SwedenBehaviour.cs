/*
 * Runs an entity that can either produce or consume power. A single signed value, ProdConsValue,
 * selects the mode: it sets the definition's production or consumption percentage, retypes the
 * entity, and dispatches CToggleSwedenMode. Separate consumer and producer circuit elements are
 * held, and OnDisable clears both and sets the type back to SWEDEN. Lines, wiring points and the
 * notification anchor are set up in OnEnable, just as they are for the other circuit entities.
 */
using UnityEngine;
using SollaVik;
using System.Collections.Generic;
using Zalvivo.Interfaces;
using Zalvivo.Data;
using Zalvivo.Managers;
using Zalvivo.Sim;
using Zalvivo.Sim.Elements;
using UnityEngine.UI;

namespace Zalvivo.Behaviours.Entities
{
  [AddComponentMenu("Zalvivo/Entities/Sweden")]
  public class SwedenBehaviour : MonoBehaviour, ICircuitEntityBehaviour
  {
    private NConsumptionChanged consumptionChanged;

    [SerializeField]
    private SwedenDefinition _data;

    public ValueTension ConsumptionTension { get; private set; }

    private void NotifyConsumptionChanged()
    {
      consumptionChanged.consumption = _data.Consumption;
      Messenger.Dispatch(consumptionChanged);
    }

    private void OnEnable()
    {
      // Each reference is created only when null, so enabling the entity again keeps its existing
      // lists, wires and connections.
      if (consumptionChanged == null)
        consumptionChanged = new NConsumptionChanged();

      if (Connections == null)
        Connections = new List<ICircuitEntityBehaviour>(4);

      if (NotificationAnchor == null)
        NotificationAnchor = transform.Find("IconPoint");

      // Initialize the list of lines.
      if (_lines == null)
        _lines = new List<LineData>(4) { null, null, null, null };

      if (WireHolder == null)
        WireHolder = transform.Find("Powerlines");
      if (WirePoints == null)
      {
        // Slots 0 to 3 hold the north, east, south and west points; a missing child leaves its
        // slot null.
        WirePoints = new List<Transform>(4) { null, null, null, null };
        int childCount = WireHolder.childCount;
        for (int i = 0; i < childCount; ++i)
        {
          Transform child = WireHolder.GetChild(i);
          switch (child.name)
          {
            case "Powerline_point_N":
              WirePoints[0] = child;
              break;
            case "Powerline_point_E":
              WirePoints[1] = child;
              break;
            case "Powerline_point_S":
              WirePoints[2] = child;
              break;
            case "Powerline_point_W":
              WirePoints[3] = child;
              break;
          }
        }
      }

      // A fresh tension value is created on every enable.
      ConsumptionTension = new ValueTension();

      if (Wires == null)
        Wires = new List<GameObject>(12);
    }

    public void OnDisable()
    {
      // Both circuit elements are dropped and the type is set back to plain SWEDEN, so Power then
      // reports 0.
      CircuitElmCons = null;
      CircuitElmProd = null;
      Data.Type = EntityType.SWEDEN; // Reset entity to state of clean produces.
    }

    public void Placed() { }
    public void Lifted() { }

    #region Implementation of IGameEntityBehaviour
    IGameEntityDefinition IGameEntityBehaviour.Data { get { return Data; } }
    ICircuitEntityDefinition ICircuitEntityBehaviour.Data { get { return Data; } }
    public PowerVizItem vizItem { get; set; }
    public Transform WireHolder { get; private set; }
    public List<Transform> WirePoints { get; private set; }
    public List<GameObject> Wires { get; set; }
    public List<ICircuitEntityBehaviour> Connections { get; private set; }
    public Transform NotificationAnchor { get; private set; }
    public NotificationWindow Notification { get; set; }
    public DummyGround Ground { get; set; }
    Transform IGameEntityBehaviour.transform { get { return transform; } }
    GameObject IGameEntityBehaviour.gameObject { get { return gameObject; } }
    public bool isConnected { get; set; }
    public bool isDisrupted { get; set; }
    #endregion

    #region Implementation of ICircuitEntityBehaviour
    public ResistorPower CircuitElmCons { get; set; }
    public Current CircuitElmProd { get; set; }
    public ModuleRefs Modules { get; set; }
    /// <summary>
    /// Returns null through this interface; callers reach the circuit elements through
    /// CircuitElmCons and CircuitElmProd.
    /// </summary>
    CircuitElement ICircuitEntityBehaviour.CircuitElement { get { return null; } }

    public float ProdConsValue
    {
      get
      {
        float prodPercentage = Data.ProductionPercentage;
        float consPercentage = Data.ConsumptionPercentage;

        // Production wins when both percentages are set; a consumption of 0.3 with no production
        // reads as -0.3.
        if (prodPercentage > 0f)
          return prodPercentage;
        if (consPercentage > 0f)
          return -consPercentage;
        return 0f;
      }
      set
      {
        // A value of 0.4 sets production to 0.4 and consumption to 0; a value of -0.3 sets
        // production to 0 and consumption to 0.3.
        Data.ProductionPercentage = value > 0f ? value : 0f;
        Data.ConsumptionPercentage = value < 0f ? -value : 0f;

        CToggleSwedenMode message;
        // Only a nonzero value changes the type and sends a message; 0 clears both percentages but
        // leaves the type and sends nothing.
        if (value > 0f)
        {
          Data.Type = EntityType.PRODUCER | EntityType.SWEDEN;
          message = new CToggleSwedenMode();
          message.entity = this;
          message.producerEnabled = true;
          Messenger.Dispatch(message);
        }
        if (value < 0f)
        {
          Data.Type = EntityType.CONSUMER | EntityType.SWEDEN;
          message = new CToggleSwedenMode();
          message.entity = this;
          message.producerEnabled = false;
          Messenger.Dispatch(message);
        }
      }
    }

    public SwedenDefinition Data
    {
      get { return _data; }
      set
      {
        // Only consumption changes are subscribed, so production changes here raise no
        // notification.
        if (_data != null)
          _data.OnConsumptionChanged -= NotifyConsumptionChanged;

        _data = value;
        _data.Owner = this;
        _data.OnConsumptionChanged += NotifyConsumptionChanged;
      }
    }

    public float Hz
    {
      get
      {
        float production = Data.ProductionPercentage;

        CircuitData circuit = Modules.simulator.CircuitMonitor.GetCircuit(this);
        // Same rule as a power plant: with no circuit or no consumers, the result is maxHz while
        // producing or 100 when idle; otherwise it is the circuit's Hz or 0.
        if (circuit == null || circuit.consumers == 0)
          return production != 0f ? HzMonitor.maxHz : 100f;

        return production != 0f ? circuit.Hz : 0f;
      }
    }

    public float ActualConsumption
    {
      // Zero when off; otherwise the consuming element's absolute current, capped at the
      // configured consumption.
      get { return !Data.On ? 0f : Mathf.Min(CircuitElmCons.CurrentAbs, Data.Consumption); }
    }
    public float Power
    {
      get { return CircuitElmProd == null ? 0f : CircuitElmProd.Power * 100f; }
    }
    #endregion

    private List<LineData> _lines;

    public int LineCount { get { return _lines.Count; } }

    public LineData GetLine(int n)
    {
      return _lines.Count > n ? _lines[n] : null;
    }

    public void SetLine(int n, LineData value)
    {
      // Inserts only while fewer than four entries exist; after OnEnable's four null slots, a call
      // replaces a slot in place.
      if (_lines.Count < 4)
        _lines.Insert(n, value);
      else
        _lines[n] = value;
    }

    public void ClearLine(int n) { if (_lines.Count > n) _lines[n] = null; }
  }
}
