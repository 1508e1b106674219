/*
 * In a community level, the vote panel is requested at game over. Each button sends a vote for the
 * level's hash through LevelServer, "1" for positive and "0" for negative, then switches to the
 * game-over panel. Listeners are added in Start, and modules comes from NSetupComplete.
 */
using SollaVik;
using UnityEngine;
using UnityEngine.UI;

namespace Zalvivo.UI
{
    public class VotePanel : UIPanel
    {
        public Button PositiveButton;
        public Button NegativeButton;
        ModuleRefs modules;

        void Start()
        {
            PositiveButton.onClick.AddListener(OnPositiveClick);
            NegativeButton.onClick.AddListener(OnNegativeClick);

            Messenger.AddListener<NSetupComplete>(OnSetupComplete);
            Messenger.AddListener<NGameOver>(OnGameOver);
        }

        void OnGameOver(NGameOver msg)
        {
            // Other levels skip the vote and leave panel choice to other listeners.
            if (modules.level.CommunityLevel)
            {
                Messenger.Dispatch(new CShowPanel(null, UIPanelType.VOTE));
            }
        }

        void OnPositiveClick()
        {
            LevelServer.SendVote(modules.level.communityLevelResponseData.hash, "1");
            Messenger.Dispatch(new CShowPanel(null, UIPanelType.GAME_OVER));
        }

        void OnNegativeClick()
        {
            LevelServer.SendVote(modules.level.communityLevelResponseData.hash, "0");
            Messenger.Dispatch(new CShowPanel(null, UIPanelType.GAME_OVER));
        }

        void OnSetupComplete(NSetupComplete msg)
        {
            modules = msg.modules;
        }
    }
}
