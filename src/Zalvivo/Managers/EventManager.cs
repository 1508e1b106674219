/*
 * Drives a level's timeline and its updateable events each frame. NSetupComplete supplies modules.
 * Level loading passes these to the timeline and every trigger, then hooks Update to the level
 * manager. Unloading empties the queues, unhooks Update and disposes the triggers. Adding and
 * removing active events goes through queues applied inside Update, so events can change the
 * active set while it is being updated.
 */
using System.Collections.Generic;
using Assets.Scripts.EventSystem.Events;
using UnityEngine;
using SollaVik;

using Zalvivo.Sim;
using Zalvivo.Events;
using Zalvivo.EventTriggers;

namespace Zalvivo.Managers
{
    public class EventManager
    {
        ModuleRefs modules;  
        TimeLine timeLine;
        
        List<IMessageTrigger> eventList = new List<IMessageTrigger>(100);
        List<IUpdateableEvent> _activeEvents = new List<IUpdateableEvent>(100);
        private List<IUpdateableEvent> _toRemove = new List<IUpdateableEvent>(100);
        private List<IUpdateableEvent> _toAdd = new List<IUpdateableEvent>(100);   
        
        public EventManager()
        {
            Messenger.AddListener<NLevelLoading>(OnLevelLoading);
            Messenger.AddListener<NLevelUnloading>(Clear);
            Messenger.AddListener<NSetupComplete>(OnSetupComplete);
        }

        private void OnSetupComplete(NSetupComplete msg)
        {
            // Must arrive before NLevelLoading, because OnLevelLoading hands modules to each Init.
            modules = msg.modules;
        }

        private void Clear(NLevelUnloading msg)
        {
            _activeEvents.Clear();
            _toRemove.Clear();
            _toAdd.Clear();
            // When no level is set, the method returns early, skipping both the unhook and the
            // trigger disposal.
            if(modules.level == null)
                return;
            modules.level.OnUpdate -= Update;

            for (int i = eventList.Count, j = 0; j < i; j++)
            {
                eventList[j].Dispose();
            }
        }

        private void OnLevelLoading(NLevelLoading msg)
        {
            // Removing before adding keeps a reload from hooking Update twice.
            msg.levelManager.OnUpdate -= Update;
            
            timeLine = msg.level.timeLine;
            eventList = msg.level.events;

            timeLine.Init(this, modules);

            for (int i = eventList.Count, j = 0; j < i; j++)
            {
                eventList[j].Init(this, modules);
            }

            msg.levelManager.OnUpdate += Update;
        }

        /// <summary>
        /// Returns true as soon as any entry holds a NotificationAtEntityEvent.
        /// </summary>
        public static bool HasNotificationEvent(List<TimeLineEntry> entries)
        {
            foreach (TimeLineEntry entry in entries)
            {
                foreach (EventBase evt in entry.Events)
                {
                    if (evt is NotificationAtEntityEvent)
                        return true;
                }
            }
            return false;
        }

        public void Update()
        {
            // Order per frame: timeline, then the pending additions, then every active event, then
            // the removals. An event added during this pass first runs next frame. An event
            // removed during the pass has still been updated in this frame if its turn came.
            timeLine.Update(HyperTime.deltaTime);

            int count = 0;
            
            count = _toAdd.Count;
            for (int i = 0; i < count; i++)
            {
                _activeEvents.Add(_toAdd[i]);
            }
            _toAdd.Clear();
            
            count = _activeEvents.Count;
            for (int i = 0; i < count; i++)
            {
                _activeEvents[i].Update(HyperTime.deltaTime);
            }

            count = _toRemove.Count;
            for (int i = 0; i < count; i++)
            {
                // List.Remove drops only the first match, so an event added twice stays active
                // once.
                _activeEvents.Remove(_toRemove[i]);
            }
            _toRemove.Clear();
        }

        public void AddToUpdate(IUpdateableEvent evt)
        {
            _toAdd.Add(evt);
        }

        public void RemoveFromUpdate(IUpdateableEvent evt)
        {
            // An event still waiting to be added is dropped from the queue as well.
            _toAdd.Remove(evt);
            // The removal takes effect at the end of the next Update.
            _toRemove.Add(evt);
        }
    }
}
