using System;
using System.Collections.Generic;
using DG.Tweening;
using SollaVik;
using Zalvivo.Data;
using Zalvivo.Interfaces;
using Zalvivo.Managers;
using UnityEngine;

namespace Zalvivo.Behaviours.Entities
{
    /// <summary>
    /// One pulse on its way along a line; the PowerVizItem that moves it reads and sets these.
    /// </summary>
    public class PulseData
    {
        public GameObject pulseGO;
        public Mesh pulseMesh;
        public LinkedListNode<ICircuitEntityBehaviour> currentNode;
        public CableBehaviour currentCable;
        /// <summary>
        /// The line walked, null once the pulse is despawned.
        /// </summary>
        public LineData line;
        /// <summary>
        /// The line's entities in the order walked, from the source end.
        /// </summary>
        public LinkedList<ICircuitEntityBehaviour> path = new LinkedList<ICircuitEntityBehaviour>();
    }

    /// <summary>
    /// Sends pulses of power along the lines that carry current, one pulse per line at a time: from
    /// the source end (a producer, else the end that is not a consumer) over each cable to the
    /// entity at the far end. A hop is animated by the vizItem of the cable it crosses, the last
    /// one by the end entity's.
    /// </summary>
    public class LinePulseManager
    {
        private const float PULSE_INTERVAL = 1f;
        private const float MIN_CURRENT = 0.01f;

        private Transform parent;
        private LevelManager levelMan;
        private EntityManager entityMan;

        private List<PulseData> pool = new List<PulseData>();
        private Dictionary<LineData, PulseData> active = new Dictionary<LineData, PulseData>();
        private List<ICircuitEntityBehaviour> entities = new List<ICircuitEntityBehaviour>(100);
        private Action<PulseData> onHop;
        private Action<PulseData> onEnd;
        private float timer;

        public LinePulseManager(Transform root, LevelManager level, EntityManager entityManager, LineManager lineManager)
        {
            parent = GOAssembler.Create().SetName("Pulses").SetParent(root, true).transform;
            levelMan = level;
            entityMan = entityManager;
            onHop = Hop;
            onEnd = DespawnPulse;

            Messenger.AddListener<NLevelLoaded>(OnLevelLoaded);
            Messenger.AddListener<NLevelUnloading>(OnLevelUnloading);
        }

        private void OnLevelLoaded(NLevelLoaded msg)
        {
            timer = 0f;
            levelMan.OnUpdate -= Update;
            levelMan.OnUpdate += Update;
        }

        private void OnLevelUnloading(NLevelUnloading msg)
        {
            levelMan.OnUpdate -= Update;

            // Vizitems may still hold these, so they are dropped rather than pooled again.
            foreach (PulseData data in active.Values)
            {
                data.line = null;
                data.pulseGO.transform.DOKill();
                UnityEngine.Object.Destroy(data.pulseGO);
            }
            active.Clear();
        }

        /// <summary>
        /// Game time, so no new pulses start while the game is paused.
        /// </summary>
        private void Update()
        {
            timer += HyperTime.deltaTime;
            if (timer < PULSE_INTERVAL)
                return;
            timer = 0f;

            entities.Clear();
            entityMan.GetEntitiesOnBoard(ref entities);

            for (int i = 0; i < entities.Count; i++)
            {
                ICircuitEntityBehaviour entity = entities[i];
                if (entity is CableBehaviour)
                    continue;

                for (int j = 0; j < entity.LineCount; j++)
                {
                    LineData line = entity.GetLine(j);
                    if (line != null && !active.ContainsKey(line))
                        TrySpawn(line);
                }
            }
        }

        private void TrySpawn(LineData line)
        {
            LinkedList<ICircuitEntityBehaviour> segments = line.segments;
            if (segments.Count < 3 || segments.First.Value is CableBehaviour || segments.Last.Value is CableBehaviour)
                return;

            bool forward = !Is(segments.First.Value, EntityType.CONSUMER) && !Is(segments.Last.Value, EntityType.PRODUCER);
            if (!forward && (Is(segments.Last.Value, EntityType.CONSUMER) || Is(segments.First.Value, EntityType.PRODUCER)))
                return;

            ICircuitEntityBehaviour end = forward ? segments.Last.Value : segments.First.Value;
            if (end.vizItem == null)
                return;

            for (LinkedListNode<ICircuitEntityBehaviour> node = segments.First.Next; node != segments.Last; node = node.Next)
            {
                CableBehaviour cable = node.Value as CableBehaviour;
                if (cable == null || !Carries(cable))
                    return;
            }

            Spawn(line, forward);
        }

        private static bool Is(ICircuitEntityBehaviour entity, EntityType tag)
        {
            return entity.Data.Type.HasTag(tag);
        }

        private bool Carries(CableBehaviour cable)
        {
            return cable.vizItem != null && cable.isConnected && !cable.isDisrupted && cable.Current > MIN_CURRENT;
        }

        private void Spawn(LineData line, bool forward)
        {
            PulseData data;
            if (pool.Count > 0)
            {
                data = pool[pool.Count - 1];
                pool.RemoveAt(pool.Count - 1);
            }
            else
            {
                data = new PulseData();
                data.pulseGO = GOAssembler.Create().SetName("Pulse").SetParent(parent, true).gameObject;
            }

            data.line = line;
            data.path.Clear();
            foreach (ICircuitEntityBehaviour entity in line.segments)
            {
                if (forward)
                    data.path.AddLast(entity);
                else
                    data.path.AddFirst(entity);
            }
            data.currentNode = data.path.First;
            data.currentCable = (CableBehaviour)data.currentNode.Next.Value;
            data.pulseGO.SetActive(true);
            active.Add(line, data);

            PowerVizItem viz = data.currentCable.vizItem;
            viz.SetupPulseGO(data, data.currentNode.Value);
            viz.AnimatePulseFromStart(data, onHop);
        }

        /// <summary>
        /// The pulse has reached the edge of the next entity: it crosses the next cable, or moves
        /// into the end entity. A line changed or unpowered on the way ends it.
        /// </summary>
        private void Hop(PulseData data)
        {
            LinkedListNode<ICircuitEntityBehaviour> node = data.line != null ? data.currentNode.Next : null;
            if (node == null)
            {
                DespawnPulse(data);
                return;
            }

            data.currentNode = node;
            CableBehaviour cable = node.Value as CableBehaviour;
            if (cable != null)
            {
                if (node.Next == null || !Carries(cable))
                {
                    DespawnPulse(data);
                    return;
                }
                data.currentCable = cable;
                cable.vizItem.AnimatePulse(data, onHop);
            }
            else if (node.Value.vizItem != null)
            {
                node.Value.vizItem.AnimatePulseToEnd(data, onEnd);
            }
            else
            {
                DespawnPulse(data);
            }
        }

        public void DespawnPulse(PulseData data)
        {
            // A pulse already despawned, or dropped with its level, is left alone.
            if (data.line == null)
                return;

            active.Remove(data.line);
            data.line = null;
            data.path.Clear();
            data.currentNode = null;
            data.currentCable = null;
            data.pulseGO.transform.DOKill();
            data.pulseGO.SetActive(false);
            pool.Add(data);
        }
    }
}
