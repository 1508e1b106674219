/*
 * Serializable per-level settings: currencies, prefab names, camera bounds and position, star time
 * thresholds, score limits, penalties and localization ids. levelName and levelDescription carry
 * fsIgnore, so FullSerializer skips them.
 */
using System;
using FullSerializer;
using UnityEngine;

namespace Zalvivo.Data
{
	[Serializable]
	public class GenericLevelData
	{
		public Currency[] currencies;
		public string environmentPrefab;
		public string tutorialPrefab;
		[fsIgnore]
		public string levelName;
		[fsIgnore]
		public string levelDescription;
		public bool tested;
		public float randomLookValueSun;
		public float randomLookValueTemperature;
		public float cameraBoundsRadius = 5f;
		public Vector3 cameraPosition = Vector3.zero;
		public float perfectProgressTime = 30f;
		public float threeStarTime = 60f;
		public float twoStarTime = 120f;
		public float maximumScore = 1000000f;
		public int localizedLevelName = -1;
		public int localizedLevelDesc = -1;
		public bool showOpinions = true;
		public float resourcesPenalty = 0.2f;
		public float maximumPenalty = 0.5f;
		public float minimumScore = 10000f;

		public GenericLevelData()
		{
		}
	}
}
