/*
 * Keeps a circuit simulation in step with the circuit entities on the board. Placing, removing,
 * toggling and overload messages from the Messenger become added or removed wires, grounds,
 * current sources and power resistors in the Circuit. AddListeners subscribes the handlers, and
 * OnSetupComplete must arrive before any board message, because it supplies the circuit, monitor,
 * entity manager and connection manager that every other path uses. Most handlers change circuit
 * elements, dispatch the shared circuit-changed message, then call EvaluateCircuits, which adds or
 * removes dummy grounds depending on whether each reported circuit holds both producers and
 * consumers. Flags set during loading, unloading, placement and removal decide when the line
 * manager is told about connections and when evaluation is skipped.
 */
using UnityEngine;
using SollaVik;
using Zalvivo.Sim;
using Zalvivo.Sim.Elements;
using Zalvivo.Behaviours.Entities;
using Zalvivo.Interfaces;
using System.Collections.Generic;
using Zalvivo.Data;

namespace Zalvivo.Managers
{
    public class WireManager
    {
        /// <summary>
        /// These four references stay null until OnSetupComplete fills them, so any handler that
        /// reaches the circuit or the entity manager before that message would dereference null.
        /// </summary>
        private EntityManager entityManager;
        private CircuitMonitor circuitMonitor;
        private Circuit circuit;
        /// <summary>
        /// Every ground made by AddGround is recorded here, so RemoveGround can later find grounds
        /// by the coordinate they were placed at.
        /// </summary>
        private List<Ground> grounds;
        /// <summary>
        /// A single message instance is reused for every dispatch, so listeners see the same object
        /// each time.
        /// </summary>
        private NCircuitChanged circuitChanged;
        /// <summary>
        /// Reused like circuitChanged; its entity and status are overwritten before each dispatch
        /// in OnToggleCircuitEntity.
        /// </summary>
        private NToggledCircuitEntity toggledCircuitEntity;
        private LineManager lineMng;
        private ConnectionManager connMng;

        /// <summary>
        /// Cleared by OnLevelLoaded; while set, OnPlacedEntity passes true as the last argument to
        /// lineMng.ConnectEntity.
        /// </summary>
        private bool _isLoading;
        /// <summary>
        /// Set at the start of unloading and cleared only by the next NLevelBeforeLoading. While
        /// set, EvaluateCircuits does nothing and the overload and removal paths skip their
        /// line-manager calls.
        /// </summary>
        private bool _isUnloading;
        /// <summary>
        /// True only while OnPlacedEntity runs PlaceEntity and PowerOn, so PlaceEntity skips its
        /// own lineMng.ConnectEntity call; OnPlacedEntity makes that call itself once, at its end.
        /// </summary>
        private bool _isOnPlacedTriggered;
        /// <summary>
        /// True only while OnRemovedEntity powers the entity off, so the RemoveEntity calls made by
        /// PowerOff skip lineMng.DisconnectEntity; the final RemoveEntity(entity, true) runs with
        /// the flag cleared.
        /// </summary>
        private bool _isOnRemovedTriggered;

        /// <summary>
        /// Scratch lists refilled for each circuit inside EvaluateCircuits and cleared at the start
        /// of each pass; the capacities only size the first allocation.
        /// </summary>
        private List<ICircuitEntityBehaviour> looseEnds;
        private List<ICircuitEntityBehaviour> dummyCurrents;


        public WireManager(LineManager lMan)
        {
            grounds = new List<Ground>(20);
            looseEnds = new List<ICircuitEntityBehaviour>(100);
            dummyCurrents = new List<ICircuitEntityBehaviour>(100);
            lineMng = lMan;

            circuitChanged = new NCircuitChanged();
            toggledCircuitEntity = new NToggledCircuitEntity();
        }

        /// <summary>
        /// Only subscribes handlers; the managers they use arrive later through NSetupComplete.
        /// </summary>
        public void AddListeners()
        {
            Messenger.AddListener<NRemovedEntity>(OnRemovedEntity);
            Messenger.AddListener<NPlacedEntity>(OnPlacedEntity);
            Messenger.AddListener<NCableReady>(OnCableReady);
            Messenger.AddListener<NMastAnimationComplete>(OnMastAnimationComplete);
            Messenger.AddListener<NLevelBeforeLoading>(OnLevelBeforeLoading);
            Messenger.AddListener<NLevelLoaded>(OnLevelLoaded);
            Messenger.AddListener<NLevelUnloading>(OnLevelUnloading);
            Messenger.AddListener<CToggleCircuitEntity>(OnToggleCircuitEntity);
            Messenger.AddListener<CConnectEntity>(OnConnectEntity);
            Messenger.AddListener<NOverloadedEntity>(OnOverloadedEntity);
            Messenger.AddListener<CToggleSwedenMode>(OnSwedenToggleMode);
            Messenger.AddListener<NSetupComplete>(OnSetupComplete);
        }

        private void OnSetupComplete(NSetupComplete msg)
        {
            this.circuit = msg.modules.simulator.Circuit;
            this.entityManager = msg.modules.entities;
            this.circuitMonitor = msg.modules.simulator.CircuitMonitor;
            this.connMng = msg.modules.connectionManager;
        }

        private void OnLevelBeforeLoading(NLevelBeforeLoading msg)
        {
            _isUnloading = false;
            _isLoading = true;
        }

        private void OnLevelLoaded(NLevelLoaded msg)
        {
            _isLoading = false;
            lineMng.CheckConnections();
        }

        /// <summary>
        /// The unloading flag is set first, so any message dispatched while unloading skips circuit
        /// evaluation and line-manager disconnects. Every board entity is handed to the line
        /// manager before the circuit is emptied in one call, instead of taking entities apart one
        /// at a time.
        /// </summary>
        private void OnLevelUnloading(NLevelUnloading msg)
        {
            _isUnloading = true;

            List<ICircuitEntityBehaviour> entities = new List<ICircuitEntityBehaviour>();
            entityManager.GetEntitiesOnBoard<ICircuitEntityBehaviour>(ref entities);

            foreach(var entity in entities)
            {
                lineMng.Unload(entity);
            }

            circuit.RemoveAllElements();
            Messenger.Dispatch(circuitChanged);
        }

        /// <summary>
        /// Non-circuit entities are ignored. The entity is wired to its neighbours before it is
        /// powered, so PowerOn adds its source or load to a circuit that already has its wires. The
        /// line manager is told only after evaluation, once, with the loading state passed through.
        /// </summary>
        private void OnPlacedEntity(NPlacedEntity msg)
        {
            ICircuitEntityBehaviour entity = msg.entity as ICircuitEntityBehaviour;

            if(entity == null)
            {
                return;
            }

           _isOnPlacedTriggered = true;

            PlaceEntity(entity);

            if (entity.Data.On)
            {
                PowerOn(entity);
            }

            Messenger.Dispatch(circuitChanged);
            EvaluateCircuits();

            _isOnPlacedTriggered = false;
            lineMng.ConnectEntity(entity, true, _isLoading);
        }

        private void OnCableReady(NCableReady msg)
        {
            if (msg.cable.OnDrawWires != null)
            {
                msg.cable.OnDrawWires(msg.cable);
            }
        }

        private void OnMastAnimationComplete(NMastAnimationComplete msg)
        {
        }

        /// <summary>
        /// The entity is powered off with the removal flag raised, so nested RemoveEntity calls
        /// stay silent toward the line manager. Then RemoveEntity runs with isRemoved true, which
        /// also clears the connection manager's links and tells the line manager that this is a
        /// removal.
        /// </summary>
        private void OnRemovedEntity(NRemovedEntity msg)
        {
            if (!IsCircuitEntity(msg.entity))
            {
                return;
            }

            ICircuitEntityBehaviour entity = msg.entity as ICircuitEntityBehaviour;
            _isOnRemovedTriggered = true;

            if (entity.Data.On)
            {
                PowerOff(entity);
            }

            _isOnRemovedTriggered = false;

            RemoveEntity(entity, true);
            Messenger.Dispatch(circuitChanged);
            EvaluateCircuits();
        }

        /// <summary>
        /// No placement flag is set here, so PlaceEntity also notifies the line manager through
        /// lineMng.ConnectEntity(entity, false, false).
        /// </summary>
        private void OnConnectEntity(CConnectEntity msg)
        {
            PlaceEntity(msg.entity);
            Messenger.Dispatch(circuitChanged);
            EvaluateCircuits();
        }

        /// <summary>
        /// PowerOn ignores entities tagged BROKEN, but the toggled message is still dispatched with
        /// the requested status.
        /// </summary>
        private void OnToggleCircuitEntity(CToggleCircuitEntity msg)
        {
            if (msg.status)
            {
                PowerOn(msg.entity);
            }
            else
            {
                PowerOff(msg.entity);
            }

            toggledCircuitEntity.entity = msg.entity;
            toggledCircuitEntity.status = msg.status;
            Messenger.Dispatch(toggledCircuitEntity);
            Messenger.Dispatch(circuitChanged);
            EvaluateCircuits();
        }

        /// <summary>
        /// For every circuit the monitor reports, the code records whether it holds any producer
        /// and any consumer tag. With both, dummy grounds are taken out. With neither, one dummy is
        /// attached to the circuit's first entity, so every reported circuit must hold at least one
        /// entity. With only one kind, each non-cable entity without a ground gets one. Example:
        /// one producer and two cables give hasProd true and hasCons false, so only the producer
        /// receives a dummy.
        /// </summary>
        private void EvaluateCircuits()
        {
            if (_isUnloading)
                return;

            List<CircuitData> circuits = circuitMonitor.GetCircuits();

            for (int i = 0; i < circuits.Count; i++)
            {
                CircuitData circ = circuits[i];

                bool hasProd = false;
                bool hasCons = false;

                looseEnds.Clear();
                dummyCurrents.Clear();

                //Scan all entities in each circuit       
                for (int j = 0; j < circ.entities.Count; j++)
                {
                    ICircuitEntityBehaviour entity = circ.entities[j];

                    // Names kept as they stand: looseEnds gathers every entity whose base type is
                    // not CABLE, and dummyCurrents gathers every entity that already carries a
                    // dummy ground.
                    if (EntityTypeHelper.GetBaseType(entity.Data.Type) != EntityType.CABLE)
                    {
                        looseEnds.Add(entity);
                    }

                    if (entity.Ground != null)
                    {
                        dummyCurrents.Add(entity);
                    }

                    hasProd |= EntityTypeHelper.HasTag(entity.Data.Type, EntityType.PRODUCER);
                    hasCons |= EntityTypeHelper.HasTag(entity.Data.Type, EntityType.CONSUMER);
                }

                if (hasProd && hasCons)
                {
                    for (int j = 0; j < dummyCurrents.Count; j++)
                    {
                        RemoveDummySource(dummyCurrents[j]);
                    }
                }
                else if (!hasProd && !hasCons)
                {
                    if (circ.entities[0].Ground == null)
                    {
                        circ.entities[0].Ground = AddDummySource(circ.entities[0]);
                    }
                }
                else
                {
                    //Scan for loose ends
                    for (int j = 0; j < looseEnds.Count; j++)
                    {
                        ICircuitEntityBehaviour end = looseEnds[j];

                        if (end.Ground == null)
                        {
                            end.Ground = AddDummySource(end);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Dispatch is by base type, where the SWEDEN flag combined with PRODUCER or CONSUMER picks
        /// the matching mode. A base type that matches no case leaves the entity unchanged.
        /// </summary>
        private void PowerOn(ICircuitEntityBehaviour entity)
        {
            if(TagsUtil.HasTag(entity.Data.Tags, EntityTags.BROKEN))
            {
                return;
            }

            switch (EntityTypeHelper.GetBaseType(entity.Data.Type))
            {
                case (EntityType.CONSUMER):
                    PowerOnConsumer(entity as IConsumer);
                    break;
                case (EntityType.PRODUCER):
                    PowerOnProducer(entity as IProducer);
                    break;
                case (EntityType.CABLE):
                    PowerOnCable(entity as CableBehaviour);
                    break;
                case (EntityType.TRANSFORMER):
                    PowerOnTransformer(entity as TransformerBehaviour);
                    break;
                case (EntityType.PRODUCER | EntityType.SWEDEN):
                    PowerOnSwedenProd(entity as SwedenBehaviour);
                    break;
                case (EntityType.CONSUMER | EntityType.SWEDEN):
                    PowerOnSwedenCons(entity as SwedenBehaviour);
                    break;
            }
        }

        /// <summary>
        /// Unlike PowerOn, this does not check the BROKEN tag, so a broken entity can still be
        /// powered off.
        /// </summary>
        private void PowerOff(ICircuitEntityBehaviour entity)
        {
            switch (EntityTypeHelper.GetBaseType(entity.Data.Type))
            {
                case (EntityType.CONSUMER):
                    PowerOffConsumer(entity as IConsumer);
                    break;
                case (EntityType.PRODUCER):
                    PowerOffProducer(entity as IProducer);
                    break;
                case (EntityType.CABLE):
                    PowerOffCable(entity as CableBehaviour);
                    break;
                case (EntityType.TRANSFORMER):
                    PowerOffTransformer(entity as TransformerBehaviour);
                    break;
                case (EntityType.SWEDEN):
                case (EntityType.PRODUCER | EntityType.SWEDEN):
                case (EntityType.CONSUMER | EntityType.SWEDEN):
                    PowerOffSweden(entity as SwedenBehaviour);
                    break;
            }
        }

        /// <summary>
        /// Both calls return early when the requested mode's element already exists, so toggling to
        /// the current mode changes nothing before the dispatch and evaluation.
        /// </summary>
        private void OnSwedenToggleMode(CToggleSwedenMode msg)
        {
            if (msg.producerEnabled)
            {
                PowerOnSwedenProd(msg.entity);
            }

            if (!msg.producerEnabled)
            {
                PowerOnSwedenCons(msg.entity);
            }

            Messenger.Dispatch(circuitChanged);
            EvaluateCircuits();
        }

        /// <summary>
        /// The early return makes this idempotent. The ground at VirtualCoord plus Point.one is
        /// removed before a new one is added, so only one ground sits at that point. Any dummy
        /// ground and the consumer-mode resistor are dropped before the Current source is added, so
        /// both mode elements never exist together.
        /// </summary>
        private void PowerOnSwedenProd(SwedenBehaviour sweden)
        {
            if (sweden.CircuitElmProd != null)
            {
                return;
            }

            Point coord = sweden.Data.VirtualCoord;

            //new Ground group
            RemoveGround(sweden, Point.one);

            RemoveDummySource(sweden);

            AddGround(sweden, Point.one, Point.one);

            RemoveCircuitElement<ResistorPower>(sweden.CircuitElmCons);
            sweden.CircuitElmCons = null;

            sweden.CircuitElmProd = AddCircuitElement<Current>(coord, Point.one, sweden);
        }

        /// <summary>
        /// This mirrors PowerOnSwedenProd: it swaps the Current source for a ResistorPower load,
        /// keeping the same ground rebuild and dummy removal order.
        /// </summary>
        private void PowerOnSwedenCons(SwedenBehaviour sweden)
        {
            if (sweden.CircuitElmCons != null)
            {
                return;
            }

            Point coord = sweden.Data.VirtualCoord;

            RemoveGround(sweden, Point.one);

            RemoveDummySource(sweden);

            AddGround(sweden, Point.one, Point.one);

            RemoveCircuitElement<Current>(sweden.CircuitElmProd);
            sweden.CircuitElmProd = null;

            sweden.CircuitElmCons = AddCircuitElement<ResistorPower>(coord, Point.one, sweden);
            sweden.CircuitElmCons.NominalVoltage = 0.1f;
        }

        /// <summary>
        /// RemoveEntity removes every element at the entity's virtual coordinate and cuts its
        /// neighbour wires. After that, both mode references are cleared, so the next PowerOnSweden
        /// call rebuilds from scratch.
        /// </summary>
        private void PowerOffSweden(SwedenBehaviour sweden)
        {
            RemoveGround(sweden, Point.one);
            RemoveEntity(sweden);

            sweden.CircuitElmProd = null;
            sweden.CircuitElmCons = null;
        }

        /// <summary>
        /// The dummy ground is removed before the wires are rebuilt by PlaceEntity. Powering off
        /// instead removes every element at the transformer's coordinate.
        /// </summary>
        private void PowerOnTransformer(TransformerBehaviour transformer)
        {
            RemoveDummySource(transformer);
            PlaceEntity(transformer);
        }

        private void PowerOffTransformer(TransformerBehaviour transformer)
        {
            RemoveEntity(transformer);
        }

        /// <summary>
        /// Same pattern as transformers. Power-off uses RemoveEntity without isRemoved, so
        /// connection-manager links survive and the cable can be reconnected when powered on again.
        /// </summary>
        private void PowerOnCable(CableBehaviour cable)
        {
            RemoveDummySource(cable);
            PlaceEntity(cable);
        }

        private void PowerOffCable(CableBehaviour cable)
        {
            RemoveEntity(cable);
        }

        /// <summary>
        /// A null argument comes from PowerOn's cast when the entity does not implement IProducer,
        /// and it is ignored. The ground is added at VirtualCoord plus Point.one, matching the
        /// offset that PowerOffProducer uses to find it again.
        /// </summary>
        private void PowerOnProducer(IProducer producer)
        {
            if (producer == null)
            {
                return;
            }

            ICircuitEntityBehaviour entity = producer as ICircuitEntityBehaviour;

            AddGround(entity, Point.one, Point.one);
            producer.CircuitElement = AddCircuitElement<Current>(producer.Data.VirtualCoord, Point.one, entity);

            producer.ProductionTension.Reset();
        }

        /// <summary>
        /// The ground is looked up at the same Point.one offset used when powering on, and any
        /// dummy ground is removed as well.
        /// </summary>
        private void PowerOffProducer(IProducer producer)
        {
            if (producer == null)
            {
                return;
            }

            ICircuitEntityBehaviour entity = producer as ICircuitEntityBehaviour;

            RemoveGround(entity, Point.one);
            RemoveDummySource(entity);
            RemoveCircuitElement(producer.CircuitElement);
            producer.CircuitElement = null;
        }

        /// <summary>
        /// Same structure as PowerOnProducer, but a ResistorPower load is added instead of a
        /// Current source.
        /// </summary>
        private void PowerOnConsumer(IConsumer consumer)
        {
            if (consumer == null)
            {
                return;
            }

            ICircuitEntityBehaviour entity = consumer as ICircuitEntityBehaviour;
           
            AddGround(entity, Point.one, Point.one);
            consumer.CircuitElement = AddCircuitElement<ResistorPower>(consumer.Data.VirtualCoord, Point.one, entity);
            consumer.CircuitElement.NominalVoltage = 0.1f;
        }

        private void PowerOffConsumer(IConsumer consumer)
        {
            if (consumer == null)
            {
                return;
            }

            ICircuitEntityBehaviour entity = consumer as ICircuitEntityBehaviour;

            RemoveGround(entity, Point.one);
            RemoveDummySource(entity);
            RemoveCircuitElement<ResistorPower>(consumer.CircuitElement);

            consumer.CircuitElement = null;
        }

        /// <summary>
        /// Only cables are handled. The neighbour is the first connection that is not a cable; if
        /// every connection is a cable, the last one wins. Only the single wire element between the
        /// two virtual coordinates is removed, and the matching direction slot is cleared on both
        /// sides. Example: a cable at (3,5) and a neighbour at (4,5) give dir (1,0), so the cable
        /// slot holding (1,0) and the neighbour slot holding (-1,0) become Point.zero.
        /// </summary>
        private void OnOverloadedEntity(NOverloadedEntity msg)
        {
            if(!EntityTypeHelper.HasTag(msg.entity.Data.Type, EntityType.CABLE))
            {
                return;
            }

            CableBehaviour cable = msg.entity as CableBehaviour;

            // Temp data is saved before any element or connection is changed.
            if(!_isUnloading)
            {
                lineMng.SaveTempDataForDelete(cable);
            }

            ICircuitEntityBehaviour neighbour = null;

            foreach (ICircuitEntityBehaviour item in cable.Connections)
            {
                if (!(item is CableBehaviour))
                {
                    neighbour = item;
                    break;
                }

                neighbour = item;
            }

            if (neighbour == null)
            {
                return;
            }

            CircuitElement element = circuit.GetElement(cable.Data.VirtualCoord.x, cable.Data.VirtualCoord.y, neighbour.Data.VirtualCoord.x, neighbour.Data.VirtualCoord.y);

            circuit.RemoveElement(element);

            List<CircuitElement> elements = new List<CircuitElement>();
            elements.Add(element);
            DisconnectNeighbour(neighbour, cable, elements);

            if (element is Resistor)
            {
                cable.resistors.Remove(element as Resistor);
            }

            Point dir = neighbour.Data.Coord - cable.Data.Coord;

            for (int i = 0; i < 4; i++)
            {
                if (cable.Data.Connections[i] == dir)
                {
                    cable.Data.Connections[i] = Point.zero;
                    break;
                }
            }

            for (int i = 0; i < 4; i++)
            {
                if (neighbour.Data.Connections[i] == (-dir))
                {
                    neighbour.Data.Connections[i] = Point.zero;
                    break;
                }
            }

            Messenger.Dispatch(circuitChanged);
            EvaluateCircuits();

            // The line manager is told last, after the circuit and connection slots already
            // reflect the cut.
            if (!_isUnloading)
            {
                lineMng.DisconnectEntity(cable, false);
            }
        }

        /// <summary>
        /// Every ground goes into the grounds list, so it can later be found by its origin
        /// coordinate.
        /// </summary>
        private Ground AddGround(ICircuitEntityBehaviour entity, Point offset, Point dir)
        {
            Ground ground = AddCircuitElement<Ground>(entity.Data.VirtualCoord + offset, dir, entity);
            grounds.Add(ground);

            return ground;
        }

        private void RemoveGround(Ground g)
        {
            circuit.RemoveElement(g);
            grounds.Remove(g);
        }

        /// <summary>
        /// The list is walked backwards so RemoveAt does not shift entries that are still to be
        /// checked. Null entries are pruned along the way. Every ground whose origin equals the
        /// entity's VirtualCoord plus offset is removed, not just the first one.
        /// </summary>
        private void RemoveGround(ICircuitEntityBehaviour entity, Point offset)
        {
            Point coordinates = entity.Data.VirtualCoord + offset;

            for (int i = grounds.Count - 1; i >= 0; i--)
            {
                Ground ground = grounds[i];

                if (ground == null)
                {
                    grounds.RemoveAt(i);
                    continue;
                }

                if (ground.XFromUnMult == coordinates.x && ground.YFromUnMult == coordinates.y)
                {
                    circuit.RemoveElement(ground);
                    grounds.RemoveAt(i);
                }
            }
        }

        //Proxy for added monitoring
        private DummyGround AddDummySource(ICircuitEntityBehaviour entity)
        {
            NEntityDisconnectedFromCircuit msg = new NEntityDisconnectedFromCircuit();
            msg.entity = entity;
            Messenger.Dispatch(msg);

            DummyGround ground;

            if (EntityTypeHelper.HasTag(entity.Data.Type, EntityType.CONSUMER))
            {
                ground = new DummyGround();

                ground.source = AddCircuitElement<Current>(entity.Data.VirtualCoord + Point.right, Point.left, entity);
                ground.ground = AddGround(entity, Point.right, Point.one);
            }
            else
            {
                ground = new DummyGround();
                ground.source = null;
                ground.ground = AddGround(entity, Point.zero, Point.right);
            }

            return ground;
        }

        /// <summary>
        /// This is the inverse of AddDummySource. It does nothing without a dummy, announces
        /// reconnection, removes the source only when one was made, and finally clears
        /// entity.Ground.
        /// </summary>
        private void RemoveDummySource(ICircuitEntityBehaviour entity)
        {
            if (entity.Ground == null)
            {
                return;
            }

            NEntityConnectedToCircuit msg = new NEntityConnectedToCircuit();
            msg.entity = entity;
            Messenger.Dispatch(msg);

            if (entity.Ground.source != null)
            {
                RemoveCircuitElement<Current>(entity.Ground.source);
            }

            RemoveGround(entity.Ground.ground);

            entity.Ground = null;
        }

        /// <summary>
        /// Temp data is saved first, while the entity's elements and links are still intact. Every
        /// element at its virtual coordinate is removed, neighbours are found through the non-zero
        /// direction slots offset from the board coordinate, and the removed resistors are dropped
        /// from the neighbours' lists and the entity's own lists. The connection manager is cleared
        /// only for a real removal, and the line manager is skipped while unloading or during
        /// OnRemovedEntity's power-off.
        /// </summary>
        private void RemoveEntity(ICircuitEntityBehaviour circuitEntity, bool isRemoved = false)
        {
            lineMng.SaveTempDataForDelete(circuitEntity);

            List<CircuitElement> elements = circuit.GetElements(circuitEntity.Data.VirtualCoord);

            foreach (CircuitElement e in elements)
            {
                circuit.RemoveElement(e);
            }

            List<ICircuitEntityBehaviour> neighbours = new List<ICircuitEntityBehaviour>(4);

            foreach (Point p in circuitEntity.Data.Connections)
            {
                if (p == Point.zero)
                {
                    continue;
                }

                ICircuitEntityBehaviour neighbour;

                if (entityManager.GetEntityOnBoardAt(circuitEntity.Data.Coord + p, out neighbour))
                {
                    neighbours.Add(neighbour);
                }
            }

            foreach (ICircuitEntityBehaviour n in neighbours)
            {
                DisconnectNeighbour(n, circuitEntity, elements);
            }

            // The disconnected message is sent only when at least one neighbour was found.
            if (neighbours.Count > 0)
            {
                NEntityDisconnected msg = new NEntityDisconnected();
                msg.entity = circuitEntity;
                msg.neighbours = neighbours;
                Messenger.Dispatch(msg);
            }

            Resistor tempRes;
            switch (EntityTypeHelper.GetBaseType(circuitEntity.Data.Type))
            {
                case (EntityType.CABLE):
                    CableBehaviour cBehv = circuitEntity as CableBehaviour;

                    foreach (CircuitElement e in elements)
                    {
                        tempRes = e as Resistor;

                        if (tempRes == null)
                        {
                            continue;
                        }

                        cBehv.resistors.Remove(tempRes);
                    }
                    break;
                case (EntityType.TRANSFORMER):
                    TransformerBehaviour tBehv = circuitEntity as TransformerBehaviour;

                    foreach (CircuitElement e in elements)
                    {
                        tempRes = e as Resistor;

                        if (tempRes == null)
                        {
                            continue;
                        }

                        tBehv.RemoveResistor(tempRes);
                    }
                    break;
            }

            elements.Clear();
            elements = null;

            if (isRemoved)
            {
                connMng.ClearConnections(circuitEntity);
            }

            if (!_isUnloading && !_isOnRemovedTriggered)
            {
                lineMng.DisconnectEntity(circuitEntity, isRemoved);
            }
        }

        /// <summary>
        /// Neighbours are resolved from the non-zero direction slots, offset from the board
        /// coordinate, and each one is wired through ConnectNeighbour. The connected message goes
        /// out only when there is at least one neighbour, and the line manager is skipped while
        /// OnPlacedEntity is running.
        /// </summary>
        private void PlaceEntity(ICircuitEntityBehaviour circuitEntity)
        {
            List<ICircuitEntityBehaviour> neighbours = new List<ICircuitEntityBehaviour>(4);

            foreach (Point p in circuitEntity.Data.Connections)
            {

                if (p == Point.zero)
                {
                    continue;
                }

                ICircuitEntityBehaviour neighbour;

                if (entityManager.GetEntityOnBoardAt(circuitEntity.Data.Coord + p, out neighbour))
                {
                    neighbours.Add(neighbour);
                }
            }

            foreach (ICircuitEntityBehaviour n in neighbours)
            {
                ConnectNeighbour(n, circuitEntity);
            }

            if (neighbours.Count > 0)
            {
                NEntityConnected msg = new NEntityConnected();
                msg.entity = circuitEntity;
                msg.neighbours = neighbours;
                Messenger.Dispatch(msg);
            }

            if (!_isOnPlacedTriggered)
            {
                lineMng.ConnectEntity(circuitEntity, false, false);
            }
        }

        /// <summary>
        /// AddWire returns null when a wire already joins the two virtual coordinates, so a
        /// repeated connect adds no second resistor. The Contains checks keep each side listed only
        /// once. One shared resistor, owned by entity, is recorded on both sides.
        /// </summary>
        private void ConnectNeighbour(ICircuitEntityBehaviour other, ICircuitEntityBehaviour entity)
        {
            Resistor resistor = AddWire(other.Data.VirtualCoord, entity.Data.VirtualCoord, entity);

            if (!entity.Connections.Contains(other))
            {
                entity.Connections.Add(other);
            }

            if (!other.Connections.Contains(entity))
            {
                other.Connections.Add(entity);
            }

            if (resistor != null)
            {
                AddResistor(entity, resistor);
                AddResistor(other, resistor);
            }
        }

        /// <summary>
        /// Only cables and transformers keep resistor lists; other base types ignore the call.
        /// </summary>
        private void AddResistor(ICircuitEntityBehaviour entity, Resistor r)
        {
            switch (EntityTypeHelper.GetBaseType(entity.Data.Type))
            {
                case (EntityType.CABLE):
                    (entity as CableBehaviour).resistors.Add(r);
                    break;
                case (EntityType.TRANSFORMER):
                    (entity as TransformerBehaviour).AddResistor(r);
                    break;
            }
        }

        /// <summary>
        /// Both connection lists drop the other side. Only the other side's resistor list is edited
        /// here, so callers prune the entity's own list themselves.
        /// </summary>
        private void DisconnectNeighbour(ICircuitEntityBehaviour other, ICircuitEntityBehaviour entity, List<CircuitElement> elements)
        {
            if (entity.Connections.Contains(other))
            {
                entity.Connections.Remove(other);
            }

            if (other.Connections.Contains(entity))
            {
                other.Connections.Remove(entity);
            }

            CableBehaviour cableBeh = other as CableBehaviour;
            TransformerBehaviour transformerBeh = other as TransformerBehaviour;
            Resistor tempRes;

            // Cable and transformer neighbours both keep resistor lists, so the cut wires leave
            // either.
            foreach (CircuitElement ce in elements)
            {
                tempRes = ce as Resistor;

                if (transformerBeh != null && tempRes != null)
                {
                    transformerBeh.RemoveResistor(tempRes);
                }

                if (cableBeh == null)
                {
                    continue;
                }

                if (tempRes == null)
                {
                    continue;
                }

                cableBeh.resistors.Remove(tempRes);
            }
        }

        /// <summary>
        /// The Exists check runs with the endpoints in the given order, a first and then b.
        /// </summary>
        private Resistor AddWire(Point a, Point b, ICircuitEntityBehaviour owner)
        {
            return circuit.Exists(a.x, a.y, b.x, b.y) ? null : circuit.AddElement<Resistor>(a, b, owner);
        }

        private bool IsCircuitEntity(IGameEntityBehaviour entity)
        {
            return entity is ICircuitEntityBehaviour;
        }

        private void RemoveCircuitElement<T>(object element) where T : CircuitElement
        {
            circuit.RemoveElement(element as T);
        }

        private void RemoveCircuitElement(CircuitElement element)
        {
            circuit.RemoveElement(element);
        }

        private void RemoveCircuitElements<T>(object[] elements) where T : CircuitElement
        {
            foreach (object o in elements)
            {
                circuit.RemoveElement(o as CircuitElement);
            }
        }

        private T AddCircuitElement<T>(Point coord, Point dir, ICircuitEntityBehaviour owner) where T : CircuitElement
        {
            return circuit.AddElement<T>(coord, 0, 0, dir.x, dir.y, owner);
        }

        private int CountConnections(ICircuitEntityBehaviour entity)
        {
            int count = 0;

            foreach (Point p in entity.Data.Connections)
            {
                if (p == Point.zero)
                {
                    continue;
                }

                ICircuitEntityBehaviour other;

                if (entityManager.GetEntityOnBoardAt(entity.Data.Coord + p, out other) && !other.Data.On)
                {
                    continue;
                }

                count++;
            }

            return count;
        }
    }
}
