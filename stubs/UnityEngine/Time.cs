// Stand-in for the Unity engine (UnityEngine.Time): a simulated clock that the frame loop advances (Time.Advance), so runs repeat.
namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime { get; private set; } = 1f / 30f;
		public static float time { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;

		// Called by the frame loop once per frame, before the frame's updates: dt becomes deltaTime and moves the clocks on.
		public static void Advance(float dt)
		{
			deltaTime = dt;
			time += dt;
			realtimeSinceStartup += dt;
		}
	}
}
