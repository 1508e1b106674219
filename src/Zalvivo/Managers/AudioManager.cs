using UnityEngine;

namespace Zalvivo.Managers
{
	/// <summary>
	/// Plays and stops named sounds, printed as one line each since nothing here makes sound, and
	/// keeps the volumes of the sound buses.
	/// </summary>
	public static class AudioManager
	{
		public class VolumeController
		{
			public float Volume { get; private set; }

			public VolumeController()
			{
				Volume = 1f;
			}

			public void SetVolume(float volume)
			{
				Volume = volume;
			}
		}

		public class References
		{
			public VolumeController SFXController = new VolumeController();
			public VolumeController AmbController = new VolumeController();
			public VolumeController SFXLevelsController = new VolumeController();
		}

		public static References ObjectReferences = new References();

		public static void PlaySound(string name)
		{
			D.Log("Sound play:", name);
		}

		public static void PlaySound(string name, GameObject go)
		{
			D.Log("Sound play:", name, "on", go != null ? go.name : "none");
		}

		public static void StopSound(string name)
		{
			D.Log("Sound stop:", name);
		}

		public static void StopSound(string name, GameObject go)
		{
			D.Log("Sound stop:", name, "on", go.name);
		}
	}
}
