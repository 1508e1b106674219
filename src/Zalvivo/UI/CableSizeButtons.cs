/*
 * Keeps a vertical column of cable-size buttons in step with the loaded level and with toggle
 * messages, and resizes its RectTransform to fit the buttons that are shown. Start indexes the
 * child buttons by size and registers the handlers. NLevelLoaded and CToggleCableButton go through
 * ShowButton and HideButton, which update the count and the height, and QVisibleCableButtons
 * reports whether any button is still shown. Hiding the current build size dispatches a new build
 * size.
 */
using System.Collections.Generic;
using Zalvivo.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Zalvivo.UI
{
    public class CableSizeButtons : MonoBehaviour
    {
        RectTransform rt;
        VerticalLayoutGroup layoutGroup;
        /// <summary>
        /// Number of shown buttons. Start counts every child it finds, and GetComponentsInChildren
        /// without includeInactive returns only active children.
        /// </summary>
        int activeButtons;
        int buttonHeight;
        Dictionary<EntityType, SetCableSizeButton> buttons;

        void Awake()
        {
            activeButtons = 0;
            rt = GetComponent<RectTransform>();
            layoutGroup = GetComponent<VerticalLayoutGroup>();
            buttons = new Dictionary<EntityType, SetCableSizeButton>(4);
        }

        void Start()
        {
            SetCableSizeButton[] sizeButtons = gameObject.GetComponentsInChildren<SetCableSizeButton>();
            foreach (SetCableSizeButton b in sizeButtons)
            {
                // Two child buttons with the same size make Dictionary.Add throw
                // ArgumentException.
                buttons.Add(b.size, b);
                activeButtons++;
            }

            // Every row is assumed to be as tall as the first button, so at least one active child
            // button must exist when Start runs.
            buttonHeight = (int)sizeButtons[0].GetComponent<RectTransform>().rect.height;
            SollaVik.Messenger.AddListener<NLevelLoaded>(OnLevelLoaded);
            SollaVik.Messenger.AddListener<CToggleCableButton>(OnToggleCableButton);
            SollaVik.Messenger.AddListener<QVisibleCableButtons>(OnVisibleQuery);
        }

        void OnVisibleQuery(QVisibleCableButtons msg)
        {
            // The OR keeps a true value that an earlier handler already set, so the query answers
            // whether any handler has a shown button.
            msg.value |= activeButtons != 0;
        }

        void OnToggleCableButton(CToggleCableButton msg)
        {
            if (msg.hide)
            {
                HideButton(msg.type);
            }
            else
            {
                ShowButton(msg.type);
            }
        }

        void OnLevelLoaded(NLevelLoaded msg)
        {
            // A currency with a positive amount shows the button for its size, and zero or less
            // hides it; sizes with no currency entry keep their current state.
            foreach (Currency c in msg.level.levelData.currencies)
            {
                if(c.amount > 0)
                {
                    ShowButton(c.type);
                }
                else
                {
                    HideButton(c.type);
                }
            }
        }

        void ShowButton(CurrencyType type)
        {
            SetCableSizeButton btn;
            // A currency type maps to a size through GetEntitySize; types whose size has no button
            // are ignored.
            if (buttons.TryGetValue(type.GetEntitySize(), out btn))
            {
                // Checking activeSelf first stops repeated show requests from counting the same
                // button twice.
                if (!btn.gameObject.activeSelf)
                {
                    btn.Show();
                    activeButtons++;
                    SetHeight();
                }
            }
        }

        void HideButton(CurrencyType type)
        {
            SetCableSizeButton btn;
            if( buttons.TryGetValue(type.GetEntitySize(), out btn))
            {
                if (btn.gameObject.activeSelf)
                {
                    btn.Hide();
                    activeButtons--;
                    SetHeight();
                    // A hidden size cannot stay the build size: building switches to the first
                    // size still shown.
                    if (btn.size == Managers.EntityConstruction.EntitySize)
                    {
                        // This walks the dictionary's enumeration order, not the on-screen order;
                        // if no button is still active, no new size is dispatched.
                        foreach (SetCableSizeButton b in buttons.Values)
                        {
                            if (b.gameObject.activeSelf)
                            {
                                SollaVik.Messenger.Dispatch(new CSetEntityBuildSize { size = b.size });
                                break;
                            }
                        }
                    }
                }
            }
        }

        void SetHeight()
        {
            // Example: 3 buttons 40 high with spacing 10 give 3*40 + 2*10 = 140. With 0 buttons
            // the result is minus the spacing, which the clamp below turns into 0.
            float newHeight = activeButtons * buttonHeight + (activeButtons - 1) * layoutGroup.spacing;
            rt.sizeDelta = new Vector2(rt.rect.width, newHeight >= 0 ? newHeight : 0);
        }
    }
}
