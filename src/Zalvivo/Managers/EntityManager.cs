using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Zalvivo.Sim;
using Zalvivo.Interfaces;
using Zalvivo.Behaviours.Entities;
using Zalvivo.Data;

using Random = UnityEngine.Random;

namespace Zalvivo.Managers
{
    /**
    * Manager that handles logic regarding spawning, updating and removing of game entities.
    */
    public class EntityManager
    {
        /* Definitions of the different game entities.
         * An entity is spawned by cloning one of these definitions.
         * We need to know the starting values of a particular entity type.
         */
        IEnumerable<IGameEntityDefinition> definitions;

        /* A pooling machine.
         * Pools are created for each entity type when they are loaded
         */
        SollaVik.PoolManager<EntityType> poolBoy;
        
        /* List of currently spawned entities. This might differ from the list of all placed entities. */
        List<IGameEntityBehaviour> spawnedEntities;
        
        /* List of all placed entities */
        List<IGameEntityBehaviour> placedEntities;

        /* Entities are created through the entity factory */
        EntityFactory factory;

        /* The updater runs in the gameloop update */
        EntityUpdater updater;

        /* Handles the invoice for each entity */
        public WireManager wireManager;

        /* Entity selection machine */
        EntitySelector selector;

        /* What transform to use as parent */
        Transform poolContainer;

        /* What transform to use as parent */
        Transform spawnContainer;

        /* Container for all the modules that is present in the board right now */
        ModuleRefs modules;

        /* automatically removes unsupported entities after unloading */
        AutoTiler autoTiler;

        /** Messages */
        NPlacedEntity nPlacedEntityMsg;
        NSpawnedEntity nSpawnedEntityMsg;
        NRemovedEntity nRemovedEntityMsg;

        // CONSTRUCTOR
        public EntityManager(Transform parent)
        {
            // Entity instances live under this container; pooled instances sit under a separate
            // root so the two sets never mix.
            spawnContainer = SollaVik.GOAssembler.Create().SetName("Entities").SetParent(parent, true).transform; 

            poolContainer = SollaVik.GOAssembler.Create().SetName("Pool").transform;
            // Pools are keyed by EntityType, so each type has exactly one pool; all SWEDEN-tagged
            // types share the single SWEDEN pool.
            poolBoy = new SollaVik.PoolManager<EntityType>();

            // Message objects are created once and reused for every dispatch, so a listener must
            // not keep the message past its handler call.
            nPlacedEntityMsg = new NPlacedEntity();
            nSpawnedEntityMsg = new NSpawnedEntity();
            nRemovedEntityMsg = new NRemovedEntity();

            spawnedEntities = new List<IGameEntityBehaviour>(100);
            placedEntities = new List<IGameEntityBehaviour>(100);

            selector = new EntitySelector(parent);
            autoTiler = new AutoTiler(this);
        }

        public void AddListeners()
        {
            SollaVik.Messenger.AddListener<NDefaultDataLoaded>(OnDefaultsLoaded);
            SollaVik.Messenger.AddListener<NLevelLoading>(OnLevelLoading);
            SollaVik.Messenger.AddListener<NLevelLoaded>(OnLevelLoaded);
            SollaVik.Messenger.AddListener<NLevelUnloading>(OnLevelUnloading);
            SollaVik.Messenger.AddListener<NSetupComplete>(OnSetupComplete);
        }

        void OnSetupComplete(NSetupComplete msg)
        {
            modules = msg.modules;

            // Factory and updater exist only after setup completes; Spawn or Update called before
            // this point has no factory or updater to use.
            factory = new EntityFactory(msg.modules);
            updater = new EntityUpdater(msg.modules.simulator, modules);

            // register the autotilers
            System.Action<Point, int> autoTile = modules.constructor.AutoTile;
            autoTile += msg.modules.powerViz.AutoTile;

            autoTiler.OnProcess(autoTile);
        }

        /**
        * Destroys game objects and kills all event handlers
        */
        public void Dispose()
        {
            modules.repairer.Dispose();
            modules.constructor.Dispose();
            selector.Dispose();
        }

        /**
        * Update function
        */
        public void Update()
        {
            modules.repairer.Update();
            updater.Update();
        }

        /**
        * When the level unloads
        */
        void OnLevelUnloading(NLevelUnloading msg)
        {
            // Unhooking before clearing keeps Update from running against a board that is being
            // emptied.
            modules.level.OnUpdate -= Update;

            ClearBoard();
        }

        /**
        * When default data has finished loading. Creates the pools
        * @param NDefaultsLoaded notification object
        */
        void OnDefaultsLoaded(NDefaultDataLoaded msg)
        {
            // Several definitions may share a type; the cache makes sure only one pool is created
            // per type, using the first definition's prefab.
            List<EntityType> cache = new List<EntityType>(10);

            foreach(var definition in msg.data.entities)
            {
                if (cache.Contains(definition.Type)) continue;

                CreatePool(definition.Type, definition.PrefabName, msg.data.poolSize);

                cache.Add(definition.Type);
            }

            // Definitions are stored only after all pools exist, so GetDefinition returns nothing
            // until default data has loaded.
            definitions = msg.data.entities;
        }

        /**
        * When a new level will be loaded
        * @param NLevelLoading notification object
        */
        void OnLevelLoading(NLevelLoading msg)
        {
            // The previous level's entities go back to their pools before the new stage is placed,
            // so tiles and lists start empty.
            ClearBoard();

            PlaceOnBoard(msg.level.stage);

            // Auto-tiling runs once after the whole stage is placed, so each tile sees all of its
            // neighbours.
            AutoTile();
        }

        /**
        * When a level has loaded
        */
        void OnLevelLoaded(NLevelLoaded msg)
        {
            // add update listener
            modules.level.OnUpdate += Update;
        }

        public void AutoTile()
        {
            // The list is sized by the placed count but filled from the spawned list; spawned
            // entities that are not placed are tiled too.
            List<IGameEntityBehaviour> entities = new List<IGameEntityBehaviour>(NumPlacedEntities);

            GetEntities<IGameEntityBehaviour>(ref entities);

            // Producers and consumers are tiled before everything else.
            var sorted = SortEntities<IGameEntityBehaviour>(entities);

            foreach(var entity in sorted)
            {
                autoTiler.Execute(entity.Data.Coord);
            }
        }

        /// <summary>
        /// The input list is emptied of producers and consumers as a side effect; callers should
        /// not reuse it afterwards.
        /// </summary>
        public List<T> SortEntities<T>(List<T> entities) where T : IGameEntityBehaviour
        {
            List<T> sorted = new List<T>(entities.Count);
            
            // Walking backwards keeps RemoveAt from shifting entries that are still to be visited.
            // Matches therefore come out in reverse order, e.g. producers at indices 1 and 3 end
            // up as [3, 1].
            for (int i = entities.Count - 1; i >= 0; --i)
            {
                T entity = entities[i];
                if(entity is IProducer || entity is IConsumer)
                {
                    sorted.Add(entity);
                    entities.RemoveAt(i);
                }
            }

            // Whatever remains (cables and other entities) keeps its original relative order after
            // the producers and consumers.
            sorted.AddRange(entities);

            return sorted;
        }

        /**
        * Spawns an instance of the given entity type.
        * The spawned instance will be cloned from a defined spawn container.
        * Used when creating an entity dynamically, this will make an instance default
        */
        public IGameEntityBehaviour Spawn(EntityType entType)
        {
            var definition = GetDefinition(entType);

            // Passing true skips FillDefaultValues, because the definition is already a fresh
            // clone of the defaults.
            if(definition != null) return Spawn(definition, true);
            
            var msg = $"EntityManager could not find a definition for {entType}";
            
            D.Warn(msg);

            return null;
        }


        public T Spawn<T>(EntityType type) where T : IGameEntityBehaviour
        {
            IGameEntityDefinition definition = GetDefinition(type);

            if (definition != null) return this.Spawn<T>(definition, true);

            var msg = $"EntityManager could not find a definition for {type}";

            D.Warn(msg);

            return default(T);
        }

        public T Spawn<T>(IGameEntityDefinition definition, bool isDefault = false) where T : IGameEntityBehaviour
        {
            IGameEntityBehaviour entity = Spawn(definition, isDefault);
            // The cast throws if the spawned behaviour is not a T; only a null spawn is turned
            // into default(T).
            return entity != null ? (T)entity : default(T);
        }

        /**
        * Spawns an instance of the given entity definition.
        * The spawned instance will take it's values from the given definition.
        * We pick the default values for the definition if the never have been set.
        * Used when instaniating entities placed manually, which will make an instance custom.
        */
        IGameEntityBehaviour Spawn(IGameEntityDefinition definition, bool isDefault = false)
        {
            // The definition is used as given and may be changed by FillDefaultValues below, so
            // callers passing shared definitions see those values written in.
            EntityType type = definition.Type;

            // Player and opponent swedens are the same entity
            if (type.HasTag(EntityType.SWEDEN)) type = EntityType.SWEDEN;

            // try to locate the correct pool to spawn from
            SollaVik.ObjectPool<GameObject> pool;
            poolBoy.Get(type, out pool);

            if(pool == null)
            {
                D.Warn("EntityManager could not find a pool for", type);
                return null;
            }

            // spawn instance from pool
            GameObject clone = null;
            pool.Spawn(ref clone);

            if(clone == null)
            {
                D.Warn("EntityManager could not spawn an instance for", type);
                return null;
            }

            IGameEntityDefinition defaults;

            if (!isDefault)
            {
                // try get defaults from the template that was spawned
                defaults = GetDefinition(type); // clone

                if (defaults == null)
                {
                    D.Warn("EntityManager could not find a default for", type);
                }
                else
                {
                    // fills in default values for definition if not set
                    definition.FillDefaultValues(defaults);
                }
            }

            // set parent
            clone.transform.parent = spawnContainer;

            // The instance is not on the board yet; only PlaceOnBoard occupies tiles and adds it
            // to placedEntities.
            IGameEntityBehaviour instance = factory.CreateInstance(definition, clone);

            // add instance to spawn list
            spawnedEntities.Add(instance);

            // Dispatch spawned message
            nSpawnedEntityMsg.entity = instance;
            SollaVik.Messenger.Dispatch(nSpawnedEntityMsg);

            return instance;
        }

        /**
        * Despawns and removes an entity instance
        * @param entity
        */
        public void Despawn(IGameEntityBehaviour instance)
        {
            // The same SWEDEN mapping as in Spawn is required, or the instance would be returned
            // to a pool it did not come from.
            var type = instance.Data.Type;

            if (type.HasTag(EntityType.SWEDEN)) type = EntityType.SWEDEN;

            SollaVik.ObjectPool<GameObject> pool;
            if (poolBoy.Get(type, out pool))
            {
                pool.Despawn(instance.gameObject);
            }

            if (spawnedEntities.Contains(instance))
            {
                spawnedEntities.Remove(instance);
            }

            // notify other systems that this entity will be removed
            instance.transform.localRotation = Quaternion.identity;
            
            // Board removal runs even for entities that were never placed; RemoveFromBoard only
            // frees tiles for those found in placedEntities.
            RemoveFromBoard(instance);
        }

        // Return the IGameEntityDefinition that matches a specified type (can be null)
        public IGameEntityDefinition GetDefinition(EntityType type)
        {
            foreach (IGameEntityDefinition entityDefinition in definitions)
            {
                // Each call returns a new clone of the first definition of the type, so callers
                // may change it freely. This throws if called before default data has loaded.
                if (entityDefinition.Type == type) return entityDefinition.Clone();
            }

            return null;
        }

        /**
        * Counts the neighbours of an entity instance
        * @return number of neighbours
        */
        public int CountNeighbours<T>(T entity) where T : IGameEntityBehaviour
        {
            return this.CountNeighbours<T>(entity.Data.Coord);
        }
        

        /**
        * Counts the neighbours of a specified point coordinate
        * @return number of neighbours
        */
        public int CountNeighbours<T>(Point coord) where T : IGameEntityBehaviour
        {
            List<T> neighbours = new List<T>(4);

            GetNeighbours(coord, ref neighbours);

            return neighbours.Count;
        }

        /**
        * Get all surrounding entities from a given instance
        * @return list of neigbour entities from the given instance
        */
        public void GetNeighbours<T>(T entity, ref List<T> neighbours) where T : IGameEntityBehaviour {
            this.GetNeighbours<T>(entity.Data.Coord, ref neighbours);
        }

        /**
        * Get all neigbour entities surrounding the given point
        */
        public void GetNeighbours<T>(Point coord, ref List<T> neighbours) where T : IGameEntityBehaviour
        {
            // The list is cleared first, so a reused list never keeps results from an earlier
            // call.
            neighbours.Clear();
            
            T entity;

            // Iterate over all entities
            for (int i = 0, n = spawnedEntities.Count; i < n; i++)
            {
                // Ignore all entities that are not requested type
                if (!(spawnedEntities[i] is T)) continue;

                // Get the behaviour instance
                entity = (T)spawnedEntities[i];

                // Safety net
                if (entity == null) continue;
                
                // The surrounding entities are either above, below, left or right of inspector point
                if (entity.Data.Coord.Below(coord)
                || entity.Data.Coord.Right(coord)
                || entity.Data.Coord.Above(coord)
                || entity.Data.Coord.Left(coord))
                {
                    neighbours.Add(entity);
                }
            }
        }

        /**
        * Returns true or false if an entity instance is at given grid coordinate
        * @param grid coordinates
        * @param entity instance at coordinate
        * @return weather an entity instance is present at given grid coordinate
        */
        public bool GetEntityAt<T>(Point coord, out T entity) where T : IGameEntityBehaviour
        {
            return GetEntityAt<T>(coord.x, coord.y, out entity);
        }


        /// <summary>
        /// Takes floats, but matches only exact equality with the integer coordinate; searches
        /// spawned rather than placed entities and returns the first match.
        /// </summary>
        public bool GetEntityAt<T>(float x, float y, out T entity) where T : IGameEntityBehaviour
        {
            T searchee;

            // Iterate over all entities
            for (int i = 0, n = spawnedEntities.Count; i < n; i++)
            {
                IGameEntityBehaviour entityBehaviour = spawnedEntities[i];
                // Only inspect entities of the requested type
                if (!(entityBehaviour is T)) continue;

                // Get the typed behaviour
                searchee = (T)entityBehaviour;

                // Check if the searched point is either within the entity boundaries
                if (searchee.Data.Coord.x == x
                && searchee.Data.Coord.y == y)
                {
                    // Return inspectee as out
                    entity = searchee;

                    return true;
                }
            }

            entity = default(T);

            return false;
        }

        /**
        * Returns true or false if an entity instance is at given grid coordinate
        * @param grid coordinates
        * @param entity instance at coordinate
        * @return weather an entity instance is present at given grid coordinate
        */
        public bool GetEntityOnBoardAt<T>(Point coord, out T entity) where T : IGameEntityBehaviour
        {
            return GetEntityOnBoardAt<T>(coord.x, coord.y, out entity);
        }


        /// <summary>
        /// Same as GetEntityAt but limited to entities placed on the board.
        /// </summary>
        public bool GetEntityOnBoardAt<T>(int x, int y, out T entity) where T : IGameEntityBehaviour
        {
            T searchee;

            // Iterate over all entities
            for (int i = 0, n = placedEntities.Count; i < n; i++)
            {
                IGameEntityBehaviour entityBehaviour = placedEntities[i];
                // Only inspect entities of the requested type
                if (!(entityBehaviour is T)) continue;

                // Get the typed behaviour
                searchee = (T)entityBehaviour;

                // Check if the searched point is either within the entity boundaries
                if (searchee.Data.Coord.x == x
                && searchee.Data.Coord.y == y)
                {
                    // Return inspectee as out
                    entity = searchee;

                    return true;
                }
            }

            entity = default(T);

            return false;
        }

        /**
        * Gets the spawned entities of a given type
        * @param entities list of entities that will be popuated
        */
        public void GetEntities<T>(ref List<T> entities)
        {
            for (int i = 0, n = spawnedEntities.Count; i < n; i++)
            {
                IGameEntityBehaviour entityBehaviour = spawnedEntities[i]; // Constant lookup

                if (entityBehaviour == null) continue;

                if (entityBehaviour is T)
                {
                    entities.Add((T)entityBehaviour);
                }
            }
        }

        public void GetEntitiesOnBoard<T>(ref List<T> entities)
        {
            for (int i = 0, n = placedEntities.Count; i < n; i++)
            {
                IGameEntityBehaviour entityBehaviour = placedEntities[i];

                if (entityBehaviour == null) continue;

                if (entityBehaviour is T)
                {
                    entities.Add((T)entityBehaviour);
                }
            }
        }

        /**
        * Gets the spawned entities of a given type
        * @param valid the delegate that decides if an entity is valid
        * @param entities list of entities that will be popuated
        */
        public void GetEntities<T>(System.Predicate<T> valid, ref List<T> entities)
        {
            for (int i = 0, n = spawnedEntities.Count; i < n; i++)
            {
                if (!(spawnedEntities[i] is T)) continue;

                T entity = (T)spawnedEntities[i];

                if (valid(entity))
                {
                    entities.Add(entity);
                }
                
            }
        }

        public void GetEntitiesOnBoard<T>(System.Predicate<T> valid, ref List<T> entities)
        {
            for (int i = 0, n = placedEntities.Count; i < n; i++)
            {
                if (!(placedEntities[i] is T)) continue;

                T entity = (T)placedEntities[i];

                if (valid(entity))
                {
                    entities.Add(entity);
                }

            }
        }

        /**
        * Gets the number of active entities
        * @return number of active entities
        */
        public int NumSpawnedEntities
        {
            get { return spawnedEntities.Count; }
        }

        // Gets the number of placed entities
        public int NumPlacedEntities
        {
            get { return placedEntities.Count; }
        }

        // Sets an entity as being present on the board
        public void PlaceOnBoard(IGameEntityBehaviour entity)
        {
            PlaceOnBoard(entity, entity.Data.Coord);
        }


        // Sets an entity as being present on the board at given real coordinate
        public void PlaceOnBoard(IGameEntityBehaviour entity, Point realGridCoord)
        {
            // set parent
            entity.transform.parent = spawnContainer;

            // set position
            SetPosition(entity, realGridCoord);

            // trigger placed
            entity.Placed();

            // occupy corresponding grid tiles
            Point[] tiles = entity.Data.Tiles;

            // Tiles are offsets relative to the entity's coordinate; e.g. coord (3,2) with tiles
            // {(0,0),(1,0)} occupies (3,2) and (4,2).
            for (int i = 0, n = tiles.Length; i < n; i++)
            {
                modules.level.Grid.OccupyCoord(entity.Data.Coord + tiles[i]);
            }
            
            // add to entity list
            placedEntities.Add(entity);

            // dispatch message
            nPlacedEntityMsg.entity = entity;
            SollaVik.Messenger.Dispatch(nPlacedEntityMsg);
        }

        // place entities on the game board
        void PlaceOnBoard(List<IGameEntityDefinition> stage)
        {
            if (stage == null) return;

            foreach (var definition in stage)
            {
                // Spawn uses the definition's defaults; a definition it cannot spawn (no pool)
                // is left off the board after Spawn's warning.
                IGameEntityBehaviour entity = Spawn(definition);
                if (entity != null) PlaceOnBoard(entity, definition.Coord);
            }
        }

        // Removes an entity from being present on the board
        public void RemoveFromBoard(IGameEntityBehaviour entity)
        {
            // Trigger abstract
            entity.Lifted();

            ICircuitEntityBehaviour circuitEntity = entity as ICircuitEntityBehaviour;

            // ignore cable connection behavior
            if (circuitEntity != null)
            {
                // A zero connection entry means no link in that direction and is skipped
                // throughout this method.
                Point[] connections = circuitEntity.Data.Connections;
                ICircuitEntityBehaviour behaviour = null;

                foreach(var conn in connections)
                {
                    if(conn != Point.zero && modules.entities.GetEntityAt<ICircuitEntityBehaviour>(entity.Data.Coord + conn, out behaviour))
                    {
                        if(behaviour is CableBehaviour)
                        {
                            break;
                        }
                        behaviour = null;
                    }
                }
            
                // Get the points of remaining neighbours
                List<Point> points = new List<Point>(4);

                foreach(var conn in circuitEntity.Data.Connections)
                {
                    if (conn == Point.zero) continue;

                    points.Add(conn + entity.Data.Coord);
                }

                // delete the connections
                foreach(var point in points)
                {
                    ICircuitEntityBehaviour neighbour;

                    if(modules.entities.GetEntityAt<ICircuitEntityBehaviour>(point, out neighbour))
                    {
                        modules.connectionManager.RemoveConnection(neighbour, entity.Data.Coord);
                    }
                }

                // store the connections
                List<ICircuitEntityBehaviour> connectedEntities = new List<ICircuitEntityBehaviour>(circuitEntity.Connections);

                // disconnect the entity from all lines
                modules.lineManager.SaveTempDataForDelete(circuitEntity);
                modules.lineManager.DisconnectEntity(circuitEntity, true);

                // remove connection among the entities becouse
                // sometimes they can't recognise the disconnect
                foreach (Point conn in circuitEntity.Data.Connections)
                {
                    if (conn == Point.zero) continue;

                    ICircuitEntityBehaviour behavior;
                    if (modules.entities.GetEntityOnBoardAt(conn + entity.Data.Coord, out behavior))
                    {
                        modules.connectionManager.RemoveConnection(behavior, entity.Data.Coord);
                    }
                }

                // Auto-tiling runs after disconnecting so neighbouring tiles update before the
                // wires are redrawn.
                AutoTile();

                // make all path to take effect
                modules.lineManager.RedrawWires(connectedEntities);

                modules.connectionManager.ClearConnections(circuitEntity);

                // The entity's own connections are cleared last, after the redraw has used the
                // copied list.
                circuitEntity.Connections.Clear();
            }            

            // remove from placedEntities
            if (placedEntities.Contains(entity))
            {
                placedEntities.Remove(entity);

                // free corresponding grid tiles
                Point[] tiles = entity.Data.Tiles;

                for (int i = 0, n = tiles.Length; i < n; i++)
                {
                    modules.level.Grid.FreeCoord(entity.Data.Coord + tiles[i]);
                }
            }
            
            // dispatch message
            nRemovedEntityMsg.entity = entity;
            SollaVik.Messenger.Dispatch(nRemovedEntityMsg);

            // Auto-tiling runs again for every entity, so removing a circuit entity tiles the
            // whole board twice.
            AutoTile();
        }

        // removes all boarded entities
        void ClearBoard()
        {
            // get all placed entities
            var board = new List<IGameEntityBehaviour>(spawnContainer.childCount);

            GetEntitiesOnBoard<IGameEntityBehaviour>(ref board);

            for (int i = 0, n = board.Count; i < n; i++)
            {
                Despawn(board[i]);
            }
        }

        // Sets the position of the entity
        public void SetPosition(IGameEntityBehaviour ige, Vector3 worldPos)
        {
            Point coord = Point.zero;

            modules.level.Grid.ConvertWorldSpaceToReal(worldPos.x, worldPos.z, ref coord);
            
            SetPosition(ige, coord);
        }

        // Sets an entity to a point on the level grid
        public void SetPosition(IGameEntityBehaviour ige, Point realCoord)
        {
            // designated for ICircuitEntity: Should be strict to ICircuitEntity
            ICircuitEntityBehaviour circuit = ige as ICircuitEntityBehaviour;

            // Only circuit entities track a virtual coordinate as well as the real one.
            if(circuit != null)
            {
                Point coord = Point.zero;

                modules.level.Grid.ConvertRealCoordToVirtual(realCoord.x, realCoord.y, ref coord);

                circuit.Data.VirtualCoord = new Point(coord.x, coord.y);
            }

            ige.Data.Coord = new Point(realCoord.x, realCoord.y);

            Vector3 pos = Vector3.zero;

            modules.level.Grid.ConvertRealCoordToWorldSpace(realCoord.x, realCoord.y, ref pos);

            ige.transform.position = pos;
        }

        /**
        * Creates an object pool
        * @param type the EntityType that this pool is for
        * @param count the amount of objects to pre instantiate
        */
        void CreatePool(EntityType type, string prefabName, int count)
         {
            // create a new pool
            var pool = poolBoy.Add<GameObject>(type, count, true);
            // Nothing is created if the pool manager returns no pool for this type.
            if (pool == null) return;
            
            // load the prefab
            GameObject prefab = ResourceManager.LoadPrefab(prefabName);

            if (prefab == null)
            {
                D.Warn("Could not find prefab with name " + prefabName);
                // A missing prefab is replaced by an empty placeholder, so spawning still succeeds
                // and yields an object with no visuals.
                prefab = new GameObject("MISSING");
            }

            pool.SetPrefab(prefab);

            // create a parent container
            GameObject gContainer = new GameObject(type.ToString());
            gContainer.transform.SetParent(poolContainer.transform);
            
            // add this container to the pool
            pool.SetParent(gContainer.transform);

            // create the pool instances
            pool.Fill();

            prefab = null;
        }
    }
}
