/*
 * Fires timeline entries as the score's progress passes their time marks. Init initializes every
 * event of every entry, passing that entry along. Each Update multiplies ScoreManager.Progress by
 * 100 and activates entries crossed since the previous Update, upward or downward according to
 * each entry's flags.
 */
using System;
using System.Collections.Generic;
using FullSerializer;
using SollaVik;
using Zalvivo.Events;
using Zalvivo.Managers;
using Zalvivo.Sim;
using UnityEngine;

namespace Zalvivo.Events
{
    [fsObject(MemberSerialization = fsMemberSerialization.OptIn)]
    public class TimeLine
    {
        [SerializeField]
        private List<TimeLineEntry> _timeLine = new List<TimeLineEntry>();

        private float _time = 0.0f;
        private float _lastTime = 0.0f;

        private const float _endTime = 100.0f;

        private ScoreManager _scoreManager;

        // Use this for initialization
        public void Init(EventManager eventManager, ModuleRefs refs)
        {
            _scoreManager = refs.scoreManager;

            this._time = 0.0f;

            foreach (TimeLineEntry entry in this._timeLine)
            {
                foreach(EventBase evt in entry.Events)
                {
                    if (evt != null)
                    {
                        evt.Init(refs, entry);
                    }
                }
            }
        }

        public void Update(float deltaTime)
        {
            _lastTime = _time;
            // For example, a Progress of 0.41 gives a time of 41.
            this._time = this._scoreManager.Progress * _endTime;

            TimeLineEntry entry = null;

            for (int i = 0, count = _timeLine.Count; i < count; i++)
            {
                entry = this._timeLine[i];

                if (entry == null)
                {
                    continue;
                }

                if (entry.done)
                {
                    continue;
                }

                // Progress mode fires when time rises past entry.time (last 38, now 41, entry 40
                // fires); stagnation mode fires when it falls past it (last 42, now 39, entry 40
                // fires). One strict and one non-strict bound keep a single crossing from firing
                // twice.
                if ((entry.activateWithProgress && (entry.time <= this._time && entry.time > this._lastTime)) || (entry.activateWithStagnation && (entry.time >= this._time && entry.time < this._lastTime)))
                {
                    foreach (EventBase evt in entry.Events)
                    {
                        if (evt != null)
                        {
                            evt.Activate();
                        }
                    }

                    // Non-repeating entries are marked done and skipped from then on; repeating
                    // ones fire on every crossing.
                    if (!entry.repeat)
                    {
                        entry.done = true;
                    }
                }
            }
        }

        public List<TimeLineEntry> TimeLineEntries
        {
            get
            {
                return this._timeLine;
            }
        }
    }
}
