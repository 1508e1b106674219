using SollaVik;
using Zalvivo;
using UnityEngine;

namespace Assets.Scripts.EventSystem.Events
{
	/// <summary>
	/// Base of the tutorial prefabs' scripts. The prefab is made while the level loads, after its
	/// stage is placed; Begin runs when the level has loaded and End as it starts to unload, before
	/// the grid is torn down.
	/// </summary>
	public class TutorialBase : MonoBehaviour
	{
		public ModuleRefs modules;

		private bool begun;

		protected void Awake()
		{
			QGetModules q = new QGetModules();
			Messenger.Dispatch(q);
			modules = q.modules;

			Messenger.AddListener<NLevelLoaded>(OnLevelLoaded);
			Messenger.AddListener<NLevelBeforeUnloading>(OnLevelUnloading);
		}

		protected void OnDestroy()
		{
			Messenger.RemoveListener<NLevelLoaded>(OnLevelLoaded);
			Messenger.RemoveListener<NLevelBeforeUnloading>(OnLevelUnloading);
		}

		private void OnLevelLoaded(NLevelLoaded msg)
		{
			Messenger.RemoveListener<NLevelLoaded>(OnLevelLoaded);
			begun = true;
			Begin();
		}

		private void OnLevelUnloading(NLevelBeforeUnloading msg)
		{
			OnDestroy();
			if (!begun)
				return;
			begun = false;
			End();
		}

		protected virtual void Begin() { }

		protected virtual void End() { }
	}
}
