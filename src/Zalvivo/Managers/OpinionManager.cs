/*
 * Shows short localized opinion lines in notification windows of consumer entities, at most one
 * per interval and only after a spell without player activity. A timer counted down in Update
 * decides when an opinion is due. Selection, camera, production and placement messages call
 * ResetInactive, which pushes the timer back and closes the opinion currently shown. When a
 * notification window shows, OnNotification picks a negative line for power shortage and a
 * positive one for the happy type, and ActivatePopup records which entity holds the window.
 * OnSetupComplete must have run before a level plays, since the Update hook and the circuit check
 * use the modules it stores.
 */
using UnityEngine;
using System;
using SollaVik;
using Zalvivo.Data;
using Zalvivo.Behaviours.Entities;
using Zalvivo.Interfaces;
using Zalvivo.Sim;

namespace Zalvivo.Managers
{
    public class OpinionManager
    {
        /// <summary>
        /// Seconds of quiet needed before the first opinion and after any activity.
        /// </summary>
        private const float inactiveTime = 2f;
        /// <summary>
        /// Seconds between opinions once the player stays quiet.
        /// </summary>
        private const float intervalTime = 10f;

        private CircuitMonitor circuitMonitor;
        private LevelManager levelManager;
        private float timer;
        private IGameEntityBehaviour currentBehaviour;
        private EntityNotificationType currentType;
        private bool opinionsActive;
        private string[] negativeOpinions;
        private string[] positiveOpinions;
        private bool shouldShow;

        public OpinionManager()
        {
            // Each slot is filled whenever its Loc.Get callback runs and stays null until then.
            negativeOpinions = new string[9];
            Loc.Get(2017, (str) => { negativeOpinions[0] = str; });
            Loc.Get(2018, (str) => { negativeOpinions[1] = str; });
            Loc.Get(2019, (str) => { negativeOpinions[2] = str; });
            Loc.Get(2020, (str) => { negativeOpinions[3] = str; });
            Loc.Get(2021, (str) => { negativeOpinions[4] = str; });
            Loc.Get(2022, (str) => { negativeOpinions[5] = str; });
            Loc.Get(2023, (str) => { negativeOpinions[6] = str; });
            Loc.Get(2024, (str) => { negativeOpinions[7] = str; });
            Loc.Get(2025, (str) => { negativeOpinions[8] = str; });

            positiveOpinions = new string[6];
            Loc.Get(2026, (str) => { positiveOpinions[0] = str; });
            Loc.Get(2027, (str) => { positiveOpinions[1] = str; });
            Loc.Get(2028, (str) => { positiveOpinions[2] = str; });
            Loc.Get(2029, (str) => { positiveOpinions[3] = str; });
            Loc.Get(2030, (str) => { positiveOpinions[4] = str; });
            Loc.Get(2031, (str) => { positiveOpinions[5] = str; });

            Messenger.AddListener<NLevelLoaded>(OnLevelLoaded);
            Messenger.AddListener<NLevelBeforeUnloading>(OnLevelUnloading);
            Messenger.AddListener<NPlayLevel>(OnPlayLevel);
            Messenger.AddListener<NSetupComplete>(OnSetupComplete);

            Messenger.AddListener<NSelectedEntity>((NSelectedEntity msg) =>
            {
                ResetInactive();
            });

            Messenger.AddListener<NCameraPositionChange>((NCameraPositionChange msg) =>
            {
                ResetInactive();
            });

            Messenger.AddListener<NCameraZoomChange>((NCameraZoomChange msg) =>
            {
                ResetInactive();
            });

            Messenger.AddListener<NProductionChanged>((NProductionChanged msg) =>
            {
                ResetInactive();
            });

            Messenger.AddListener<NPlacedEntity>((NPlacedEntity msg) =>
            {
                ResetInactive();
            });

            Messenger.AddListener<NRemovedEntity>((NRemovedEntity msg) =>
            {
                ResetInactive();
            });
        }

        private void OnSetupComplete(NSetupComplete msg)
        {
            this.circuitMonitor = msg.modules.simulator.CircuitMonitor;
            this.levelManager = msg.modules.level;
        }

        private void OnNotificationClose(NNotificationClose msg)
        {
            // Releases the tracked consumer so that ActivatePopup links the next window afresh.
            if(msg.entity != currentBehaviour) return;
            if(currentBehaviour == null) return;
            if(currentType == msg.type) return;

            currentBehaviour.Notification = null;
            currentBehaviour = null;
            currentType = EntityNotificationType.NONE;
        }

        private void OnNotification(NNotificationShow msg)
        {
            IGameEntityBehaviour selected = EntitySelector.CurrentlySelected;

            // While no opinion is due, or while a consumer-tagged entity is selected, a show for
            // the tracked entity whose type differs from currentType closes that window instead of
            // filling it.
            if(!shouldShow || (selected != null && EntityTypeHelper.HasTag(selected.Data.Type, EntityType.CONSUMER)))
            {
                if(msg.entity != currentBehaviour) return;
                if(currentBehaviour == null) return;
                if(currentType == msg.type) return;

                msg.window.Close();
                return;
            }

            // Only entities whose base type is CONSUMER get opinions.
            if(EntityTypeHelper.GetBaseType(msg.entity.Data.Type) != EntityType.CONSUMER) return;

            // A shortage on a circuit whose Hz is balanced gets no complaint; an entity with no
            // circuit found still does.
            if(msg.type == EntityNotificationType.POWER_SHORTAGE)
            {
                CircuitData circuitData = circuitMonitor.GetCircuit((ICircuitEntityBehaviour)msg.entity);

                if(circuitData != null && HzMonitor.GetStatus(circuitData.Hz) == HzMonitor.HzBalanceStatus.Balanced)
                {
                    return;
                }
            }

            switch (msg.type)
            {
                case EntityNotificationType.POWER_SHORTAGE:
                    ActivatePopup(msg.window, false);
                    break;
                case EntityNotificationType.HAPPY:
                    ActivatePopup(msg.window, true);
                    break;
            }

            // Recorded even for types that open no popup.
            currentType = msg.type;
        }

        private void OnLevelLoaded(NLevelLoaded msg)
        {
            opinionsActive = msg.level.levelData.showOpinions;

            // Entities come back from their pool, so the window tracked in the last level is let go.
            if(currentBehaviour != null) currentBehaviour.Notification = null;
            currentBehaviour = null;

            // Notification listeners are added only for levels that show opinions.
            // OnLevelUnloading removes them under the same flag, so opinionsActive must not change
            // between the two.
            if(!opinionsActive) return;

            Messenger.AddListener<NNotificationShow>(OnNotification);
            Messenger.AddListener<NNotificationClose>(OnNotificationClose);

            timer = inactiveTime;
            shouldShow = false;
        }

        private void OnPlayLevel(NPlayLevel msg)
        {
            levelManager.OnUpdate += Update;
        }

        private void OnLevelUnloading(NLevelBeforeUnloading msg)
        {
            // The Update hook is added by OnPlayLevel whatever the level's opinion setting is, so
            // it is always removed; only listeners that OnLevelLoaded added are removed after it.
            levelManager.OnUpdate -= Update;

            if(!opinionsActive) return;

            Messenger.RemoveListener<NNotificationShow>(OnNotification);
            Messenger.RemoveListener<NNotificationClose>(OnNotificationClose);
        }

        private void Update()
        {
            // For example, starting at 2, after 2 seconds of HyperTime shouldShow turns true and
            // the timer restarts at 10.
            timer -= HyperTime.deltaTime;

            if(timer <= 0f)
            {
                shouldShow = true;
                timer = intervalTime;
            }
        }

        private void ResetInactive()
        {
            // Raises the timer to at least inactiveTime and never lowers it: 0.5 becomes 2, while
            // 7 stays 7.
            timer = timer > inactiveTime ? timer : inactiveTime;

            // The closed line lets go of its house, so the house is notified, and may speak, again.
            if(currentBehaviour != null)
            {
                if(currentBehaviour.Notification != null) currentBehaviour.Notification.Close();
                currentBehaviour.Notification = null;
                currentBehaviour = null;
            }
        }

        private void ActivatePopup(NotificationWindow window, bool positive)
        {
            window.textField.text = GetOpinion(positive);

            // Rebuilds the canvases with the new text before the window opens.
            UnityEngine.Canvas.ForceUpdateCanvases();

            window.Open();
            // Clearing the flag makes the next opinion wait for the following interval.
            shouldShow = false;

            // Only the window's owner is tracked. A previous consumer has its Notification link
            // cleared, so this manager holds one consumer at a time.
            if(currentBehaviour != window.owner)
            {
                if(currentBehaviour != null)
                {
                    currentBehaviour.Notification = null;
                }

                currentBehaviour = window.owner;
                currentBehaviour.Notification = window;
            }
        }

        private string GetOpinion(bool positive)
        {
            int count = positive ? positiveOpinions.Length : negativeOpinions.Length;
            // Random.Range with ints excludes the upper bound, so the index runs from 0 to 8 for
            // negative lines and from 0 to 5 for positive ones.
            int i = UnityEngine.Random.Range(0, count);

            return positive ? positiveOpinions[i] : negativeOpinions[i];
        }
    }
}
