/*
 * Cable entity in the circuit that wraps a list of Resistor elements and exposes their averaged
 * electrical readings, alongside its wire anchor transforms, connections and a single line slot.
 * OnEnable looks up child transforms by name and caches them. OnDisable clears the ready flag and
 * the resistor list, so resistors have to be added again after each enable. Assigning Data also
 * sets the definition's owner to this cable. Through the interface, the first resistor serves as
 * the circuit element, so the list must be non-empty whenever that is read.
 */
using System;
using System.Collections.Generic;
using Zalvivo.Data;
using Zalvivo.Sim.Elements;
using UnityEngine;
using Zalvivo.Interfaces;
using Zalvivo.Managers;
using SollaVik;

namespace Zalvivo.Behaviours.Entities
{
    [Serializable]
    public class CableBehaviour : MonoBehaviour,
                                  ICircuitEntityBehaviour
    {
        /// <summary>
        /// The capacity of 4 only presizes the list; more connections can still be added.
        /// </summary>
        private List<ICircuitEntityBehaviour> _connections = new List<ICircuitEntityBehaviour>(4);
        private List<GameObject> _wires = new List<GameObject>();

        [SerializeField]
        private CableDefinition _data;
        private Transform _notificationAnchor;
        private Transform _wireHolder;
        private List<Transform> _wirePoints;
        private LineData _line;

        /// <summary>
        /// Recreated with capacity 4 in Awake and emptied in OnDisable.
        /// </summary>
        public List<Resistor> resistors;

        public Action<CableBehaviour> OnDrawWires;
        
        public bool isReady = false;

        void Awake()
        {
            resistors = new List<Resistor>(4);
        }

        public void Placed()
        {
        }
        public void Lifted()
        {
        }

        void OnEnable()
        {
            if(_notificationAnchor == null) {
                // Looked up only while unset, so a found IconPoint child is kept across later
                // enables; if it is missing, Find returns null and the lookup runs again on the
                // next enable.
                _notificationAnchor = transform.Find("IconPoint");
            }

            if(_wireHolder == null) {
                _wireHolder = transform.Find("Powerlines");
            }

            // The slots are fixed: 0 for the E point, 1 for M, 2 for W. A slot stays null when no
            // child has that name, and children with other names are ignored.
            if(_wirePoints == null) {
                _wirePoints = new List<Transform>();

                // Create 3 dummy directions. These will be written over.
                for(int n = 0; n < 3; n++) {
                    _wirePoints.Add(null);
                }

                // This reads WireHolder, so the Powerlines lookup above must run first.
                int wpChildCount = WireHolder.childCount;
                for(int n = 0; n < wpChildCount; n++) {
                    Transform wp = WireHolder.GetChild(n);
                    switch(wp.name) {
                    case "Powerline_point_E":
                        _wirePoints[0] = wp;
                        break;
                    case "Powerline_point_M":
                        _wirePoints[1] = wp;
                        break;
                    case "Powerline_point_W":
                        _wirePoints[2] = wp;
                        break;
                    }
                }
            }            
        }

        void OnDisable()
        {
            // Disabling marks the cable as not ready and drops its resistors, so elements from an
            // earlier enable are not averaged afterwards.
            isReady = false;
            resistors.Clear();
        }        

        /// <summary>
        /// Mean absolute current over non-null resistors; for example, readings 2 and 4 plus one
        /// null entry give 3, and an empty list gives 0.
        /// </summary>
        public float Current {
            get {
                float value = 0;
                int valueCount = 0;

                int count = resistors.Count;
                for(int i = 0; i < count; i++) {
                    Resistor r = resistors[i];
                    if(r != null) {
                        value += r.CurrentAbs;
                        valueCount++;
                    }
                }

                // Calculate average.
                return valueCount != 0 ? value / valueCount : 0;
            }
        }

        /// <summary>
        /// Averaged in the same way as Current, but over the absolute voltage differences.
        /// </summary>
        public float Vd {
            get {
                float value = 0;
                int valueCount = 0;

                int count = resistors.Count;
                for(int i = 0; i < count; i++) {
                    Resistor r = resistors[i];
                    if(r != null) {
                        value += r.VoltageDiffAbs;
                        valueCount++;
                    }
                }

                // Calculate average.
                return valueCount != 0 ? value / valueCount : 0;
            }
        }

        /// <summary>
        /// Mean of Power over non-null resistors, or 0 when there are none.
        /// </summary>
        public float Power {
            get {
                float value = 0;
                int valueCount = 0;

                int count = resistors.Count;
                for(int i = 0; i < count; i++) {
                    Resistor r = resistors[i];
                    if(r != null) {
                        value += r.Power;
                        valueCount++;
                    }
                }

                // Calculate average.
                return valueCount != 0 ? value / valueCount : 0;
            }
        }

        /// <summary>
        /// Sums every entry and divides by the number of entries read; with no resistors it returns
        /// 0.
        /// </summary>
        public float Resistance {
            get {
                float value = 0;
                int valueCount = 0;

                int count = resistors.Count;
                for(int i = 0; i < count; i++) {
                    value += resistors[i].Resistance;
                    valueCount++;
                }

                // Calculate average.
                return valueCount != 0 ? value / valueCount : 0;
            }
        }

        public ModuleRefs Modules {
            get;
            set;
        }

        public NotificationWindow Notification {
            get;
            set;
        }

        public ValueTension LoadTension {
            get;
            set;
        }

        public DummyGround Ground {
            get;
            set;
        }

        public bool isConnected {
            get;
            set;
        }

        public bool isDisrupted {
            get;
            set;
        }

        public PowerVizItem vizItem {
            get;
            set;
        }

        public float tension {
            get {
                // Converted from ValueTension each time this is read.
                return LoadTension;
            }
        }

        IGameEntityDefinition IGameEntityBehaviour.Data {
            get { return Data; }
        }

        ICircuitEntityDefinition ICircuitEntityBehaviour.Data {
            get { return Data; }
        }

        CircuitElement ICircuitEntityBehaviour.CircuitElement {
            // Requires at least one resistor; after OnDisable has cleared the list, this indexer
            // throws.
            get { return resistors[0]; }
        }

        public List<ICircuitEntityBehaviour> Connections {
            get { return _connections; }
        }

        public CableDefinition Data {
            get { return _data; }
            // Setting Data also writes this cable as the definition's Owner, so the assigned value
            // must be non-null.
            set {
                _data = value;
                _data.Owner = this;
            }
        }

        public Transform NotificationAnchor {
            get { return _notificationAnchor; }
        }

        /// <summary>
        /// A cable has a single line, so only index 0 is stored; for any other index GetLine
        /// returns null, and SetLine and ClearLine do nothing.
        /// </summary>
        public int LineCount {
            get { return 1; }
        }

        public LineData GetLine(int n)
        {
            return (n == 0) ? _line : null;
        }

        public void SetLine(int n, LineData value)
        {
            if(n == 0) {
                _line = value;
            }
        }

        public void ClearLine(int n)
        {
            if(n == 0) _line = null;
        }

        public Transform WireHolder {
            get { return _wireHolder; }
        }

        public List<Transform> WirePoints {
            get { return _wirePoints; }
        }

        /// <summary>
        /// Unlike the other lists, this one can be replaced entirely through the setter.
        /// </summary>
        public List<GameObject> Wires {
            get { return _wires; }
            set { _wires = value; }
        }

        /// <summary>
        /// These explicit implementations route the interface's transform and gameObject to the
        /// component's own.
        /// </summary>
        Transform IGameEntityBehaviour.transform {
            get { return transform; }
        }

        GameObject IGameEntityBehaviour.gameObject {
            get { return gameObject; }
        }
    }
}
