// The grid through the start (jobs 7 and 8): a cable too small for its load breaks and a reconnection clears it; the
// interconnector on 02_01_border turns from feeding the grid to drawing from it when its timeline event fires.
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static Game.Tests.PlayerRun;

namespace Game.Tests
{
	public class GridTests
	{
		[Fact]
		public void SmallLinesCarryingTooMuchBreakAndReconnectingWithLessOutputHolds()
		{
			// First light: the plant raised to 40 and the large lines swapped for small ones (capacity 35).
			var output = PlayerRun.Run(PlayerRun.NewSaveDir(), new[] { "wait 6", "click Node_01_01_first_light", "wait 1", "click Start", "wait 1",
				"cell 22 17", "wait 1", "click BtnDelete", "wait 1", "click BtnDelete", "wait 1", "cell 20 17", "wait 1", "drag 100 960 100 1120", "wait 1", "click BtnSmall" }
				.Concat(Cells("21 17", "22 17", "23 17")).Concat(new[] { "wait 0.5", "show", "wait 5", "show",
				"cell 20 17", "wait 1", "drag 100 960 100 880", "wait 1", "cell 21 17", "wait 5", "show" }).ToArray());
			var s = Screens(output);
			Assert.Contains("hintText: Power lines are overloaded", s[0]);
			Assert.DoesNotContain("POWER_SHORTAGE", s[0]);
			// After the overload time the line to the plant is cut.
			Assert.Contains("Sound play: SFX/Tiles/LineBroken on Cable_Small", output.Split("> show\n")[1]);
			Assert.Contains("NOT_CONNECTED at 21,17", s[1]);
			Assert.Contains("A house is not connected", s[1]);
			// Output lowered below the capacity, the line joined again: power flows and nothing breaks.
			Assert.DoesNotContain("NOT_CONNECTED", s[2]);
			Assert.Contains("progressBar: 78%", s[2].Substring(s[2].IndexOf("POWER_SHORTAGE at 23,17")));
			Assert.Equal(1, output.Split("LineBroken").Length - 1);
		}

		[Fact]
		public void InterconnectorFeedsTheGridUntilItsTimelineEventTurnsItIntoAConsumer()
		{
			var win = new[] { "01_01_first_light", "01_02_windy_hill", "01_03_river_town", "01_04_storm" }.SelectMany(Win);
			// Interconnector (16,18) to the house (24,18) on small lines (the map panned left for the house to clear the
			// cable size buttons), the hydro plant (20,14) to the house on medium ones.
			var output = PlayerRun.Run(PlayerRun.NewSaveDir(), new[] { "wait 6" }.Concat(win).Concat(new[] { "click Node_02_01_border", "wait 1",
				"click Start", "wait 1", "cell 16 18", "wait 1", "click BtnSmall" })
				.Concat(Cells("17 18", "18 18", "19 18", "20 18", "21 18", "22 18", "23 18"))
				.Concat(new[] { "drag 540 1300 340 1300" }).Concat(Cells("24 18", "20 14")).Concat(new[] { "click BtnMedium" })
				.Concat(Cells("21 14", "22 14", "23 14", "24 14", "24 15", "24 16", "24 17", "24 18"))
				.Concat(new[] { "wait 2", "show", "cell 20 14", "wait 0.5", "drag 100 960 100 875", "wait 1", "show", "wait 5", "show" }).ToArray());
			var s = Screens(output);
			// 10 imported and 30 from the plant for a house of 30: one circuit with too much power.
			Assert.Contains("PRODUCER at 16,18", s[0]);
			Assert.DoesNotContain("POWER_SHORTAGE", s[0]);
			Assert.Contains("Too much power", s[0]);
			// The plant lowered to 20: 10 and 20 for the house of 30, the grid balances and progress rises.
			Assert.DoesNotContain("POWER_SHORTAGE", s[1]);
			Assert.DoesNotContain("hintText", s[1].Split("[NotificationPanel]")[0]);
			// At 20% progress the interconnector draws 10 instead: 20 split by demand between it and the house.
			Assert.Contains("POWER_SHORTAGE at 16,18", s[2]);
			Assert.Contains("progressBar: 50%", s[2].Substring(s[2].IndexOf("POWER_SHORTAGE at 16,18")));
			Assert.Contains("progressBar: 50%", s[2].Substring(s[2].IndexOf("POWER_SHORTAGE at 24,18")));
			Assert.Contains("Too little power", s[2]);
		}
	}
}
