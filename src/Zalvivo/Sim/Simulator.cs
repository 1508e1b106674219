using System.Diagnostics;
using UnityEngine;
using Zalvivo.Managers;
using Zalvivo.Sim.Elements;
using Zalvivo.Sim.Utils;

namespace Zalvivo.Sim
{
	/// <summary>
	/// Owns the circuit: analyses it after each change and runs it every frame. A circuit that
	/// failed analysis is not run again until its elements change.
	/// </summary>
	public class Simulator
	{
		private Circuit circuit;
		private CircuitMonitor circuitMonitor;
		private bool failed;

		public Simulator()
		{
			circuit = new Circuit(this);
			CircuitElement.circuit = circuit;
			FindPathInfo.Init(circuit);
			circuitMonitor = new CircuitMonitor();
		}

		public Circuit Circuit
		{
			get { return circuit; }
		}

		public CircuitMonitor CircuitMonitor
		{
			get { return circuitMonitor; }
		}

		public void Update()
		{
			// The diagnostics counter shows both times in milliseconds.
			Stopwatch watch = Stopwatch.StartNew();
			if (circuit.NeedAnalyzing)
			{
				failed = false;
				circuit.Analyze();
				TestFPSCounter.SetCircuitAnalyzeTime((float)watch.Elapsed.TotalMilliseconds);
				watch.Restart();
			}

			if (!failed)
			{
				circuit.Run(Time.deltaTime);
				TestFPSCounter.SetCircuitRunTime((float)watch.Elapsed.TotalMilliseconds);
			}
		}

		public void Dispose()
		{
			circuit.Dispose();
		}

		public void Err(string message, CircuitElement element)
		{
			D.Err(message, element != null ? element.type.ToString() : string.Empty);
			failed = true;
			circuit.Stop();
		}
	}
}
