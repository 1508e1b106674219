// Simulation (jobs 5-8): a level played through the start, and circuits laid out as WireManager lays them (a plant is
// a Current and a Ground, a house a ResistorPower and a Ground, a cable's wires are Resistors) run by the Simulator.
using System;
using System.IO;
using Xunit;
using Zalvivo.Sim;
using Zalvivo.Sim.Elements;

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
