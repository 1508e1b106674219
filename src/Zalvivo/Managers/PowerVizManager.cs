/*
 * Keeps one pooled flow visual for each circuit entity on the board, spawned when an entity is
 * placed, despawned when it is removed and refreshed on every level update. The entity and its
 * visual are linked both ways, through the vizItems map and the entity's vizItem field, and both
 * links are cleared together on removal. AutoTile picks a flow mesh and rotation for an entity's
 * visual from a fixed table of sixteen mesh indices. OnSetupComplete must run before any placement
 * or level load, because it creates the pool and stores the entity and level managers the handlers
 * use.
 */
using UnityEngine;
using SollaVik;
using System.IO;
using System.Collections.Generic;
using Zalvivo.Sim;
using Zalvivo.Behaviours.Entities;
using Zalvivo.Interfaces;
using Zalvivo.Behaviours;
using Zalvivo.Data;

namespace Zalvivo.Managers
{
    public class PowerVizManager
    {
        /// <summary>
        /// One entry of the mesh table: the mesh name and the rotation in degrees handed to
        /// SetMeshData.
        /// </summary>
        private class MeshRotation
        {
            public string meshName;
            public float rotation;

            public MeshRotation(string mName, float rot)
            {
                meshName = mName;
                rotation = rot;
            }
        }

        private Transform parent;
        /// <summary>
        /// Maps mesh index to mesh name and rotation. It is filled once in the constructor with
        /// keys 0 to 15.
        /// </summary>
        private Dictionary<int, MeshRotation> meshRotationIndex;
        /// <summary>
        /// Maps each entity to its visual; the reverse link is the entity's vizItem field.
        /// </summary>
        private Dictionary<ICircuitEntityBehaviour, PowerVizItem> vizItems;
        private ObjectPool<GameObject> pool;
        /// <summary>
        /// Reused by Update, which clears and refills it each frame.
        /// </summary>
        private List<ICircuitEntityBehaviour> entities;
        private LevelManager levelMan;
        private EntityManager entityMan;
        private GameObject flowPrefab;

        public PowerVizManager(Transform root)
        {
            Messenger.AddListener<NLevelLoaded>(OnLevelLoaded);
            Messenger.AddListener<NPlacedEntity>(OnPlacedEntity);
            Messenger.AddListener<NRemovedEntity>(OnRemovedEntity);
            Messenger.AddListener<NSetupComplete>(OnSetupComplete);

            parent = GOAssembler.Create().SetName("PowerViz").SetParent(root, true).transform;

            flowPrefab = GOAssembler.Create()
                                    .SetName("Flow")
                                    .SetParent(parent, true)
                                    .SetActive(false)
                                    .SetMaterial(ResourceManager.LoadMaterial("VertexColor"))
                                    .SetRotation(270f, 0f, 0f)
                                    .gameObject;

            vizItems = new Dictionary<ICircuitEntityBehaviour, PowerVizItem>(100);
            entities = new List<ICircuitEntityBehaviour>(300);

            meshRotationIndex = new Dictionary<int, MeshRotation>();

            // Index 0 is stored with an empty name, but AutoTile handles it before reading the
            // table.
            AddIndex(0, string.Empty, 0f); // Empty
            AddIndex(5, "FlowFull", 0f);
            AddIndex(10, "FlowFull", 90f);
            AddIndex(1, "FlowHalf", 180f);
            AddIndex(2, "FlowHalf", 270f);
            AddIndex(4, "FlowHalf", 0f);
            AddIndex(8, "FlowHalf", 90f);
            AddIndex(3, "FlowTurn", 270f);
            AddIndex(6, "FlowTurn", 0f);
            AddIndex(12, "FlowTurn", 90f);
            AddIndex(9, "FlowTurn", 180f);
            AddIndex(11, "FlowIntersectTri", 180f);
            AddIndex(7, "FlowIntersectTri", 270f);
            AddIndex(14, "FlowIntersectTri", 0f);
            AddIndex(13, "FlowIntersectTri", 90f);
            AddIndex(15, "FlowIntersectQuad", 0f);
        }

        private void OnSetupComplete(NSetupComplete msg)
        {
            entityMan = msg.modules.entities;
            levelMan = msg.modules.level;

            // Objects spawned later are read with GetComponent<PowerVizItem>, so the component is
            // added to the prefab before the pool is built and filled from it.
            PowerVizItem flow = flowPrefab.AddComponent<PowerVizItem>();
            flow.SetupPrefab(msg.modules.linePulseManager);

            pool = new ObjectPool<GameObject>(parent, flowPrefab, 30, true);
            pool.Fill();
        }

        private void OnLevelLoaded(NLevelLoaded msg)
        {
            // Adds Update to the level's update event on each level load.
            levelMan.OnUpdate += Update;
        }

        private void OnInitialiseViz(GameObject go)
        {
            PowerVizItem viz = go.GetComponent<PowerVizItem>();
            viz.Setup();
        }

        /// <summary>
        /// Entities are tested as consumer, then producer, then cable, and each gets the update
        /// that fits it. Entities without a registered visual, or of none of these types, are
        /// skipped.
        /// </summary>
        private void Update()
        {
            entities.Clear();
            entityMan.GetEntitiesOnBoard<ICircuitEntityBehaviour>(ref entities);

            int entitiesCount = entities.Count;

            for (int i = 0; i < entitiesCount; i++)
            {
                ICircuitEntityBehaviour circuitEntity = entities[i];
                PowerVizItem viz = null;
                int key = -1;

                ConsumerBehaviour consumer = circuitEntity as ConsumerBehaviour;
                ProducerBehaviour producer = circuitEntity as ProducerBehaviour;
                CableBehaviour cable = circuitEntity as CableBehaviour;

                if (consumer != null)
                {
                    Point coord = consumer.Data.Coord;
                    key = coord.GetHashCode();

                    if (vizItems.TryGetValue(consumer, out viz))
                    {
                        viz.UpdateHouse(consumer);
                    }

                    continue;
                }

                if (producer != null)
                {
                    Point coord = producer.Data.Coord;
                    key = coord.GetHashCode();

                    if (vizItems.TryGetValue(producer, out viz))
                    {
                        viz.UpdatePlant(producer.Data);
                    }

                    continue;
                }

                if (cable != null)
                {
                    key = cable.Data.Coord.GetHashCode();

                    if (vizItems.TryGetValue(cable, out viz))
                    {
                        viz.UpdateCable(cable.Data);
                    }

                    continue;
                }
            }
        }

        private void OnRemovedEntity(NRemovedEntity msg)
        {
            ICircuitEntityBehaviour circuitEntity = msg.entity as ICircuitEntityBehaviour;

            if (circuitEntity == null) return;

            PowerVizItem viz = null;

            // The map entry and both links are cleared together, so neither the entity nor the
            // pooled object keeps pointing at the other once the object is reused.
            if (vizItems.TryGetValue(circuitEntity, out viz))
            {
                pool.Despawn(viz.gameObject);
                viz.Reset();
                vizItems.Remove(circuitEntity);
                viz.entity = null;
                circuitEntity.vizItem = null;
            }
        }

        private void OnPlacedEntity(NPlacedEntity msg)
        {
            ICircuitEntityBehaviour circuitEntity = msg.entity as ICircuitEntityBehaviour;

            if (circuitEntity == null) return;

            GameObject go = null;

            if (pool.Spawn(ref go))
            {
                PowerVizItem viz = go.GetComponent<PowerVizItem>();
                viz.Setup();
                Vector3 tempPos = msg.entity.transform.position;
                // The visual is placed 0.0005 units above the entity's position; an entity at y 0
                // puts it at 0.0005.
                tempPos.y += 0.0005f;

                GOAssembler.Modify(go)
                        .SetPosition(tempPos);

                // If the entity is already registered, the spawned object is set up and positioned
                // but not linked.
                if (!vizItems.ContainsKey(circuitEntity))
                {
                    viz.Initialise(levelMan.Grid, msg.entity);
                    vizItems.Add(circuitEntity, viz);
                    viz.entity = circuitEntity;
                    viz.entity.vizItem = viz;
                }
            }
        }

        /// <summary>
        /// Does nothing if no entity stands at the coordinate or the entity has no visual. Index 0
        /// passes "NoMesh" instead of the table entry, and an index outside the table, such as 16,
        /// changes nothing. For example, 6 gives FlowTurn at 0 degrees and 12 gives FlowTurn at 90.
        /// </summary>
        public void AutoTile(Zalvivo.Sim.Point entityCoord, int meshIndex)
        {
            ICircuitEntityBehaviour circuitEntity;
            PowerVizItem viz = null;

            if (!entityMan.GetEntityOnBoardAt(entityCoord, out circuitEntity)) return;
            if (!vizItems.TryGetValue(circuitEntity, out viz)) return;

            if (meshIndex == 0)
            {
                viz.SetMeshData(meshIndex, "NoMesh", 0f);
                return;
            }

            MeshRotation config = null;

            if (meshRotationIndex.TryGetValue(meshIndex, out config))
            {
                viz.SetMeshData(meshIndex, config.meshName, config.rotation);
            }
        }

        /// <summary>
        /// Dictionary.Add throws on a repeated key, so each index can be added only once.
        /// </summary>
        private void AddIndex(int meshIndex, string meshName, float rotation)
        {
            meshRotationIndex.Add(meshIndex, new MeshRotation(meshName, rotation));
        }
    }
}
