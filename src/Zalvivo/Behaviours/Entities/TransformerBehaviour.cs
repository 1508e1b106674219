/*
 * Unity component for a transformer entity on the grid. It holds the transformer's definition,
 * four line slots, four wire points indexed north, east, south and west as 0 to 3, and the
 * resistors registered for it. The first resistor serves as its circuit element. OnEnable finds
 * the child anchors and builds the slot lists once, keeping them across disable and enable, while
 * the resistor list is rebuilt each time.
 */
using Zalvivo.Data;
using Zalvivo.Grids;
using Zalvivo.Interfaces;
using Zalvivo.Managers;
using Zalvivo.Sim.Elements;
using System.Collections.Generic;
using UnityEngine;

namespace Zalvivo.Behaviours.Entities
{
	public class TransformerBehaviour : MonoBehaviour, ICircuitEntityBehaviour
	{
		[SerializeField]
		private TransformerDefinition _data;

		private List<Resistor> resistors;

		public ModuleRefs Modules { get; set; }
		public DummyGround Ground { get; set; }
		public NotificationWindow Notification { get; set; }

		public bool isConnected { get; set; }
		public bool isDisrupted { get; set; }

		public LineData Line { get; set; }
		public PowerVizItem vizItem { get; set; }

		public Transform WireHolder { get; private set; }
		public Transform NotificationAnchor { get; private set; }

		public List<Transform> WirePoints { get; private set; }

		public List<GameObject> Wires { get; set; }

		/// <summary>
		/// Counts slots including null ones, so it is 4 after OnEnable rather than the number of
		/// lines set.
		/// </summary>
		public int LineCount => _lines.Count;

		private List<LineData> _lines;
		public LineData GetLine(int n)
		{
			return _lines.Count > n ? _lines[n] : null;
		}

		public void SetLine(int n, LineData value)
		{
			// Inserts while fewer than four slots exist and replaces otherwise. After OnEnable the
			// list already holds four nulls, so SetLine(2, x) overwrites slot 2.
			if (_lines.Count < 4)
			{
				_lines.Insert(n, value);
				return;
			}

			_lines[n] = value;
		}

		public void ClearLine(int n)
		{
			if (_lines.Count <= n)
				return;

			// Nulls the slot instead of removing it, so later indices don't shift. An index past
			// the end is ignored.
			_lines[n] = null;
		}

		CircuitElement ICircuitEntityBehaviour.CircuitElement => resistors.Count > 0 ? resistors[0] : null;
		public Resistor CircuitElement => resistors.Count > 0 ? resistors[0] : null;

		ICircuitEntityDefinition ICircuitEntityBehaviour.Data => this.Data;
		IGameEntityDefinition IGameEntityBehaviour.Data => this.Data;

		private List<ICircuitEntityBehaviour> _connections = new List<ICircuitEntityBehaviour>(4);
		public List<ICircuitEntityBehaviour> Connections => _connections;
		public TransformerDefinition Data { get { return _data; } set { _data = value; _data.Owner = this; }}

		Transform IGameEntityBehaviour.transform => transform;
		GameObject IGameEntityBehaviour.gameObject => gameObject;

		void OnEnable()
		{
			resistors = new List<Resistor>(4);
			if (this.NotificationAnchor == null)
			{
				// Get the parent anchor object
				NotificationAnchor = this.transform.Find("IconPoint");
			}

			Wires = new List<GameObject>();
			_lines = _lines ?? new List<LineData>(4) { null, null, null, null };

			if (this.WireHolder == null)
			{
				// Get the wire holder and wire connection object
				WireHolder = transform.Find("Powerlines");
			}

			if (this.WirePoints != null)
				return;

			// Get the wire holder and wire connection object
			WirePoints = new List<Transform>(4) { null, null, null, null };
			// Needs a child named Powerlines; if Find returned null, reading childCount throws.
			var children = WireHolder.childCount;
			for (int i = 0; i < children; ++i)
			{
				var physicalPoint = WireHolder.GetChild(i);
				// Children with other names are skipped, and a point with no matching child stays
				// null.
				switch (physicalPoint.name)
				{
					case "Powerline_point_N":
						WirePoints[0] = physicalPoint;
						break;

					case "Powerline_point_E":
						WirePoints[1] = physicalPoint;
						break;

					case "Powerline_point_S":
						WirePoints[2] = physicalPoint;
						break;

					case "Powerline_point_W":
						WirePoints[3] = physicalPoint;
						break;
				}
			}
		}

		public void Placed()
		{
		}

		public void Lifted()
		{
		}

		public void OnDisable()
		{
			this.resistors.Clear();
		}

		public void AddResistor(Resistor r)
		{
			resistors.Add(r);
		}

		public void RemoveResistor(Resistor r)
		{
			resistors.Remove(r);
		}
	}
}
