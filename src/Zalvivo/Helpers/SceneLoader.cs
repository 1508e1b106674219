/*
 * Starts scene loads by enum name and reports their completion through the messenger. LoadAsync
 * queues async operations, which Update polls each frame. Each finished load sends a scene-loaded
 * notification with its root objects. When the last pending load of a batch finishes, an
 * all-scenes notification lists the batch's scenes.
 */
using System.Collections.Generic;
using SollaVik;
using Zalvivo.Data;
using Zalvivo.Managers;
using UnityEngine;
using UnityEngine.SceneManagement;
using Messenger = SollaVik.Messenger;

namespace Zalvivo.Helpers {
	public class SceneLoader : MonoBehaviour {
		Dictionary<SceneName, string> sceneNames;
		private List<LoadOperation> loaders;
		private int numLoaders;

		private NSceneLoaded mSceneLoaded;
		private NAllScenesLoaded mAllScenesLoaded;

		private void Awake() {
			sceneNames = new Dictionary<SceneName, string>();

			sceneNames.Add(SceneName.UI, "UI");
			sceneNames.Add(SceneName.AUDIO, "Audio");
			sceneNames.Add(SceneName.NODE_MAP, "NodeMap");
			sceneNames.Add(SceneName.GAME, "Game");

			loaders = new List<LoadOperation>();
			numLoaders = 0;

			mSceneLoaded = new NSceneLoaded();
			mAllScenesLoaded = new NAllScenesLoaded {
				scenes = new List<Scene>()
			};
		}

		public SceneLoader LoadAsync(SceneName name, LoadSceneMode mode = LoadSceneMode.Additive) {
			// Names without a mapping are ignored without error.
			if (!sceneNames.ContainsKey(name)) return this;
			// A new batch starts with an empty scene list.
			if (numLoaders == 0) mAllScenesLoaded.scenes.Clear();

			LoadOperation op = new LoadOperation {
				name = name,
				operation = SceneManager.LoadSceneAsync(sceneNames[name], mode)
			};
			loaders.Add(op);
			numLoaders++;

			return this;
		}

		private void Update() {
			// Iterating backwards means RemoveAt never shifts entries that have not been visited
			// yet.
			for (int i=numLoaders-1; i>=0; i--) {
				if (loaders[i].operation.isDone) {
					numLoaders--;

					var sceneName = loaders[i].name;

					loaders.RemoveAt(i);

					Scene s = SceneManager.GetSceneByName(sceneNames[sceneName]);
					mAllScenesLoaded.scenes.Add(s);

					// The same message object is reused, so a listener that keeps it sees its
					// fields change on the next completion.
					mSceneLoaded.sceneName = sceneName;
					mSceneLoaded.sceneRoots = s.GetRootGameObjects();

					Messenger.Dispatch(mSceneLoaded);

					if (numLoaders == 0) {
						Messenger.Dispatch(mAllScenesLoaded);
					}
				}
			}
		}

		private class LoadOperation {
			public AsyncOperation operation;
			public SceneName name;
		}
	}
}
