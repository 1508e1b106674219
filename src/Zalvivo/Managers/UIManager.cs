/*
 * Sets up the user interface once the UI scene is loaded: finds the root object named "UI",
 * collects the UIPanel components under each of its children, initializes and hides them all, and
 * only then starts listening for show-panel and toggle-UI commands. Showing a panel hides every
 * other visible panel, dispatching an exit message for each and an enter message for the requested
 * type. The last panel type shown is remembered so toggling the UI back on restores it.
 */
using SollaVik;
using System.Collections.Generic;
using Zalvivo.Data;
using Zalvivo.Helpers;
using Zalvivo.UI;
using UnityEngine;

namespace Zalvivo.Managers
{
    public class UIManager
    {
        private Transform uiRoot;
        private List<UIPanel> panels;
        private UIPanelType curPanel;
		private NEnterPanel enterPanel;
        private NExitPanel exitPanel;

        public UIManager()
        {
			this.enterPanel = new NEnterPanel();
            this.exitPanel = new NExitPanel();
            Messenger.AddListener<NSceneLoaded>(OnSceneLoaded);
        }        
        
        private void OnSceneLoaded(NSceneLoaded loaded)
        {
            // Other scenes are ignored, so panels are indexed only when the UI scene loads.
            if (loaded.sceneName != SceneName.UI)
            {
                return;
            }

			for (int i = 0; i < loaded.sceneRoots.Length; i++)
			{
				// Only the first root object named exactly "UI" is used.
				if (loaded.sceneRoots[i].name == "UI")
				{
                    uiRoot = loaded.sceneRoots[i].transform;
					break;
				}
			}

            if (this.uiRoot == null)
            {
                D.Warn("UIManager cannot find UI root transform");
                return;
            }

            uiRoot.position = Vector3.forward * 100;

            // Panels are looked for one level below the root's children, not on the children
            // themselves.
            foreach (Transform t in this.uiRoot)
            {
                IndexPanels<UIPanel>(t, ref panels);
            }

            foreach (UIPanel panel in panels)
            {
                panel.Init();
            }

            this.HideAll(panels);

            // Listeners are added only after panels are indexed and hidden, so commands sent
            // earlier are not handled by this manager.
            Messenger.AddListener<CShowPanel>(OnShowPanel);
            Messenger.AddListener<CToggleUI>(OnToggleUI);
        }

        private void OnShowPanel(CShowPanel data)
        {
            this.ShowPanel(data.panelType);
        }

        private void OnToggleUI(CToggleUI toggle)
        {
            if (toggle.hide)
            {
                // Hiding leaves curPanel unchanged, so showing the UI again brings back the same
                // panel.
                this.HideAll(this.panels);
            }
            else
            {
                this.ShowPanel(this.curPanel);
            }
        }

        private void IndexPanels<T>(Transform root, ref List<T> list) where T : UIPanel
        {
            // The list is created on first use, which is why it is passed by ref.
            if (list == null)
            {
                list = new List<T>();
            }

            foreach (Transform t in root)
            {
                // Every child is activated before its component lookup, including ones without a
                // panel; HideAll decides visibility afterwards.
                t.gameObject.SetActive(true);
                
                T panel = t.GetComponent<T>();
                
                if (panel != null)
                {
                    list.Add(panel);
                }
            }
        }
        
        public UIPanel ShowPanel(UIPanelType type)
        {
            UIPanel panel = null;

            for (int i = 0; i < panels.Count; i++)
            {
                panel = panels[i];

                // Every panel with the requested type is shown and focused, and the last one found
                // sets curPanel.
                if (panel.type == type)
                {
                    this.curPanel = type;
                    panel.Show();
                    panel.Focus();
                }
                else if(panel.Visible) // hide all other panels 
                {                    
                    panel.Hide();
                    exitPanel.type = panel.type;
					SollaVik.Messenger.Dispatch(exitPanel);
                }
            }

			// The enter message is sent with the requested type even if no panel matched it.
			enterPanel.type = type;
			SollaVik.Messenger.Dispatch(enterPanel);

            return panel;
        }

        private void HideAll<T>(List<T> list) where T : UIPanel
        {
            foreach (T panel in list)
            {
                panel.Hide();
            }
        }
    }
}
