/*
 * LevelScoreData keeps best and last results. A new ScoreData has zero score and stars and a time
 * of float.MaxValue.
 */
using UnityEngine;

namespace Zalvivo.Data 
{
	public class LevelScoreData
	{
		public ScoreData best = new ScoreData();
		public ScoreData last = new ScoreData();
	}

	public class ScoreData
	{
		public float score = 0;
		public int stars = 0;
		public float time = float.MaxValue;
		public bool isSubmitted;
	}

}
