// Simulation (jobs 5-8): a level played through the start, and circuits laid out as WireManager lays them (a plant is
// a Current and a Ground, a house a ResistorPower and a Ground, a cable's wires are Resistors) run by the Simulator.
using System;
using System.IO;
using Xunit;
using Zalvivo.Sim;
using Zalvivo.Sim.Elements;
using Zalvivo.Sim.Utils;

namespace Game.Tests
{
	// The circuit elements and the path search reach the circuit through statics: one Simulator at a time.
	[Collection("Game")]
	public class SimTests
	{
		static Current Plant(Circuit c, Point v, float output)
		{
			c.AddElement<Ground>(v + Point.one, 0, 0, 1, 1, null);
			Current plant = c.AddElement<Current>(v, 0, 0, 1, 1, null);
			plant.SetCurrentValue(output);
			return plant;
		}

		static ResistorPower House(Circuit c, Point v, float demand)
		{
			c.AddElement<Ground>(v + Point.one, 0, 0, 1, 1, null);
			ResistorPower house = c.AddElement<ResistorPower>(v, 0, 0, 1, 1, null);
			house.NominalVoltage = 0.1f;
			house.NominalPower = demand;
			return house;
		}

		static Resistor Wire(Circuit c, int x1, int x2)
		{
			return c.AddElement<Resistor>(new Point(x1, 0), new Point(x2, 0), null);
		}

		[Fact]
		public void PlayedLevelCarriesThePlantsPowerToTheHouseAndShowsItsShortage()
		{
			// First light: the plant gives 20 through two cables to a house that wants 40.
			string output = PlayerRun.Run(PlayerRun.NewSaveDir(), "wait 10", "click Node_01_01_first_light", "wait 1", "click Start",
				"wait 5", "show");
			string screen = output.Substring(output.LastIndexOf("> show"));
			string house = screen.Substring(screen.IndexOf("POWER_SHORTAGE at 23,17")).Split("(selectButton)")[0];
			Assert.Contains("progressBar: 50%", house);
			Assert.DoesNotContain("matrix", output);
		}

		[Fact]
		public void PlantFeedsTwoHousesSplitByDemandAndFollowsItsOutput()
		{
			// plant (0) - cable (3) - small house (6) - cable (9) - big house (12)
			Simulator sim = new Simulator();
			Circuit c = sim.Circuit;
			Current plant = Plant(c, new Point(0, 0), 30f);
			ResistorPower small = House(c, new Point(6, 0), 10f);
			ResistorPower big = House(c, new Point(12, 0), 20f);
			Resistor first = Wire(c, 0, 3);
			Wire(c, 3, 6);
			Wire(c, 6, 9);
			Resistor last = Wire(c, 9, 12);

			sim.Update();
			Assert.Equal(10f, small.CurrentAbs, 0.1f);
			Assert.Equal(20f, big.CurrentAbs, 0.1f);
			Assert.Equal(30f, first.CurrentAbs, 0.1f);
			Assert.Equal(20f, last.CurrentAbs, 0.1f);

			plant.SetCurrentValue(15f);
			sim.Update();
			Assert.Equal(5f, small.CurrentAbs, 0.1f);
			Assert.Equal(10f, big.CurrentAbs, 0.1f);
		}

		[Fact]
		public void GroundFillReachesLoadsListedBeforeTheirGrounds()
		{
			// plant (0,0)-(1,1) - load (0,0)-(5,0) - load (5,0)-(6,1), listed before the grounds: the first load's ends are
			// reached from ground only in the fill's second pass, so no node may be tied to ground (a leak) meanwhile.
			Simulator sim = new Simulator();
			Circuit c = sim.Circuit;
			Current plant = c.AddElement<Current>(new Point(0, 0), new Point(1, 1), null);
			plant.SetCurrentValue(10f);
			c.AddElement<ResistorPower>(new Point(5, 0), new Point(6, 1), null);
			c.AddElement<Ground>(new Point(1, 1), 0, 0, 1, 1, null);
			c.AddElement<Ground>(new Point(6, 1), 0, 0, 1, 1, null);
			ResistorPower first = c.AddElement<ResistorPower>(new Point(0, 0), new Point(5, 0), null);

			sim.Update();
			Assert.Equal(10f, first.CurrentAbs, 0.001f);
		}

		[Fact]
		public void PathSearchStopsAtItsDepth()
		{
			// plant (0) - cable (3) - cable (6) - cable (9): three steps from 0 to 9.
			Simulator sim = new Simulator();
			Circuit c = sim.Circuit;
			Plant(c, new Point(0, 0), 10f);
			Resistor first = Wire(c, 0, 3);
			Wire(c, 3, 6);
			Resistor last = Wire(c, 6, 9);
			sim.Update();

			FindPathInfo path = new FindPathInfo();
			path.Reset(FindPathType.INDUCT, null, last.GetNode(1));
			Assert.True(path.FindPath(last.GetNode(0), 1));
			path.Reset(FindPathType.INDUCT, null, last.GetNode(1));
			Assert.False(path.FindPath(first.GetNode(0), 2));
			path.Reset(FindPathType.INDUCT, null, last.GetNode(1));
			Assert.True(path.FindPath(first.GetNode(0), 3));
		}

		[Fact]
		public void BoundingBoxMovesAndWidensKeepingItsCells()
		{
			BoundingBox box = new BoundingBox(2, 3, 4, 5);
			box.Set(10, 20);
			Assert.Equal("BoundingBox {x:10, y:20, width:3, height:3}", box.ToString());
			box.Adjust(11, 21, 12, 22);
			Assert.Equal("BoundingBox {x:10, y:20, width:3, height:3}", box.ToString());
			box.Adjust(9, 21, 10, 24);
			Assert.Equal("BoundingBox {x:9, y:20, width:4, height:5}", box.ToString());
		}

		[Fact]
		public void IslandsBalanceOnTheirOwn()
		{
			Simulator sim = new Simulator();
			Circuit c = sim.Circuit;
			Plant(c, new Point(0, 0), 10f);
			ResistorPower near = House(c, new Point(6, 0), 10f);
			Wire(c, 0, 3);
			Wire(c, 3, 6);
			Plant(c, new Point(30, 0), 40f);
			ResistorPower far = House(c, new Point(33, 0), 40f);
			Wire(c, 30, 33);
			// A house on its own gets an idle source beside it (WireManager.AddDummySource).
			Point v = new Point(60, 0);
			ResistorPower alone = House(c, v, 25f);
			c.AddElement<Current>(v + Point.right, 0, 0, -1, 0, null);
			c.AddElement<Ground>(v + Point.right, 0, 0, 1, 1, null);

			sim.Update();
			Assert.Equal(3, c.GetCircuits().Count);
			Assert.Equal(10f, near.CurrentAbs, 0.1f);
			Assert.Equal(40f, far.CurrentAbs, 0.1f);
			Assert.Equal(0f, alone.CurrentAbs, 0.1f);
		}

		[Fact]
		public void CurrentSourceWithoutPathStopsTheAnalysisUntilTheCircuitChanges()
		{
			Simulator sim = new Simulator();
			Circuit c = sim.Circuit;
			Plant(c, new Point(0, 0), 10f);
			ResistorPower house = House(c, new Point(3, 0), 10f);
			Wire(c, 0, 3);
			Current stray = c.AddElement<Current>(new Point(30, 0), 0, 0, 1, 1, null);

			TextWriter console = Console.Out;
			StringWriter log = new StringWriter();
			Console.SetOut(log);
			try
			{
				sim.Update();
				sim.Update();
			}
			finally
			{
				Console.SetOut(console);
			}
			Assert.Contains("No path for current source", log.ToString());
			Assert.False(c.NeedAnalyzing);
			Assert.Equal(0f, house.CurrentAbs);

			c.RemoveElement(stray);
			sim.Update();
			Assert.Equal(10f, house.CurrentAbs, 0.1f);
		}
	}
}
