/*
 * Draws a frequency meter with one arrow per producer or consumer on the board, placed along the
 * bar by its circuit's Hz, and a row of spheres that swell under the arrows. Messages drive it:
 * setup supplies the modules, level loading and unloading reset the arrows and toggle inLevel, and
 * circuit updates move the arrows. A selection narrows the spheres to one entity's arrow. Arrow
 * tweens set a flag that Update turns into a sphere refresh on the next frame.
 */
using DG.Tweening;
using System.Collections.Generic;
using SollaVik;
using Zalvivo.Data;
using Zalvivo.Interfaces;
using Zalvivo.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace Zalvivo.UI
{
    public class HzMeter : MonoBehaviour
    {
        /// <summary>
        /// The bar spans normalValue ± maxDeviation, so with 50 and 1, 49 Hz maps to the left end
        /// and 51 Hz to the right end.
        /// </summary>
        public float normalValue = 50;
        public float maxDeviation = 1;
        /// <summary>
        /// Used as the duration in seconds of each arrow tween.
        /// </summary>
        public float animationSpeed = 3f;

        public RectTransform[] spheres;

        ObjectPool<GameObject> arrowPool;
        public Transform arrowContainer;
        public GameObject arrowPrefab;
        /// <summary>
        /// Maps each board entity to its arrow, and is cleared together with the pool on level load
        /// and unload.
        /// </summary>
        Dictionary<ICircuitEntityBehaviour, GameObject> arrows;

        ModuleRefs modules;

        /// <summary>
        /// False outside a loaded level, which makes UpdateMeter and UpdateBubbles do nothing.
        /// </summary>
        bool inLevel = false;

        /// <summary>
        /// Entity whose arrow alone drives the spheres; null means every active arrow does.
        /// </summary>
        ICircuitEntityBehaviour selectedBehaviour;

        /// <summary>
        /// Raised by arrow tweens on each step and consumed in Update, so the spheres follow the
        /// moving arrows.
        /// </summary>
        private bool _hzUpdated;

        void Start()
        {
            Messenger.AddListener<NCircuitsUpdated>(msg => UpdateMeter());

            // Pool built from arrowPrefab under arrowContainer and filled now; the prefab itself
            // is then hidden.
            arrowPool = new ObjectPool<GameObject>(arrowContainer, arrowPrefab, 20, true);
            arrowPool.Fill();
            arrowPrefab.SetActive(false);

            arrows = new Dictionary<ICircuitEntityBehaviour, GameObject>(20);

            Messenger.AddListener<NSetupComplete>(OnSetupComplete);
            Messenger.AddListener<NLevelLoading>(OnLoad);
            Messenger.AddListener<NLevelUnloading>(OnUnload);
            Messenger.AddListener<NLevelLoaded>(OnLoaded);
            Messenger.AddListener<NLevelBeforeUnloading>(OnUnloading);
            Messenger.AddListener<NSelectedEntity>(OnSelect);
            Messenger.AddListener<NDeselectedEntity>(OnDeselect);
        }

        void OnSelect(NSelectedEntity msg)
        {
            SetSelectedCircuit(msg.entity);
            UpdateBubbles();
        }

        void OnDeselect(NDeselectedEntity msg)
        {
            SetSelectedCircuit(null);
            UpdateBubbles();
        }

        /// <summary>
        /// Picks the entity whose arrow the spheres follow, and clears the selection for
        /// non-circuit entities or entities without a circuit.
        /// </summary>
        void SetSelectedCircuit(IGameEntityBehaviour entity)
        {
            // A null entity is not an ICircuitEntityBehaviour, so deselecting lands here too.
            if (!(entity is ICircuitEntityBehaviour))
            {
                selectedBehaviour = null;
                return;
            }

            if (entity is IConsumer || entity is IProducer)
                selectedBehaviour = entity as ICircuitEntityBehaviour;

            CircuitData circuit = modules.simulator.CircuitMonitor.GetCircuit(entity as ICircuitEntityBehaviour);

            if (circuit == null)
            {
                selectedBehaviour = null;
                return;
            }

            // Example: A (producer, off), B (wire), C (consumer, off) ends on C as the last match;
            // if A were on, A would be kept.
            if (circuit.consumers + circuit.producers > 0)
            {
                foreach (var circuitEntity in circuit.entities)
                {
                    // Skips entities whose type carries neither the CONSUMER nor the PRODUCER
                    // flag.
                    if ((circuitEntity.Data.Type & (EntityType.CONSUMER | EntityType.PRODUCER)) == 0)
                        continue;

                    selectedBehaviour = circuitEntity;

                    // An entity that is on ends the search; otherwise later matches overwrite this
                    // one.
                    if (circuitEntity.Data.On)
                        break;
                }
            }
            else
            {
                selectedBehaviour = entity as ICircuitEntityBehaviour;
            }
        }

        void OnUnloading(NLevelBeforeUnloading msg)
        {
            // Stops meter and sphere updates before the level is torn down.
            inLevel = false;
        }

        void OnLoaded(NLevelLoaded msg)
        {
            // The first UpdateMeter after load spawns the arrows and places them at once rather
            // than tweening.
            inLevel = true;
            UpdateMeter();
            UpdateBubbles();
        }

        void OnLoad(NLevelLoading msg)
        {
            // Drops the arrow map and resets the pool so the next level starts without arrows, and
            // clears the selection.
            arrows.Clear();
            arrowPool.Reset();
            SetSelectedCircuit(null);
        }

        void OnUnload(NLevelUnloading msg)
        {
            arrows.Clear();
            arrowPool.Reset();
            SetSelectedCircuit(null);
        }

        void OnSetupComplete(NSetupComplete msg)
        {
            modules = msg.modules;
        }

        void UpdateMeter()
        {
            if (!inLevel)
                return;

            List<ICircuitEntityBehaviour> entities = ListPool.pooledList<ICircuitEntityBehaviour>();
            modules.entities.GetEntitiesOnBoard(ref entities);

            // Walks backwards so RemoveAt does not skip the next entity; only producers and
            // consumers keep arrows.
            for (int i = entities.Count - 1; i >= 0; i--)
            {
                if ((entities[i].Data.Type & (EntityType.PRODUCER | EntityType.CONSUMER)) == 0)
                {
                    entities.RemoveAt(i);
                }
            }
            
            foreach (ICircuitEntityBehaviour entity in entities)
            {
                CircuitData circuit = modules.simulator.CircuitMonitor.GetCircuit(entity);

                GameObject arrow;
                bool exists = arrows.TryGetValue(entity, out arrow);

                if (!exists)
                {
                    // A new entity takes an arrow from the pool and keeps it in the map until the
                    // next load or unload.
                    arrowPool.Spawn(ref arrow);

                    arrows.Add(entity, arrow);
                }

                var rt = arrow.transform as RectTransform;

                // Example: with 50 and 1, 50.5 Hz gives (50.5 - 49) / 2 = 0.75 and anything above
                // 51 clamps to 1. An entity without a circuit sits in the middle at 0.5.
                float value = circuit == null ? 0.5f : Mathf.Clamp01((circuit.Hz - (normalValue - maxDeviation)) / (2 * maxDeviation));

                if (entity is IProducer)
                {
                    // A producer's arrow shows only while the producer is on and its circuit has
                    // nonzero production or consumption; consumer arrows are not toggled here.
                    bool active = circuit != null && entity.Data.On && ((circuit.production != 0) || (circuit.consumption != 0));

                    // An arrow that reappears jumps straight to its new spot instead of tweening
                    // from where it was hidden.
                    if (!arrow.activeSelf && active)
                    {
                        var anchors = new Vector2(value, 0);
                        rt.anchorMin = rt.anchorMax = anchors;
                    }
                    
                    arrow.SetActive(active);
                }

                // A freshly spawned arrow is placed at once, centred on its anchor and flipped
                // vertically by the negative Y scale.
                if (!exists)
                {
                    var anchors = new Vector2(value, 0);
                    rt.anchorMin = anchors;
                    rt.anchorMax = anchors;
                    rt.anchoredPosition = Vector2.zero;
                    rt.localScale = new Vector3(1, -1, 1);
                }
                else
                {

                    // Existing arrows tween to the new anchor, and each step sets both anchors and
                    // raises _hzUpdated.
                    DOTween.To(
                    () => rt.anchorMax,
                    anchor => { rt.anchorMax = rt.anchorMin = anchor; _hzUpdated = true; },
                    new Vector2(value, 0), animationSpeed
                );
                }
            }
        }

        void Update()
        {
            // Runs UpdateBubbles at most once per frame, however many tweens stepped.
            if (!_hzUpdated)
                return;

            UpdateBubbles();

            _hzUpdated = false;
        }

        void UpdateBubbles()
        {
            if (!inLevel)
                return;

            // Sphere i sits at i / (count - 1) along the bar and takes the largest Bump against
            // the counted arrows, never going below 0.3.
            for (int i = 0; i < spheres.Length; ++i)
            {
                float scale = 0.3f;

                if (selectedBehaviour != null)
                {
                    GameObject arrow;

                    // A selected entity with no arrow leaves this sphere at the base size of 0.3.
                    if (arrows.TryGetValue(selectedBehaviour, out arrow))
                    {
                        // A hidden selected arrow shrinks this sphere to the base size.
                        if (!arrow.activeSelf)
                        {
                            spheres[i].DOScale(Vector3.one * scale, 0.5f);
                            continue;
                        }

                        Vector2 anchors = (arrow.transform as RectTransform).anchorMax;
                        float x = anchors.x;

                        // Example: with 5 spheres, sphere 2 sits at 0.5, so an arrow at 0.75 gives
                        // exp(-1.25) ≈ 0.29 and the sphere stays at 0.3.
                        scale = Mathf.Max(scale, Bump(i / (float)(spheres.Length - 1), x));
                    }

                }
                else
                {
                    // With no selection, every active arrow counts.
                    foreach (GameObject arrow in arrows.Values)
                    {
                        if (!arrow.activeSelf)
                            continue;

                        float value = (arrow.transform as RectTransform).anchorMax.x;
                        scale = Mathf.Max(scale, Bump(i / (float)(spheres.Length - 1), value));
                    }
                }

                spheres[i].DOScale(Vector3.one * scale, 0.5f);
            }
        }

        /// <summary>
        /// Gaussian bump that peaks at 1 where x equals b, is about 0.82 at a distance of 0.1, and
        /// about 0.29 at a distance of 0.25.
        /// </summary>
        float Bump(float x, float b)
        {
            return Mathf.Exp(-(x - b) * (x - b) * 20);
        }
    }
}
