/*
 * Each sound call posts one Fabric event by its name, with PlaySound or StopSound as the action,
 * either with no GameObject or tied to the one given. The nested References holds three
 * VolumeController objects that all callers share through the static ObjectReferences. Each
 * controller starts at volume 1 and only stores what SetVolume gives it, and the posting methods
 * take no volume.
 */
using UnityEngine;

namespace Zalvivo.Managers
{
	/// <summary>
	/// Plays and stops named sounds by posting their events to the audio middleware (Fabric), and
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

			/// <summary>
			/// The value is stored as given, with no clamping, so negatives and values above 1 are
			/// kept.
			/// </summary>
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
			Fabric.EventManager.Instance.PostEvent(name, Fabric.EventAction.PlaySound, null, null);
		}

		public static void PlaySound(string name, GameObject go)
		{
			Fabric.EventManager.Instance.PostEvent(name, Fabric.EventAction.PlaySound, null, go);
		}

		public static void StopSound(string name)
		{
			Fabric.EventManager.Instance.PostEvent(name, Fabric.EventAction.StopSound, null, null);
		}

		public static void StopSound(string name, GameObject go)
		{
			Fabric.EventManager.Instance.PostEvent(name, Fabric.EventAction.StopSound, null, go);
		}
	}
}
