/*
 * Menu panel that hosts the node map. Once NNodeMapLoaded arrives, it stores the map, moves the
 * map object to y 2000, sends pointer clicks and pans to the map, and begins listening for panel
 * enter and exit. Entering the MENU panel turns the map camera on and runs the splash on first
 * entry. It also opens the community panel if CommunityDirect is set. Leaving the MENU panel turns
 * the camera off.
 */
using Acorns.Widgets;
using SollaVik;
using Zalvivo.Data;
using Zalvivo.Managers;
using Zalvivo.NodeMenu;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;

namespace Zalvivo.UI {
    public class NodeMapPanel : UIPanel {
        [SerializeField] SplashPanel splashPanel;
        [SerializeField] PointerHandler pointerHandler;
        [SerializeField] RectTransform content;
        
        /// <summary>
        /// True only when a panel exists and its splash has completed.
        /// </summary>
        public static bool DidLoadMenu {
            get {
                if (instance == null)
                    return false;
                
                if (!instance.splashPanel.splashCompleted)
                    return false;
                
                return true;
            }
        }
        
        /// <summary>
        /// Written by PausePanel.Show from whether the current level is a community level.
        /// </summary>
        public static bool CommunityDirect;
        
        private RenderTexture renderTexture;
        
        // Set by EVENT: NNodeMapLoaded
        private NodeMap nodeMap;
        
        private static NodeMapPanel instance;
        private void Awake()
        {
            instance = this;
            this.type = UIPanelType.MENU;
            Messenger.AddListener<NNodeMapLoaded>(OnNodeMapLoaded);
        }

        private void OnEnterPanel(NEnterPanel msg)
        {
            if (msg.type != UIPanelType.MENU)
                return;

            BackButtonManager.state = BackButtonManager.State.MENU;

            // While no splash has run, each entry hooks the splash to move the camera up and then
            // tween it back down.
            if (!splashPanel.didSplash)
            {
                splashPanel.onSplashReset.AddListener(nodeMap.ResetCamera);
                splashPanel.onSplashStart.AddListener(nodeMap.AnimateCamera);
                splashPanel.Show();
            }
            else
            {
                splashPanel.splashCompleted = true;
            }
            
            nodeMap.CameraOn();
            
            if (CommunityDirect)
            {
                Messenger.Dispatch(new CShowPanel(null, UIPanelType.COMMUNITY));
            }
        }

        private void OnExitPanel(NExitPanel msg)
        {
            if (msg.type != UIPanelType.MENU)
                return;
            nodeMap.CameraOff();
        }

        /// <summary>
        /// Enter and exit listeners are added only here, so camera handling starts after the map
        /// has loaded.
        /// </summary>
        private void OnNodeMapLoaded(NNodeMapLoaded nmap)
        {
            Messenger.AddListener<NEnterPanel>(OnEnterPanel);
            Messenger.AddListener<NExitPanel>(OnExitPanel);
            
            this.nodeMap = nmap.nodeMap;
            // Moves the map far from other scene content; it is seen only through its own camera.
            nmap.go.transform.position = Vector3.up * 2000;
            pointerHandler
                .OnClick(nodeMap.OnClick)
                .OnPan(nodeMap.OnPan);
        }
    }
}
