using System;
using System.Collections;

using Zalvivo;

namespace SollaVik {
	/// <summary>
	/// Game clock driven by real time that gives no delta while paused, out of focus or
	/// backgrounded, so time lost outside the app never reaches the game.
	/// </summary>
	public static class HyperTime {
		// adding OnPause and OnPlay for solving the issue
		// with time being first time pause or play is called
		public static Action OnPaused;
		public static Action OnPlaying;

		public static bool gameHasFocus = true;
		public static bool gameIsApplicationPaused = false;
		public static bool gameShouldPauseOneFrame = false;
		public static bool paused { get; set; }

		/// <summary>
		/// One shared event instance is reused on every tick instead of allocating one per frame.
		/// </summary>
		private static NTimeUpdate timeUpdateEvent = new NTimeUpdate();

		public static float deltaTime { get; private set; }
		public static float time { get; private set; }
		private static float previousTime = 0f;

		// pausing the time system made it instantly 
		// jump the next delta. 
		// so we're using this variable to reset the
		// delta at next tick when the system wasn't 
		// stopped anymore.
		private static bool wasSystemStopped = false;

		public static void Pause() {
			paused = true;

			if(OnPaused != null) { OnPaused(); }
		}
		public static void Start() {
			previousTime = UnityEngine.Time.realtimeSinceStartup;
			deltaTime = 0f;

			paused = false;

			if(OnPlaying != null) { OnPlaying(); }
		}

		public static void Update() {
			// gameShouldPauseOneFrame is cleared right after it is read, so it drops exactly one
			// tick.
			var pausedCheck = gameIsApplicationPaused || !gameHasFocus || gameShouldPauseOneFrame;
			// True only on the first tick after a stop, and that tick also yields zero delta.
			var resumed = wasSystemStopped && !pausedCheck;
			wasSystemStopped = pausedCheck;
			gameShouldPauseOneFrame = false;

			if(paused || gameIsApplicationPaused || pausedCheck || resumed) {
				deltaTime = 0f;
				// Resetting previousTime while stopped keeps the stopped span out of the next
				// delta.
				previousTime = UnityEngine.Time.realtimeSinceStartup;

				return;
			}

			var timeNow = UnityEngine.Time.realtimeSinceStartup;
			deltaTime = timeNow - previousTime;
			previousTime = timeNow;
			time += deltaTime;

			// The clamp comes after time was already added, so a negative delta would still be
			// added to time.
			if (deltaTime < 0) {
				deltaTime = 0f;
			}

			// Listeners are notified only on ticks that actually advanced.
			Messenger.Dispatch(timeUpdateEvent);
		}

		/// <summary>
		/// Counts game time, so the wait does not run down while the clock is paused.
		/// </summary>
		public static System.Collections.IEnumerator WaitForSeconds(float seconds) {
			var elapsedTime = 0f;

			while( elapsedTime < seconds) {
				yield return null;
				elapsedTime += deltaTime;
			}
		}
	}
}
