/*
 * Holds one timeline mark: its time, the events to activate there, and flags for repeating and for
 * firing on rising or falling progress.
 */
using System;
using System.Collections.Generic;
using FullSerializer;
using Zalvivo.Events;
using UnityEngine;

namespace Zalvivo.Events
{
    public class TimeLineEntry
    {
        public float time;

        public bool repeat;

        public bool activateWithProgress = true;

        public bool activateWithStagnation;

        /// <summary>
        /// Runtime-only flag that TimeLine sets once a non-repeating entry has fired.
        /// </summary>
        [NonSerialized]
        public bool done;

        [SerializeField]
        private List<EventBase> events;

        [SerializeField]
        public EventBase evt
        {
            // Appends to events without duplicates; the constructor builds the list, so it exists
            // before this setter runs.
            set
            {
                if (!this.events.Contains(value))
                    this.events.Add(value);
            }
        }

        public TimeLineEntry()
        {
            this.events = new List<EventBase>();
        }

        public List<EventBase> Events
        {
            get
            {
                return this.events;
            }
        }
    }
}
