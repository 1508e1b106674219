/*
 * Shows one pooled notification window per game entity, driven by messages. An entity notification
 * spawns, restyles or hides that entity's window, while entity removal and level loading or
 * unloading hide windows in bulk. Each notification type is looked up in a settings list built in
 * the constructor, which holds the icon, color and localized text used to show it. A window's
 * owner field is the only link from window to entity, and every lookup scans the pool's active
 * objects for it. Windows report back through their OnHide callback, which is set to either Hide
 * or HideAndDespawn just before Hide is called.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Zalvivo.Data;
using Zalvivo.UI;
using UnityEngine.UI;
using SollaVik;

namespace Zalvivo.Managers
{
    public class NotificationManager
    {
        /// <summary>
        /// Its Actives list is scanned by owner to find an entity's window, so each pooled object
        /// must carry a NotificationWindow component.
        /// </summary>
        private ObjectPool<GameObject> pool;
        /// <summary>
        /// One entry per notification type, searched in insertion order by GetSettings.
        /// </summary>
        private List<NotificationSettings> settings;
        private CanvasScaler canvasScaler;

        private Color red   = new Color(1f, 80f/255f, 80f/255f, 1f);
        private Color green = new Color(94f/255f, 224f/255f, 15f/255f, 1f);

        public NotificationManager(Transform panelRoot, GameObject prefab, CanvasScaler canvasScaler)
        {
            this.canvasScaler = canvasScaler;

            pool = new ObjectPool<GameObject>(panelRoot, prefab, 10, true);

            pool.Fill();
            pool.SetAutoShowHideGameObjects(false);

            if(settings == null)
            {
                settings = new List<NotificationSettings>();
            }

            // Types without an entry here make OnEntityNotification ignore the message; entries
            // that never call SetLocalizationKey, such as the last two, keep their text unset.
            NotificationSettings.Create(settings, (NotificationSettings ns) =>
            {
                ns.type = EntityNotificationType.POWER_SHORTAGE;
                ns.icon = SpriteCacher.GetSprite("IconElectricity");
                ns.color = red;
                ns.SetLocalizationKey(2032);
            });

            NotificationSettings.Create(settings, (NotificationSettings ns) =>
            {
                ns.type = EntityNotificationType.BREAKDOWN;
                ns.icon = SpriteCacher.GetSprite("IconWrench");
                ns.color = red;
                ns.SetLocalizationKey(2033);
            });

            NotificationSettings.Create(settings, (NotificationSettings ns) =>
            {
                ns.type = EntityNotificationType.OVERLOADED;
                ns.icon = SpriteCacher.GetSprite("IconWrench");
                ns.color = red;
                ns.SetLocalizationKey(2033);
            });

            NotificationSettings.Create(settings, (NotificationSettings ns) =>
            {
                ns.type = EntityNotificationType.UNDER_CONSTRUCTION;
                ns.icon = SpriteCacher.GetSprite("IconWorker");
                ns.color = red;
                ns.SetLocalizationKey(2033);
            });

            NotificationSettings.Create(settings, (NotificationSettings ns) =>
            {
                ns.type = EntityNotificationType.NOT_CONNECTED;
                ns.icon = SpriteCacher.GetSprite("IconConnect");
                ns.color = red;
                ns.SetLocalizationKey(2034);
            });

            NotificationSettings.Create(settings, (NotificationSettings ns) =>
            {
                ns.type = EntityNotificationType.HAPPY;
                ns.icon = SpriteCacher.GetSprite("IconElectricity");
                ns.color = green;
            });

            NotificationSettings.Create(settings, (NotificationSettings ns) =>
            {
                ns.type = EntityNotificationType.PRODUCER;
            });

            Messenger.AddListener<NEntityNotification>(OnEntityNotification);
            Messenger.AddListener<NRemovedEntity>(OnEntityRemoved);
            Messenger.AddListener<NLevelLoading>(OnLevelLoading);
            Messenger.AddListener<CUnloadLevel>(OnUnloadLevel);
        }

        /// <summary>
        /// Hide rather than HideAndDespawn is the callback here, so the windows only drop their
        /// owner links and none is despawned one by one; the whole pool is reset after the loop
        /// instead. OnLevelLoading does the same for its own message.
        /// </summary>
        private void OnUnloadLevel(CUnloadLevel msg)
        {
            foreach (var go in pool.Actives)
            {
                NotificationWindow window = go.GetComponent<NotificationWindow>();
                window.OnHide = Hide;
                window.Hide();
            }
            pool.Reset();
        }

        private void OnLevelLoading(NLevelLoading msg)
        {
            foreach (var go in pool.Actives)
            {
                NotificationWindow window = go.GetComponent<NotificationWindow>();
                window.OnHide = Hide;
                window.Hide();
            }

            pool.Reset();
        }

        private void OnEntityRemoved(NRemovedEntity msg)
        {
            // Matching windows are gathered first and hidden in a second loop, so pool.Actives is
            // not being enumerated while a hide callback may despawn from it.
            List<NotificationWindow> windows = new List<NotificationWindow>(10);

            // check if an active window is related to this entity
            foreach (var go in pool.Actives)
            {
                NotificationWindow window = go.GetComponent<NotificationWindow>();

                if (window.owner == msg.entity)
                {
                    windows.Add(window);
                }
            }

            foreach (var window in windows)
            {
                window.OnHide = HideAndDespawn;
                window.Hide();
            }
        }

        /// <summary>
        /// OnHide is cleared before despawning so a later hide does not call back into a pooled
        /// window. owner is cleared so a reused window cannot match the removed entity, and the
        /// owner lets go of the window so it can be notified again.
        /// </summary>
        public void HideAndDespawn(NotificationWindow window)
        {
            window.OnHide = null;
            pool.Despawn(window.gameObject);
            if (window.owner != null) window.owner.Notification = null;
            window.owner = null;
        }

        /// <summary>
        /// Unlike HideAndDespawn, this leaves the object in the pool's active set; both of its uses
        /// here are followed by a pool reset.
        /// </summary>
        public void Hide(NotificationWindow window)
        {
            window.OnHide = null;
            if (window.owner != null) window.owner.Notification = null;
            window.owner = null;
        }

        /// <summary>
        /// Display data for one notification type. Instances are made through Create, so each one
        /// is added to the list before the callback fills it.
        /// </summary>
        public class NotificationSettings
        {
            public Sprite icon;
            public string text { get; private set; }
            public EntityNotificationType type;
            public Color color;
            private int localizationKey;

            public static void Create(List<NotificationSettings> list, Action<NotificationSettings> callback)
            {
                NotificationSettings ns = new NotificationSettings();
                list.Add(ns);

                callback(ns);
            }

            /// <summary>
            /// text is assigned whenever Loc.Get calls back with the string for the key; until then
            /// it keeps its previous value, which is null for a fresh instance.
            /// </summary>
            public void SetLocalizationKey(int key)
            {
                localizationKey = key;

                Loc.Get(localizationKey, (string str) =>
                {
                    text = str;
                });
            }
        }

        /// <summary>
        /// Resolves a message to one outcome by whether show is set and whether the entity already
        /// has an active window: hide and despawn it, restyle and reshow it, spawn a new one, or do
        /// nothing. A hide request for an entity without a window falls through every branch.
        /// Nothing happens while UIPanelEditor.inEditor is set.
        /// </summary>
        private void OnEntityNotification(NEntityNotification notification)
        {
            if(UIPanelEditor.inEditor) return;

            NotificationWindow entityWindow = null;
            // The count is taken once, since the loop does not change the pool.
            int activesCount = pool.Actives.Count;
            GameObject go = null;
            int index;

            // check if an active window is related to this entity
            for (index = 0; index < activesCount; index++)
            {
                go = pool.Actives[index];
                NotificationWindow window = go.GetComponent<NotificationWindow>();

                if (window.owner == notification.entity)
                {
                    entityWindow = window;
                    break;
                }
            }

            if (!notification.show && entityWindow != null)
            {
                entityWindow.OnHide = HideAndDespawn;
                entityWindow.Hide();
                return;
            }

            // Unknown types stop here, so neither an update nor a spawn happens for them.
            NotificationSettings settings = GetSettings(notification.type);

            if (settings == null)
            {
                return;
            }


            if (notification.show && entityWindow != null)
            {
                // Only a change of type re-applies settings. For example, a window showing
                // BREAKDOWN that gets POWER_SHORTAGE is restyled, while a repeat BREAKDOWN just
                // runs ReShow.
                if (notification.type != entityWindow.notificationType)
                {
                    entityWindow.Show(settings);
                }

                entityWindow.ReShow();
                return;
            }

            if (notification.show && entityWindow  == null)
            {
                GameObject spawned = null;
                // If the pool gives no object, the notification is dropped. The canvas scaler and
                // owner are set before Show runs.
                if (pool.Spawn(ref spawned))
                {
                    spawned.SetActive(true);
                    entityWindow = spawned.GetComponent<NotificationWindow>();
                    entityWindow.canvasScaler = canvasScaler;
                    entityWindow.owner = notification.entity;
                    entityWindow.Show(settings);
                    entityWindow.ReShow();
                }
                return;
            }
        }

        /// <summary>
        /// Linear search returning the first entry of the type, so OVERLOADED resolves to the third
        /// entry created in the constructor. Returns null when no entry matches.
        /// </summary>
        private NotificationSettings GetSettings(EntityNotificationType type)
        {
            int count = this.settings.Count;
            NotificationSettings settings = null;
            for (int i = 0; i < count; i++)
            {
                settings = this.settings[i];

                if(settings.type == type)
                {
                    return settings;
                }
            }

            return null;
        }
    }
}
