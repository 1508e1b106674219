/*
 * Pause menu that, when shown, pauses HyperTime unless it was already paused. It fills the level
 * labels for a community, editor or regular level. It then switches between a start layout and a
 * continue layout depending on whether any score time has passed. The level and score managers
 * arrive through the NSetupComplete message, so Show depends on that message having been handled
 * first. The play and continue strings come from Loc in Start.
 */
using UnityEngine;
using UnityEngine.UI;
using SollaVik;
using Zalvivo;
using Zalvivo.Data;
using Zalvivo.Managers;
using Zalvivo.UI;
using DG.Tweening;
using Zalvivo.Helpers;

public class PausePanel : UIPanel {
    private const int LocPlay = 1012;
    private const int LocContinue = 1013;
    private const int LocPlayCommunityLevelName = 1034;
    private const int LocPlayCommunityLevelDescription = 1035;
    private const int LocPlayEditorLevelName = 1040;
    private const int LocPlayEditorLevelDescription = 1041;

    public Text levelNumber;
    public Text levelName;
    public Text levelDescription;
    public Text playButtonText;
    public Button smallPlayButton;
    public MenuButtons menuButtons;
    public RawImage screenshot;

    /// <summary>
    /// True when HyperTime was already paused as Show ran, meaning this panel did not pause it
    /// itself.
    /// </summary>
    private bool wasAlreadyPaused;

    private LevelManager levelManager;
    private ScoreManager scoreManager;

    private string playBtnStopped;
    private string playBtnPlaying;

    /// <summary>
    /// Set from NHideGameCenter; while true the highscore button stays hidden in both layouts.
    /// </summary>
    private bool hideGameCenter;

    private void Start()
    {
        Messenger.AddListener<NSetupComplete>(OnSetupComplete);
        Messenger.AddListener<NHideGameCenter>(OnHideGameCenter);
        // Loc.Get hands the text to a callback, and Show uses whichever value the callback has
        // stored by then.
        Loc.Get(LocPlay, str => {playBtnStopped = str;});
        Loc.Get(LocContinue, str => {playBtnPlaying = str;});

        menuButtons.Menu.gameObject.SetActive(true);
        menuButtons.Sound.gameObject.SetActive(true);
    }

    private void OnHideGameCenter(NHideGameCenter msg)
    {
        hideGameCenter = msg.hide;
    }

    private void OnSetupComplete(NSetupComplete msg)
    {
        levelManager = msg.modules.level;
        scoreManager = msg.modules.scoreManager;
    }

    public override void Init()
    {
        this.type = UIPanelType.MENU_PAUSE;
        base.Init();
    }

    public override void Show()
    {
        base.Show();

        // Only when playing from the editor does the panel show the texture held by CaptureImage.
        if (LevelManager.playFromEditor)
        {
            screenshot.texture = CaptureImage.instance.t2d;
            screenshot.gameObject.SetActive(true);
        }
        else
        {
            screenshot.gameObject.SetActive(false);
        }
        
        // When the menu panel next opens, NodeMapPanel reads this flag and jumps straight to the
        // community panel if it is set.
        NodeMapPanel.CommunityDirect = levelManager.CommunityLevel;

        // Exactly one of Menu and Editor is visible, chosen by whether play started from the
        // editor.
        menuButtons.Menu.gameObject.SetActive(!LevelManager.playFromEditor);
        menuButtons.Editor.gameObject.SetActive(LevelManager.playFromEditor);

        if (HyperTime.paused)
            wasAlreadyPaused = true;
        else
        {
            wasAlreadyPaused = false;
            HyperTime.Pause();
        }

        Level lvl = levelManager.CurrentLevel;
        // Community is checked before editor. Regular level text is written only when a file name
        // exists; otherwise the labels keep their text from the previous show.
        if (levelManager.CommunityLevel)
        {
            levelNumber.text = string.Empty;
            Loc.Get(LocPlayCommunityLevelName, s => levelName.text = s);
            Loc.Get(LocPlayCommunityLevelDescription, s => levelDescription.text = s);
        }
        else if (LevelManager.playFromEditor) {
            levelNumber.text = string.Empty;
            Loc.Get(LocPlayEditorLevelName, s => levelName.text = s);
            Loc.Get(LocPlayEditorLevelDescription, s => levelDescription.text = s);
        }
        else if (lvl != null && !string.IsNullOrEmpty(lvl.fileName))
        {
            // If GetWorld returns 2 and GetNumber returns 5, the label reads "2 - 5".
            levelNumber.text = LevelHelper.GetWorld(lvl.fileName) + " - " + LevelHelper.GetNumber(lvl.fileName);
            
            levelName.text = lvl.levelData.levelName;
            levelDescription.text = lvl.levelData.levelDescription;
        }
        
        // Zero score time counts as not yet started: only Start is offered, Restart, Continue and
        // the small play button are hidden, and the back button uses the START state.
        if (scoreManager.Time == 0)
        {
            BackButtonManager.state = BackButtonManager.State.START;
            
            menuButtons.Restart.gameObject.SetActive(false);
            menuButtons.Highscore.gameObject.SetActive(!hideGameCenter && !LevelManager.playFromEditor && !levelManager.CommunityLevel);
            menuButtons.Continue.gameObject.SetActive(false);
            menuButtons.Start.gameObject.SetActive(true);
            
            smallPlayButton.gameObject.SetActive(false);
            playButtonText.text = playBtnStopped;
        }
        else
        {
            BackButtonManager.state = BackButtonManager.State.PAUSE;

            menuButtons.Restart.gameObject.SetActive(true);
            smallPlayButton.gameObject.SetActive(true);
            menuButtons.Continue.gameObject.SetActive(true);
            menuButtons.Highscore.gameObject.SetActive(!hideGameCenter && !LevelManager.playFromEditor && !levelManager.CommunityLevel);
            menuButtons.Start.gameObject.SetActive(false);
            
            playButtonText.text = playBtnPlaying;
        }
    }
}
