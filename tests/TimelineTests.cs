// The timeline's rule: an entry fires when score progress crosses its time, upward for progress entries, downward
// for stagnation entries, once unless it repeats; and the event manager's queue of events it updates.
using System.Linq;
using Xunit;
using Zalvivo;
using Zalvivo.Events;
using Zalvivo.Managers;

namespace Game.Tests
{
	public class TimelineTests
	{
		class Counted : EventBase
		{
			public int fired;
			public override void Activate() { fired++; }
		}

		// Moves progress (0..1) through the given values, updating the timeline at each; returns how often each entry fired.
		static int[] Fire(TimeLineEntry[] entries, params float[] progress)
		{
			// Only its progress is read: made without its constructor (which wants localisation and the bus).
			var score = (ScoreManager)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(ScoreManager));
			var timeLine = new TimeLine();
			foreach (var e in entries)
			{
				e.Events.Add(new Counted());
				timeLine.TimeLineEntries.Add(e);
			}
			timeLine.Init(null, new ModuleRefs { scoreManager = score });
			var field = typeof(ScoreManager).GetField("progress", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
			foreach (var p in progress)
			{
				field.SetValue(score, p);
				timeLine.Update(0.1f);
			}
			return entries.Select(e => ((Counted)e.Events[0]).fired).ToArray();
		}

		[Fact]
		public void ProgressEntryFiresOnceWhenPassedUpward()
		{
			var fired = Fire(new[] { new TimeLineEntry { time = 30 }, new TimeLineEntry { time = 60 } }, 0.1f, 0.3f, 0.2f, 0.4f, 0.5f);
			Assert.Equal(new[] { 1, 0 }, fired);
		}

		[Fact]
		public void StagnationEntryFiresWhenPassedDownward()
		{
			var fired = Fire(new[] { new TimeLineEntry { time = 30, activateWithProgress = false, activateWithStagnation = true } }, 0.5f, 0.35f, 0.25f, 0.5f);
			Assert.Equal(new[] { 1 }, fired);
		}

		[Fact]
		public void RepeatingEntryFiresAgainEachTimeItIsPassed()
		{
			var fired = Fire(new[] { new TimeLineEntry { time = 30, repeat = true } }, 0.4f, 0.2f, 0.4f, 0.2f, 0.4f);
			Assert.Equal(new[] { 3 }, fired);
		}
	}

	// The event manager's queue of updated events (a tornado's); the manager listens on the bus.
	[Collection("Game")]
	public class EventManagerTests
	{
		class Ticks : IUpdateableEvent
		{
			public int updates;
			public void Update(float deltaTime) { updates++; }
		}

		// In its own update it starts another event and stops it again at once.
		class StartsAndStops : IUpdateableEvent
		{
			public EventManager events;
			public IUpdateableEvent other;
			public void Update(float deltaTime)
			{
				if (other == null) return;
				events.AddToUpdate(other);
				events.RemoveFromUpdate(other);
				other = null;
			}
		}

		[Fact]
		public void EventStartedAndStoppedInOneUpdateNeverRuns()
		{
			var events = new EventManager();
			var timeLine = new TimeLine();
			timeLine.Init(events, new ModuleRefs { scoreManager = (ScoreManager)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(ScoreManager)) });
			typeof(EventManager).GetField("timeLine", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(events, timeLine);
			var ticks = new Ticks();
			events.AddToUpdate(new StartsAndStops { events = events, other = ticks });
			for (int i = 0; i < 3; i++) events.Update();
			Assert.Equal(0, ticks.updates);
		}
	}
}
