/*
 * Connects game events to Unity's Social API. Through the Messenger it listens for level load and
 * unload, game over and the show-UI commands, then posts scores to per-level leaderboards and
 * reports star-based achievements. The handlers read saveData, which OnSetupComplete assigns, so
 * setup must complete before any of them runs. The constructor stores itself in a static instance
 * that the static Connect and ReportScore use. When the user is not signed in, the score,
 * achievement and UI paths call Connect and retry themselves on success; each sign-in also marks
 * the service active and posts the stored scores that have no submitted flag.
 */
using SollaVik;
using Zalvivo.Data;
using Zalvivo.Helpers;
using System.Collections.Generic;
using UnityEngine;

namespace Zalvivo.Managers
{
    public class HighScoreManager
    {
        public HighScoreManager()
        {
            // The static Connect and ReportScore reach this object through instance, and
            // constructing another manager replaces it.
            instance = this;

            Messenger.AddListener<NLevelLoaded>(OnLevelLoaded);
            Messenger.AddListener<NLevelUnloading>(OnLevelUnloading);
            Messenger.AddListener<NGameOver>(OnGameOver);
            Messenger.AddListener<CShowHighscore>(OnShowHighscore);
            Messenger.AddListener<CShowAchievements>(OnShowAchievements);
            Messenger.AddListener<NSetupComplete>(OnSetupComplete);

            // Each string is stored by its callback whenever Loc supplies it.
            Loc.Get(1016, (str) => gameCenterTitle = str);
            Loc.Get(1017, (str) => gameCenterBody = str);
            Loc.Get(1018, (str) => gameServicesTitle = str);
            Loc.Get(1019, (str) => gameServicesBody = str);
        }

        private void OnSetupComplete(NSetupComplete msg)
        {
            // saveData is assigned only here, and every other handler reads it.
            saveData = msg.modules.saveData;

            UpdateGameCenterStatus();
            Messenger.Dispatch(new NHideGameCenter(hideGameCenter));

            // This is the first-run prompt. The asked flag is written before Init, so this path
            // starts sign-in only once even if the user never activates the service.
            if (!saveData.GetSettingBool("GameCenterIsActivated"))
            {
                if (!saveData.GetSettingBool("AskedGameCenterPermissionFirstTime"))
                {
                    saveData.SetUserSetting("AskedGameCenterPermissionFirstTime", "true");
                    Init();
                }
            }

        }

        /// <summary>
        /// If the user is already authenticated, OnPlayerConnected runs again on every call and
        /// re-posts pending scores. Otherwise the platform sign-in runs and callback, which may be
        /// null, receives its result.
        /// </summary>
        public static void Connect(System.Action<bool> callback = null)
        {
            if (Social.localUser.authenticated)
            {
                instance.OnPlayerConnected();
                if (callback != null) callback.Invoke(true);
            }
            else
            {
                Social.localUser.Authenticate((bool success) =>
                {
                    if (success) instance.OnPlayerConnected();
                    if (callback != null) callback.Invoke(success);
                });
            }
        }

        private void SubmitScore(string leaderboard, float score, Level level = null)
        {
            // No leaderboard name (no level, or an unnamed one) means there is nowhere to post, so
            // the score is dropped.
            if (string.IsNullOrEmpty(leaderboard)) return;

            // Without sign-in, the method signs in and calls itself again with the same arguments.
            // If sign-in fails, this call only logs an error and the score goes nowhere.
            if (!Social.localUser.authenticated)
            {
                D.Log("Trying to submit score, but needs to sign in first");

                Connect((success) =>
                {
                    if (success && Social.localUser.authenticated)
                    {
                        SubmitScore(leaderboard, score, level);
                    }
                    else
                    {
                        D.Err("Could not connect to game service");
                    }
                });
                return;
            }

            // Leaderboards take whole numbers, so the float is floored before conversion: 1234.9
            // is posted as 1234.
            long submitScore = System.Convert.ToInt64(Mathf.Floor(score));

            // level travels to the callback so that only reports tied to a level flag saved
            // scores.
            Social.ReportScore(submitScore, leaderboard, (success) => OnScoreSubmitted(success, level));
        }

        private void OnShowHighscore(CShowHighscore msg = null)
        {
            // Until the service has been activated once, the request starts sign-in through Init
            // instead of showing a board. The activity indicator is stopped because nothing will
            // be displayed yet.
            if (!saveData.GetSettingBool("GameCenterIsActivated"))
            {
                Handheld.StopActivityIndicator();
                Init();
                return;
            }

            if (!Social.localUser.authenticated)
            {
                D.Log("Not signed in, will try init");
                Connect((success) =>
                {
                    if (success && Social.localUser.authenticated)
                    {
                        OnShowHighscore();
                    }
                    else
                    {
                        D.Err("Could not connect to game service");
                    }
                });
                return;
            }

            // Outside a level the platform's leaderboard list opens. Inside a level, Google Play
            // Games opens that level's board directly by name.
            if (currentLevel == null)
            {
                D.Log("Show global highscore");
                Social.ShowLeaderboardUI();
            }
            else
            {
                D.Log("Show highscore for level " + LeaderBoardName());
                GooglePlayGames.PlayGamesPlatform.Instance.ShowLeaderboardUI(LeaderBoardName());
            }
        }

        private void OnShowAchievements(CShowAchievements msg = null)
        {
            // Unlike OnShowHighscore, there is no activation check here: sign-in is attempted
            // whenever the user is not authenticated.
            if (!Social.localUser.authenticated)
            {
                D.Log("Not signed in, will try init");
                Connect((success) =>
                {
                    if (success && Social.localUser.authenticated)
                    {
                        OnShowAchievements();
                    }
                    else
                    {
                        D.Err("Could not connect to game service");
                    }
                });
            }
            else
            {
                Social.ShowAchievementsUI();
            }
        }

        private void ShowLoadingIndicator()
        {
            Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.Large);
            Handheld.StartActivityIndicator();
        }

        private void HideLoadingIndicator()
        {
            Handheld.StopActivityIndicator();
        }

        /// <summary>
        /// With no current level, LeaderBoardName returns empty and SubmitScore drops the score.
        /// </summary>
        public static void ReportScore(long score)
        {
            instance.SubmitScore(LeaderBoardName(), score, currentLevel);
        }

        /// <summary>
        /// Only the last score of the level it was reported for is flagged here, both in memory
        /// and in the save data, even when that level has been left since. A failed report leaves
        /// it unsubmitted so SubmitAllNewScores can retry it. Stored scores come with no level, and
        /// SubmitAllNewScores flags those.
        /// </summary>
        public void OnScoreSubmitted(bool success, Level level)
        {
            if (success && level != null)
            {
                var scoreData = SaveDataManager.GetLevelScore(level.fileName);
                scoreData.last.isSubmitted = true;
                saveData.SetScoresToSubmitted(LevelHelper.GetName(level.fileName));
            }
        }

        private void OnLevelLoaded(NLevelLoaded msg)
        {
            // Levels without a fileName never become currentLevel, so their scores get no
            // leaderboard.
            if (msg.level == null || string.IsNullOrEmpty(msg.level.fileName)) return;
            currentLevel = msg.level;
        }

        private void OnLevelUnloading(NLevelUnloading msg)
        {
            // currentLevel is cleared before CheckAchievements, which reads only save data.
            if (currentLevel == null || string.IsNullOrEmpty(currentLevel.fileName)) return;
            currentLevel = null;
            CheckAchievements();
        }

        private void OnGameOver(NGameOver msg)
        {
            if (currentLevel == null || string.IsNullOrEmpty(currentLevel.fileName)) return;
            D.Log(":::" + currentLevel.fileName);

            // ask first time
            if (!saveData.GetSettingBool("AskedGameCenterPermissionFirstTime"))
            {
                // On the first game over where the user was never asked, this run starts sign-in
                // and returns, so this game's score is not reported from here.
                saveData.SetUserSetting("AskedGameCenterPermissionFirstTime", "true");
                Init();
                return;
            }

            ReportScore(System.Convert.ToInt64(msg.score));
            CheckAchievements();
        }

        private void CheckAchievements()
        {
            // CheckAchievements needs an existing sign-in. Unlike GiveAchievement, it never starts
            // one.
            if (!Social.localUser.authenticated) return;

            var scoreData = saveData.ScoreData;
            var levels = saveData.LevelList;

            // Completion compares the number of score entries with the number of levels. With 20
            // levels and 20 entries, completedAll is true.
            bool completedAll = scoreData.Count >= levels.Count;
            bool threeStarsEach = true;
            int totalStars = 0;
            foreach (var item in scoreData)
            {
                totalStars += item.Value.best.stars;
                if (item.Value.best.stars < 3)
                {
                    threeStarsEach = false;
                }
            }
            // Three stars everywhere also needs every level completed, so 19 of 20 levels at three
            // stars still gives false.
            threeStarsEach = completedAll ? threeStarsEach : false;

            // Each level group whose star cost is met earns the achievement g plus its index plus
            // one. With costs {0, 30, 60} and 45 stars, g1 and g2 are given.
            for (int levelGroupIndex = 0; levelGroupIndex < SaveDataManager.levelGroupCosts.Length; levelGroupIndex++)
            {
                if (totalStars >= SaveDataManager.levelGroupCosts[levelGroupIndex])
                {
                    GiveAchievement("g" + (levelGroupIndex + 1));
                }
            }
            if (completedAll) GiveAchievement("completed");
            if (threeStarsEach) GiveAchievement("three_stars");
        }

        private void GiveAchievement(string id)
        {
            // Without sign-in, the method signs in and retries; a failed sign-in drops the
            // achievement.
            if (!Social.localUser.authenticated)
            {
                Connect((success) =>
                {
                    if (success) GiveAchievement(id);
                });
                return;
            }
            D.Log("Giving achievement: " + id);

            // The per-id flag is written only after the platform confirms the report. A failed
            // report leaves it unset, so a later check reports that id again.
            string saveId = "GotAchievement-" + id;
            if (saveData.GetSettingBool(saveId)) return;

            Social.ReportProgress(id, 100.0, (success) =>
            {
                if (success) saveData.SetUserSetting(saveId, "true");
            });
        }


        /// <summary>
        /// An empty passedName means the current level is used. A passedName is a stored score's
        /// key, already the level's name. Returns empty when there is neither.
        /// </summary>
        private static string LeaderBoardName(string passedName = "")
        {
            if (passedName == string.Empty && currentLevel == null) return string.Empty;
            string leaderBoardName;
            if (passedName != string.Empty)
            {
                leaderBoardName = passedName;
            }
            else
            {
                leaderBoardName = LevelHelper.GetName(currentLevel.fileName);
            }
            // This worked case shows the renaming: a level named tornado posts to the superstorm
            // board.
            if (leaderBoardName == "tornado")
            {
                leaderBoardName = "superstorm";
            }
            return leaderBoardName;
        }

        /// <summary>
        /// currentLevel is static so that the static LeaderBoardName and ReportScore can read it.
        /// </summary>
        private static Level currentLevel;
        private SaveDataManager saveData;
        private static HighScoreManager instance;

        string gameCenterTitle;
        string gameCenterBody;
        string gameServicesTitle;
        string gameServicesBody;
        bool hideGameCenter = false;
        bool didAskPermission = false;
        bool showAchievementsAfterInit = false;

        private void UpdateGameCenterStatus()
        {
            hideGameCenter = !saveData.GetSettingBool("GameCenterIsActivated") && didAskPermission;
            hideGameCenter = false;
        }

        void Init()
        {
            if (hideGameCenter) return;
            ActivateGameCenter();
        }

        void ActivateGameCenter()
        {
            didAskPermission = true;

            // A successful sign-in activates the service and flushes pending scores. A failed one
            // only stops the activity indicator.
            Social.localUser.Authenticate((bool success) =>
            {
                if (success)
                {
                    OnPlayerConnected();
                }
                else
                {
                    OnPlayerDisconnected();
                }
            });
        }

        void OnPlayerDisconnected()
        {
            Handheld.StopActivityIndicator();
        }

        void OnPlayerConnected()
        {
            // Once this persisted flag is set, OnShowHighscore shows boards directly and no
            // first-run prompt starts sign-in.
            saveData.SetUserSetting("GameCenterIsActivated", "true");
            SubmitAllNewScores();
            HideLoadingIndicator();
        }

        void SubmitAllNewScores()
        {
            if (!Social.localUser.authenticated) return;
            foreach (KeyValuePair<string, LevelScoreData> iter in saveData.ScoreData)
            {
                // Entries with no key, no data or no last score are skipped.
                if (string.IsNullOrEmpty(iter.Key) || iter.Value == null || iter.Value.last == null) continue;
                LevelScoreData levelScoreData = iter.Value;
                // The flags are set as soon as SubmitScore is called, without waiting for its
                // callback. These calls pass no level, so OnScoreSubmitted flags nothing for them.
                if (!levelScoreData.best.isSubmitted)
                {
                    SubmitScore(LeaderBoardName(iter.Key), levelScoreData.best.score);
                    levelScoreData.best.isSubmitted = true;
                }
                if (!levelScoreData.last.isSubmitted)
                {
                    // A last score equal to the best is not posted a second time.
                    if (levelScoreData.last.score != levelScoreData.best.score)
                    {
                        SubmitScore(LeaderBoardName(iter.Key), System.Convert.ToInt64(levelScoreData.last.score));
                    }
                    levelScoreData.last.isSubmitted = true;
                }
                // The stored key is already the level name, so it marks that level's save data as
                // submitted.
                saveData.SetScoresToSubmitted(iter.Key);
            }
        }
    }
}
