/*
 * Loads level definitions from resources and keeps per-level scores and user settings, both read
 * from and written back to JSON files under the persistent data path. Scores are stored by level
 * name and keep the last run plus best values, which star totals and group unlocks are based on.
 * Score data and level-group costs are static, so static helpers work without an instance, but
 * each constructor resets them. User settings are reloaded before every read or write, so the file
 * is the source of truth.
 */
using System.Collections.Generic;
using UnityEngine;
using Zalvivo.Data;
using Zalvivo.Utils;
using Zalvivo.Helpers;

namespace Zalvivo.Managers
{
    public class SaveDataManager
    {


		/// <summary>
		/// Stars needed for each level group, in group order; see getUnlockedGroups.
		/// </summary>
		public static int[] levelGroupCosts;
		private static Dictionary<string, LevelScoreData> scoreDatas;
		private Dictionary<string, string> userDatas;

		private static SerializationUtil.LoadedJSON<Dictionary<string, LevelScoreData>> scoreDataLoadedCallback;

		public int numOpenedLevels = 4;

        public SaveDataManager()
        {
            this.userDatas = new Dictionary<string, string>();
            
            scoreDatas = new Dictionary<string, LevelScoreData>();
            
            levelGroupCosts = new int[] { 10, 20, 30, 40, 50, 60, 70, 80, 200 };

            LoadLevels();
            LoadScoreData();
        }
        
        public List<Level> LevelList { get; private set; }

		/// <summary>
		/// Each access reloads the score file first; when its callback runs, the loaded dictionary
		/// replaces the one in memory.
		/// </summary>
		public Dictionary<string, LevelScoreData> ScoreData
        {
			get 
            {
                LoadScoreData();
				return scoreDatas;
			}
        }           

        #region Level
        private void LoadLevels()
		{
            this.LevelList = new List<Level>();

            foreach (TextAsset ta in ResourceManager.GetLevels())
            {
                // Only assets whose names give a non-negative world and number are kept as levels;
                // the rest are skipped.
                if (LevelHelper.GetWorld(ta.name) >= 0 && LevelHelper.GetNumber(ta.name) >= 0)
                {
                    Level level = SerializationUtil.Deserialize<Level>(ta.text);
                    level.fileName = ta.name;

                    this.LevelList.Add(level);
                }

                // Every asset is unloaded after its text is read, skipped ones included, so the
                // raw text is not kept in memory.
                Resources.UnloadAsset(ta);
            }
        }
        #endregion

        #region Save data
        
        public static LevelScoreData GetLevelScore(string fileName)
		{                  
			LevelScoreData lsd;
			// Looks up by level name, not file name; a missing level gets a fresh, unstored
			// LevelScoreData.
			if (scoreDatas.TryGetValue(LevelHelper.GetName(fileName), out lsd))
			{
				return lsd;
			}
			else
			{
				return new LevelScoreData();            
			}
		}                

        private void LoadScoreData()
        {
			SerializationUtil.LoadJSON<Dictionary<string, LevelScoreData>>(Application.persistentDataPath + "/", "saveData", delegate(Dictionary<string, LevelScoreData> data) {
				scoreDatas = data;

			});
		}

		private void LoadUserData()
		{
			SerializationUtil.LoadJSON<Dictionary<string, string>>(Application.persistentDataPath + "/", "userData", delegate(Dictionary<string, string> data) {
				userDatas = data;
			});
		}

		private void SaveScoreData()
		{
			SerializationUtil.SaveJSON<Dictionary<string, LevelScoreData>>("saveData", scoreDatas);
        }

		private void SaveUserData()
		{
			SerializationUtil.SaveJSON<Dictionary<string, string>>("userData", userDatas);
		}

        public void SetUserSetting(string key, string value)
        {
            this.LoadUserData();
            // Key and value are both lowercased, so lookups are case-insensitive and stored values
            // always read back lowercase.
            this.userDatas[key.ToLower()] = value.ToLower();
            this.SaveUserData();
        }


        public bool GetUserSetting(string key, out string value)
        {
            this.LoadUserData();

            if (!this.userDatas.ContainsKey(key.ToLower()))
            {
                value = string.Empty;
                return false;
            }

            value = this.userDatas[key.ToLower()];
            return true;
        }

        public bool GetSettingBool(string key, bool defaultValue = false)
        {
            string value = string.Empty;
            if(!this.GetUserSetting(key.ToLower(), out value))
            {
                return defaultValue;
            }

            // Any stored value other than "true" reads as false; only a missing key returns
            // defaultValue.
            return value.ToLower() == "true";
        }

        public LevelScoreData UpdateScoreData(string fileName, ScoreData newData)
		{
            if( string.IsNullOrEmpty(fileName))
            {
                return null;
            }

			LevelScoreData score;
            string levelName = LevelHelper.GetName(fileName);

            if (!scoreDatas.TryGetValue(levelName, out score))
			{				
				score = new LevelScoreData();
				scoreDatas.Add(levelName, score);
			}

            score.last = newData;
            // Best fields are kept separately, so best time, score and stars may come from
            // different runs: best time 40 and a new run of 35 gives 35, while best score stays
            // the larger of the two.
            score.best.time = Mathf.Min(score.best.time, score.last.time);
            score.best.score = Mathf.Max(score.best.score, score.last.score);
			score.best.stars = Mathf.Max(score.best.stars, score.last.stars);

            SaveScoreData();

            return score;
		}

		/// <summary>
		/// Takes the level's name (the score entry's key, as LevelHelper.GetName gives it). Returns
		/// false without saving when the level has no score entry yet.
		/// </summary>
		public bool SetScoresToSubmitted(string levelName)
		{
            
            LevelScoreData score;

			if (!scoreDatas.TryGetValue(levelName, out score))
			{				
				return false;
			}

			score.best.isSubmitted = true;
			score.last.isSubmitted = true;

			SaveScoreData();

			return true;
		}

        public string GetNextLevel(string levelName)
		{            
            // Only levels before index numOpenedLevels can lead on: with 4, the levels at indices
            // 0 to 2 return the next file name, and the level at index 3 or later, or an unknown
            // name, returns null.
            for (int i = 1; i < LevelList.Count && i < numOpenedLevels; ++i)
            {
                if ( LevelList[i - 1].fileName == levelName)
                {
                    return LevelList[i].fileName;
                }
            }           

            return null;            
        }

        public int GetTotalStars()
        {
            int totalStars = 0;

            // Goes through ScoreData so the file is reloaded before the best stars are summed.
            foreach (KeyValuePair<string, LevelScoreData> entry in this.ScoreData)
            {
                totalStars += entry.Value.best.stars;
            }

            return totalStars;
        }
        #endregion

        public static int getUnlockedGroups(int stars)
        {
            // Returns the index of the first group that costs more than the stars held: with 25
            // stars, 10 and 20 are met and 30 is not, so 2. With 200 or more stars no cost exceeds
            // them and the last index, 8, is returned.
            for(int group = 0; group < levelGroupCosts.Length; ++group)
            {
                if (levelGroupCosts[group] > stars)
                {
                    return group;
                }

            }

            return levelGroupCosts.Length - 1;
        }
    }
}
