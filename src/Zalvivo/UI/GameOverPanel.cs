/*
 * Game-over panel. On NGameOver it records the result through the save data, fills in the level
 * name, score, best score, time and star images, and then dispatches a reused GAME_OVER
 * CShowPanel. Show decides which buttons and which content are visible from the community-level
 * and play-from-editor flags and the last NHideGameCenter value. The module references come from
 * NSetupComplete, which must arrive before any game over; Next requests an ad that wraps a load of
 * the next level.
 */
using System.Text;
using Zalvivo.Data;
using Zalvivo.Helpers;
using Zalvivo.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace Zalvivo.UI
{
	public class GameOverPanel : UIPanel 
	{
		public Text
		labelLevel, 
		labelScore,
        labelBestScore,
		labelTime;
		
		public Image 
		oneStarEnabled, 
		oneStarDisabled,
		twoStarEnabled,
		twoStarDisabled,
		threeStarEnabled,
		threeStarDisabled;

        public Transform content;
        public Transform editorContent;
        
        public UploadLevelButton   uploadButton;
		public MenuButtons 		menuButtons;

		CLoadLevel loadLevel;
		CShowPanel showPanel;
		public ModuleRefs modules;

        /// <summary>
        /// Words of localized text 1010, split on spaces and filled in by the Loc.Get callback in
        /// Start; GetBestScore needs them before it can run.
        /// </summary>
        string[] bestScoreWords;
        /// <summary>
        /// One builder is shared by GetLevelName and GetBestScore, and each clears it before use.
        /// </summary>
        StringBuilder strBuilder;

        bool hideGameCenter;

		void Start () 
		{
          loadLevel = new CLoadLevel (string.Empty);
			showPanel = new CShowPanel (null, UIPanelType.GAME_OVER);
			SollaVik.Messenger.AddListener<NGameOver>(OnGameOver);
            SollaVik.Messenger.AddListener<NSetupComplete> (OnSetupComplete);
            SollaVik.Messenger.AddListener<NHideGameCenter> (OnHideGameCenter);

            menuButtons.Menu     .gameObject.SetActive (true);
			menuButtons.Retry    .gameObject.SetActive (true);
			// Highscore starts hidden; Show and OnHideGameCenter set it again later.
			menuButtons.Highscore.gameObject.SetActive (false);
			menuButtons.Next     .gameObject.SetActive (true);
			menuButtons.Next.onClick.AddListener (OnClickNext);

			strBuilder = new StringBuilder();


            SollaVik.Loc.Get(1010, 
                (str)=>
                {                                       
                    bestScoreWords = str.Split(' ');  
                });         
		}

        void OnHideGameCenter(NHideGameCenter msg)
        {
            hideGameCenter = msg.hide;
            menuButtons.Highscore.gameObject.SetActive(!hideGameCenter);
        }

        public override void Show()
        {
            NodeMapPanel.CommunityDirect = modules.level.CommunityLevel;
            menuButtons.Next.gameObject.SetActive (!LevelManager.playFromEditor);

            // Highscore appears only for a non-community level that was not played from the
            // editor, while the game center is not hidden.
            menuButtons.Highscore.gameObject.SetActive (!modules.level.CommunityLevel && !hideGameCenter &&  !LevelManager.playFromEditor);

            menuButtons.Editor   .gameObject.SetActive (LevelManager.playFromEditor);
            content.gameObject.SetActive(!LevelManager.playFromEditor);
            editorContent.gameObject.SetActive(LevelManager.playFromEditor);

            uploadButton.Reset();
			base.Show();
        }

        string GetBestScore(StringBuilder sb, string score)
        {
            // Example: the words "Best:" and "[SCORE]" with score "1 235" produce "Best: 1 235 ",
            // including a trailing space.
            sb.Remove (0,sb.Length);
            for (int i = 0; i < bestScoreWords.Length; ++i)
            {
                sb.Append(bestScoreWords[i].Replace("[SCORE]", score));
                sb.Append(" ");
            }
            return sb.ToString();
        }

        string GetLevelName(StringBuilder sb, Level level)
        {
            sb.Remove (0,sb.Length);

            // Produces "<world> - <number> : <levelName>", where world and number come from
            // LevelHelper reading the level's file name.
            sb.Append(LevelHelper.GetWorld(level.fileName));
            sb.Append(" - ");
            sb.Append(LevelHelper.GetNumber(level.fileName));
            sb.Append(" : ");
            sb.Append(level.levelData.levelName);

            return sb.ToString();
        }
        
		string FormatScore (float score)
		{
            // Rounds the value and groups the digits with a literal space, so 1234.6 becomes 1235
            // and then "1 235".
            return Mathf.Round(score).ToString("### ##0");
        }

        void OnSetupComplete(NSetupComplete msg)
        {
            modules = msg.modules;
        }

        void OnGameOver(NGameOver msg)
		{
			BackButtonManager.state = BackButtonManager.State.END;
					
			string fileName = modules.level.CurrentLevel.fileName;
			// Stays -1 when the level has no file name or the save data returns no record; the
			// best-score label is blank for community and editor levels anyway.
			float bestScore = -1;
			if (!string.IsNullOrEmpty(fileName) ) 
            {
                // The result is stored before the best score is read, so the best score already
                // takes this run into account.
                LevelScoreData scoreData = modules.saveData.UpdateScoreData(fileName, new ScoreData{time = msg.time, score = msg.score, stars = msg.stars });
                if (scoreData != null)
                {
                    bestScore = scoreData.best.score;
                }                
			}

            if (modules.level.CommunityLevel || LevelManager.playFromEditor)
            {
                labelLevel.text = string.Empty;
                labelBestScore.text = string.Empty;
            }
            else
            {
                labelLevel.text = GetLevelName(strBuilder, modules.level.CurrentLevel);
                labelBestScore.text = GetBestScore(strBuilder, FormatScore(bestScore));
            }
            
			labelScore.text = FormatScore (msg.score);
			
			// one star always enabled
			oneStarEnabled.enabled = true;
			oneStarDisabled.enabled = false;


            // Example: a time of 125 gives minutes "02" and seconds "05", shown as "02:05".
            string minutes = Mathf.Floor(msg.time / 60).ToString("00");
            string seconds = (msg.time % 60).ToString("00");

            labelTime.text = minutes + ":" + seconds;
            
			// Stars are thresholds: 2 stars light the second star only, and 3 or more light both
			// the second and the third.
			if (msg.stars > 1)
			{
				twoStarEnabled.enabled = true;
				twoStarDisabled.enabled = false;
			}
			else
			{
				twoStarEnabled.enabled = false;
				twoStarDisabled.enabled = true;
			}
			
			if (msg.stars > 2)
			{
				threeStarEnabled.enabled = true;
				threeStarDisabled.enabled = false;
			}
			else
			{
				threeStarEnabled.enabled = false;
				threeStarDisabled.enabled = true;
			}			
			
			SollaVik.Messenger.Dispatch (showPanel);
		}

		void OnClickRetry ()
		{
			loadLevel.type = GenericStatus.CURRENT;
			SollaVik.Messenger.Dispatch (loadLevel);
		}
		
		void OnClickNext ()
		{
			loadLevel.type = GenericStatus.NEXT;
			// The next level's name comes from the save data based on the current file name; the
			// reused message's type is set to NEXT first.
			loadLevel.levelName = modules.saveData.GetNextLevel(modules.level.CurrentLevel.fileName);
			// The ad manager sends the load on once its ad, if it shows one, is over.
			SollaVik.Messenger.Dispatch (new CShowAd { nextMessage = loadLevel });
		}
	}
}
