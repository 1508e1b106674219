/*
 * Builds power lines between circuit entities on a grid board and draws the wire meshes that join
 * cables to their neighbours. ConnectEntity and DisconnectEntity walk cable chains outward through
 * FindLineSource and ConnectLineSegments. The result is a LineData whose segments run from a
 * non-cable entity through cables to the next non-cable or to a dead-end cable. A cable stores it
 * at slot 0; a non-cable end stores it at the slot facing the line (0 north, 1 east, 2 south, 3
 * west). After an edit, CheckConnections makes three board-wide passes over shared per-entity
 * ConnectionData: producer reach, then consumer reach, then the isConnected and isDisrupted flags.
 * Wire drawing waits for a cable's OnDrawWires event until the cable is ready, and stored mesh
 * rotations let RedrawWires turn or rebuild wires when a cable rotates.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using DG.Tweening;
using Zalvivo.Interfaces;
using Zalvivo.Data;
using Zalvivo.Sim;
using Zalvivo.Behaviours.Entities;


namespace Zalvivo.Managers
{
    /// <summary>
    /// This is the manager that handles wire connections and rerouting.
    /// Usually called by the EntityManager
    /// </summary>
    public class LineManager
    {
        public static Int32 LINE_ID_COUNTER = -1;
        /// <summary>
        /// Spline widths for the three cable sizes; a wire between two entities is drawn at the
        /// width of its thinner end.
        /// </summary>
        public const Single WIRE_WIDTH_SMALL = 0.02f;
        public const Single WIRE_WIDTH_MEDIUM = 0.03f;
        public const Single WIRE_WIDTH_LARGE = 0.04f;

        /// <summary>
        /// Number of line slots a non-cable entity can hold, one per cardinal side; also the size
        /// of every linesChecked list.
        /// </summary>
        private const Int32 MAX_LINES = 4;
        /// <summary>
        /// Name prefix for wire holder objects; SearchForWire adds it to the other end's object
        /// name, and the cleanup loops match on it.
        /// </summary>
        private const String WIRE_PREFIX = "Wire_";

        private EntityManager entities;
        private PowerVizManager powerViz;
        private AutoTiler autoTiler;

        /// <summary>
        /// Mesh y rotation last seen for each drawn cable. CheckForWireAdjustments compares against
        /// it to detect turning, and having an entry here is what marks a cable as already drawn.
        /// </summary>
        private Dictionary<CableBehaviour, Single> _cableRotation = new Dictionary<CableBehaviour, Single>();
        /// <summary>
        /// Mesh y rotation at the time the cable was first drawn; wire holders are turned by the
        /// difference between the current rotation and this value.
        /// </summary>
        private Dictionary<CableBehaviour, Single> _cableStartRotation = new Dictionary<CableBehaviour, Single>();

        /// <summary>
        /// Neighbours recorded by SaveTempDataForDelete, consumed and cleared by RemoveWires during
        /// the next disconnect.
        /// </summary>
        private List<ICircuitEntityBehaviour> _tempOldNeighbours = new List<ICircuitEntityBehaviour>();

        /// <summary>
        /// Per-entity scratch flags for CheckConnections; entries are created on first sight and
        /// reset at the start of every call.
        /// </summary>
        private Dictionary<ICircuitEntityBehaviour, ConnectionData> _connectionData = new Dictionary<ICircuitEntityBehaviour, ConnectionData>();
        /// <summary>
        /// hasProducer and hasConsumer record whether the producer and consumer walks reached the
        /// entity; linesChecked marks which of its four slots the current pass has already
        /// followed.
        /// </summary>
        private class ConnectionData
        {
            public Boolean hasProducer;
            public Boolean hasConsumer;
            public List<Boolean> linesChecked;

            public ConnectionData(Boolean hasProd, Boolean hasCons)
            {
                hasProducer = hasProd;
                hasConsumer = hasCons;
                // Four entries, one per line slot, matching MAX_LINES; indexing it with a slot
                // above 3 would throw.
                linesChecked = new List<Boolean>() { false, false, false, false };
            }
            /// <summary>
            /// Run for every board entity at the start of CheckConnections, so flags from an
            /// earlier call never carry over.
            /// </summary>
            public void Reset()
            {
                hasProducer = false;
                hasConsumer = false;
                ResetLinesChecked();
            }
            /// <summary>
            /// Run between passes so that each pass can follow every slot again.
            /// </summary>
            public void ResetLinesChecked()
            {
                for (Int32 i = 0; i < MAX_LINES; i++)
                {
                    linesChecked[i] = false;
                }
            }
        }


        #region MAIN_METHODS
        /// <summary>
        /// The entity manager supplies every board lookup used below; all other state starts empty.
        /// </summary>
        public LineManager(EntityManager eMan)
        {
            entities = eMan;
        }

        /// <summary>
        /// Builds the lines that touch circuitEntity. A non-cable starts a new line from each empty
        /// slot that has a neighbour in that direction, so CreateLine runs once for every empty
        /// connected side. A cable first searches its chain for a non-cable end and builds the line
        /// from there, so the line is ordered from that end. isPlaced lets wire drawing wait for a
        /// cable that is still being placed; isLoading skips the board-wide CheckConnections.
        /// </summary>
        public void ConnectEntity(ICircuitEntityBehaviour circuitEntity, Boolean isPlaced, Boolean isLoading = false)
        {

            ICircuitEntityBehaviour source = null;
            ICircuitEntityBehaviour sourceNeighbour = null;
            Int32 lineIndex = -1;


            // Cables and non-cables take different paths: only non-cables have several slots to
            // fill.
            CableBehaviour cable = circuitEntity as CableBehaviour;
            if (cable == null)
            {
                Int32 lineCount = circuitEntity.LineCount;
                for (Int32 i = 0; i < lineCount; i++)
                {

                    // Slots that already hold a line are left alone; only empty sides get
                    // connected.
                    if (circuitEntity.GetLine(i) == null)
                    {

                        // Returns the board entity in the direction of slot i, or null when that
                        // side has no connection offset or its cell is empty.
                        ICircuitEntityBehaviour target = GetNeighbourEntity(circuitEntity, i);
                        if (target != null)
                        {
                            source = circuitEntity;
                            sourceNeighbour = target;
                            lineIndex = i;

                            CreateLine(circuitEntity, isPlaced, source, lineIndex, sourceNeighbour);
                        }
                    }
                }
            }
            else
            {
                // source becomes the first non-cable found by walking the cable chain,
                // sourceNeighbour the cable beside it, and lineIndex the slot on source facing
                // that cable. All three stay null or -1 when the chain reaches no non-cable, and
                // CreateLine then does nothing.
                FindLineSource(circuitEntity, null, ref source, ref sourceNeighbour, ref lineIndex);
                CreateLine(circuitEntity, isPlaced, source, lineIndex, sourceNeighbour);
            }

            // if source was null, the cable must be at the end of a line.
            // in this case, the cable should simply adopt the line data.
            if (source == null && cable != null)
            {
                LineData lineData = circuitEntity.GetLine(0);
                if (lineData == null)
                {
                    lineData = new LineData();
                    circuitEntity.SetLine(0, lineData);
                }

                // With no non-cable end, the line is built starting from this cable; prevEntity
                // may be null here only because circuitEntity is a cable and needs no facing slot.
                ConnectLineSegments(circuitEntity, null, lineData);
                EnableDrawWires(isPlaced, cable);

            }

            // Loading and the reconnects inside DisconnectEntity pass true, leaving one status
            // pass to run afterwards instead of one per connection.
            if (!isLoading)
            {
                CheckConnections();
            }

        }

        /// <summary>
        /// Detaches circuitEntity from the lines it sits in. isRemoved true means it leaves the
        /// board; false means it stays but is cut off. A cable that stays is rebuilt, marked
        /// disrupted, and takes on a neighbouring cable's line when that line lists it. Wires to
        /// former neighbours are removed first, using the list from SaveTempDataForDelete, and
        /// status is rechecked once at the end.
        /// </summary>
        public void DisconnectEntity(ICircuitEntityBehaviour circuitEntity, Boolean isRemoved)
        {
            LineData lineData = null;

            // Runs before line data is touched; RemoveWires compares the current board neighbours
            // against the saved list and clears that list.
            RemoveWires(circuitEntity, isRemoved);

            if (circuitEntity is CableBehaviour)
            {
                lineData = circuitEntity.GetLine(0);

                // A cable with no line or an empty one only needs the wire removal above and the
                // status pass below.
                if (lineData != null && lineData.segments.Count > 0)
                {
                    CableBehaviour prevCable = circuitEntity as CableBehaviour;
                    // new method
                    if (lineData != null)
                    {
                        // Refreshes the disrupted flag on every cable of the old line, based on
                        // whether any of its cables is switched off, before the line is split.
                        CheckForLineDisruption(lineData.segments);

                        LinkedListNode<ICircuitEntityBehaviour> node = lineData.segments.First;

                        while (node != null)
                        {
                            if (node.Value == circuitEntity)
                            {

                                // Only the nodes directly before and after this cable in the line
                                // are touched; anything beyond a neighbouring cable is rebuilt
                                // when that cable reconnects.
                                List<LinkedListNode<ICircuitEntityBehaviour>> listNeighbours = new List<LinkedListNode<ICircuitEntityBehaviour>> {
                                    node.Previous,
                                    node.Next
                                };

                                Int32 count = listNeighbours.Count;
                                for (Int32 i = 0; i < count; i++)
                                {
                                    LinkedListNode<ICircuitEntityBehaviour> tempNode = listNeighbours[i];
                                    if (tempNode != null)
                                    {
                                        ICircuitEntityBehaviour neighbour = tempNode.Value;

                                        if (!EntityTypeHelper.HasTag(neighbour.Data.Type, EntityType.CABLE))
                                        {

                                            // if neighbour is non-cable entity, save what line index is used for this cable
                                            // and clear that line on the entity
                                            Int32 lineIndex = GetLineIndex(neighbour, circuitEntity);
                                            neighbour.ClearLine(lineIndex);

                                        }
                                        else
                                        {

                                            // if neighbour is a cable, clear its line data and recalculate lines
                                            neighbour.SetLine(0, new LineData());
                                            ConnectEntity(neighbour, false, true);
                                        }
                                    }
                                }

                                break;
                            }
                            node = node.Next;
                        }

                        // A removed cable keeps no line and no status flags, so nothing still
                        // reads it as connected or disrupted.
                        if (isRemoved)
                        {
                            circuitEntity.isDisrupted = false;
                            circuitEntity.isConnected = false;
                            circuitEntity.SetLine(0, new LineData());
                        }
                        else
                        {
                            // A cable that stays is reconnected on its own and flagged disrupted.
                            // The loop below then swaps in the line of any neighbouring cable
                            // whose segments already list this cable; when several match, the last
                            // one checked wins.
                            circuitEntity.SetLine(0, new LineData());
                            ConnectEntity(circuitEntity, false, true);
                            circuitEntity.isDisrupted = true;

                            Int32 connectionCount = prevCable.Connections.Count;
                            for (Int32 j = 0; j < connectionCount; j++)
                            {
                                ICircuitEntityBehaviour connection = prevCable.Connections[j];

                                if (connection is CableBehaviour)
                                {
                                    node = connection.GetLine(0).segments.First;

                                    while (node != null)
                                    {
                                        if (node.Value == circuitEntity)
                                        {
                                            circuitEntity.SetLine(0, connection.GetLine(0));
                                            break;
                                        }
                                        node = node.Next;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Other entities drop their reference to this one before its lines are taken
                // apart.
                foreach (ICircuitEntityBehaviour connection in circuitEntity.Connections)
                {
                    connection.Connections.Remove(circuitEntity);
                }

                //loop through lines
                Int32 lineCount = circuitEntity.LineCount;
                // Each slot is handled like a cable's single line: its disruption flag is
                // refreshed, the entities on either side of this one are detached, and then the
                // slot is cleared.
                for (Int32 i = 0; i < lineCount; i++)
                {
                    lineData = circuitEntity.GetLine(i);
                    if (lineData == null)
                    {
                        continue;
                    }

                    // Flags are set from the line as it still stands, including this entity's own
                    // place in it.
                    CheckForLineDisruption(lineData.segments);

                    LinkedListNode<ICircuitEntityBehaviour> node = lineData.segments.First;
                    while (node != null)
                    {
                        if (node.Value == circuitEntity)
                        {

                            List<LinkedListNode<ICircuitEntityBehaviour>> listNeighbours = new List<LinkedListNode<ICircuitEntityBehaviour>> {
                                    node.Previous,
                                    node.Next
                                };

                            Int32 count = listNeighbours.Count;
                            for (Int32 h = 0; h < count; h++)
                            {
                                LinkedListNode<ICircuitEntityBehaviour> tempNode = listNeighbours[h];
                                if (tempNode != null)
                                {
                                    ICircuitEntityBehaviour neighbour = tempNode.Value;

                                    if (!EntityTypeHelper.HasTag(neighbour.Data.Type, EntityType.CABLE))
                                    {

                                        // if neighbour is non-cable entity, save what line index is used for this cable
                                        // and clear that line on the entity
                                        Int32 lineIndex = GetLineIndex(neighbour, circuitEntity);
                                        neighbour.ClearLine(lineIndex);

                                    }
                                    else
                                    {

                                        // if neighbour is a cable, clear its line data and recalculate lines
                                        neighbour.SetLine(0, new LineData());
                                        ConnectEntity(neighbour, false, true);
                                    }
                                }
                            }

                            break;
                        }
                        node = node.Next;
                    }

                    // clear line
                    circuitEntity.ClearLine(i);
                }

                // Only consumers lose isConnected here; other non-cable types keep their current
                // value at this point.
                circuitEntity.isDisrupted = false;
                if (EntityTypeHelper.HasTag(circuitEntity.Data.Type, EntityType.CONSUMER))
                {
                    circuitEntity.isConnected = false;
                }
            }

            // One status pass after all the rebuilds above, which ran with isLoading true.
            CheckConnections();

        }

        /// <summary>
        /// Recomputes isConnected and isDisrupted for the whole board in three passes over
        /// _connectionData: producer reach, consumer reach, then status for each line. Example:
        /// producer P, cable K and consumer C in a row. Pass one marks P and C hasProducer. Pass
        /// two marks C hasConsumer, and because the far end P is a producer, also marks P
        /// hasConsumer. Pass three then finds both ends holding both flags, so K, P and C all
        /// become connected.
        /// </summary>
        public void CheckConnections()
        {
            List<ICircuitEntityBehaviour> AllEntities = new List<ICircuitEntityBehaviour>();
            List<ICircuitEntityBehaviour> AllButCables = new List<ICircuitEntityBehaviour>();

            // Every entity on the board, cables included, gets a cleared entry, because
            // SetConnectionStatus also looks up the entry of a cable at a line's end.
            entities.GetEntitiesOnBoard(ref AllEntities);

            // Reset connection data and get all the non-cables
            Int32 count = AllEntities.Count;
            for (Int32 i = 0; i < count; i++)
            {
                ICircuitEntityBehaviour entity = AllEntities[i];
                if (_connectionData.ContainsKey(entity))
                {
                    _connectionData[entity].Reset();
                }
                else
                {
                    _connectionData.Add(entity, new ConnectionData(false,false));
                }

                // Only non-cables hold per-slot lines, so only they need linesChecked reset
                // between passes and a final status.
                if (!EntityTypeHelper.HasTag(entity.Data.Type, EntityType.CABLE))
                {
                    AllButCables.Add(entity);
                }
            }

            // Find all the producers (red lights)
            List<ProducerBehaviour> AllProducers = new List<ProducerBehaviour>();
            // Each producer starts a walk that sets hasProducer on every non-cable it reaches
            // through lines.
            entities.GetEntitiesOnBoard(ref AllProducers);
            count = AllProducers.Count;
            for (Int32 i = 0; i < count; i++)
            {
                ProducerBehaviour producer = AllProducers[i];

                CheckProducerConnections(producer);
            }

            // Reset linesChecked variable between main loops
            count = AllButCables.Count;
            // Each pass uses linesChecked to follow every slot once, so marks left by the previous
            // pass must be cleared or the next pass would skip those lines.
            for (Int32 i = 0; i < count; i++)
            {
                ICircuitEntityBehaviour entity = AllButCables[i];
                _connectionData[entity].ResetLinesChecked();
            }

            // Find all the consumers (green lights)
            List<ConsumerBehaviour> AllConsumers = new List<ConsumerBehaviour>();
            // Each consumer starts a walk that sets hasConsumer, stopping at producers.
            entities.GetEntitiesOnBoard(ref AllConsumers);
            count = AllConsumers.Count;
            for (Int32 i = 0; i < count; i++)
            {
                ConsumerBehaviour consumer = AllConsumers[i];

                CheckConsumerConnections(consumer);
            }

            // Reset linesChecked variable between main loops
            count = AllButCables.Count;
            for (Int32 i = 0; i < count; i++)
            {
                ICircuitEntityBehaviour entity = AllButCables[i];
                _connectionData[entity].ResetLinesChecked();
            }

            // Go through all non-cables to set each one's isConnected property.
            count = AllButCables.Count;
            // Final pass, with linesChecked cleared again so SetConnectionStatus visits every slot
            // of every non-cable.
            for (Int32 i = 0; i < count; i++) {
                ICircuitEntityBehaviour entity = AllButCables[i];
                SetConnectionStatus(entity);
            }

        }

        /// <summary>
        /// Refreshes isDisrupted on the cables of every line an entity holds, but only while the
        /// entity counts as connected. A line is disrupted when any cable on it is switched off,
        /// and all of its cables get the same flag.
        /// </summary>
        public void CheckForLineDisruption(ICircuitEntityBehaviour circuitEntity)
        {
            if (circuitEntity.isConnected)
            {
                List<LinkedList<ICircuitEntityBehaviour>> lines = new List<LinkedList<ICircuitEntityBehaviour>>();

                // Scans all four slots whatever LineCount is; empty slots are skipped.
                for (Int32 i = 0; i < MAX_LINES; i++)
                {
                    LineData lineData = circuitEntity.GetLine(i);
                    if (lineData != null)
                    {
                        lines.Add(lineData.segments);
                    }
                }

                Int32 count = lines.Count;
                for (Int32 j = 0; j < count; j++)
                {
                    LinkedList<ICircuitEntityBehaviour> segments = lines[j];
                    Boolean isDisrupted = false;


                    LinkedListNode<ICircuitEntityBehaviour> node = segments.First;
                    while (node != null)
                    {
                        if (node.Value is CableBehaviour && !node.Value.Data.On)
                        {
                            isDisrupted = true;
                            break;
                        }
                        node = node.Next;
                    }

                    node = segments.First;

                    while (node != null)
                    {
                        if (EntityTypeHelper.HasTag(node.Value.Data.Type, EntityType.CABLE))
                        {
                            node.Value.isDisrupted = isDisrupted;
                        }
                        node = node.Next;
                    }

                }
            }
        }

        /// <summary>
        /// Records the entity's current board neighbours so the next DisconnectEntity can find and
        /// delete wires to those no longer adjacent. Neighbours are looked up from the entity's
        /// Data.Coord at call time, so a call made after the coordinate has changed records the new
        /// surroundings instead.
        /// </summary>
        public void SaveTempDataForDelete(ICircuitEntityBehaviour source)
        {
            _tempOldNeighbours.Clear();

            CableBehaviour cable = source as CableBehaviour;
            // A cable with no line yet records nothing, so no wires are removed for it later.
            if (cable != null && source.GetLine(0) == null)
            {
                return;
            }

            // Replaces the field with a new list rather than filling the cleared one.
            _tempOldNeighbours = GetNeighbours(source);
        }


       
        #endregion


        #region WIRE_METHODS
        /// <summary>
        /// Only cables drawn at least once have a rotation entry; their wires are turned or rebuilt
        /// if the mesh rotation changed since the last check.
        /// </summary>
        public void RedrawWires(List<ICircuitEntityBehaviour> entities)
        {
            Int32 count = entities.Count;
            for (Int32 i = 0; i < count; i++)
            {
                ICircuitEntityBehaviour circuitEntity = entities[i];
                CableBehaviour cable = circuitEntity as CableBehaviour;
                if (cable != null && _cableRotation.ContainsKey(cable))
                {

                    // The child named Mesh carries the rotation that is compared, and its scale is
                    // reset while wires are drawn.
                    Transform mesh = cable.transform.Find("Mesh");

                    CheckForWireAdjustments(cable, mesh);
                }
            }
        }

        /// <summary>
        /// Drops line data, flags and wires without touching neighbours or running
        /// CheckConnections. The LineData lists are emptied before the slot is cleared, so any
        /// other entity still holding that same LineData object sees an empty line.
        /// </summary>
        public void Unload(ICircuitEntityBehaviour circuitEntity)
        {
            CableBehaviour cable = circuitEntity as CableBehaviour;

            if (cable != null)
            {
                LineData lineData = circuitEntity.GetLine(0);
                if (lineData != null)
                {
                    lineData.producers.Clear();
                    lineData.consumers.Clear();
                    lineData.segments.Clear();
                    circuitEntity.ClearLine(0);
                }

                circuitEntity.isConnected = false;
                circuitEntity.isDisrupted = false;

                Int32 childCount = cable.WireHolder.childCount;
                // Children are walked from the end because each matching child is destroyed
                // immediately, which would shift the indices of later children.
                for (Int32 i = childCount - 1; i >= 0; i--)
                {
                    Transform child = cable.WireHolder.GetChild(i);
                    if (child.name.Contains(WIRE_PREFIX))
                    {
                        child.DOKill(false);
                        cable.Wires.Remove(child.gameObject);
                        GameObject.DestroyImmediate(child.gameObject);
                    }
                }

                // Without this, a later DrawWires would treat the cable as already drawn and
                // compare against an old rotation.
                if (_cableRotation.ContainsKey(cable))
                {
                    _cableRotation.Remove(cable);
                    _cableStartRotation.Remove(cable);
                }
            }
            else if (!EntityTypeHelper.HasTag(circuitEntity.Data.Type, EntityType.CABLE))
            {

                // Non-cables clear all four slots; isDisrupted is reset only when at least one
                // slot held a line.
                for (Int32 i = 0; i < MAX_LINES; i++)
                {
                    LineData lineData = circuitEntity.GetLine(i);
                    if (lineData != null)
                    {
                        lineData.producers.Clear();
                        lineData.consumers.Clear();
                        lineData.segments.Clear();
                        circuitEntity.ClearLine(i);
                        circuitEntity.isDisrupted = false;
                    }
                }
            }
        }
        #endregion

        #region HELPER_METHODS
        //CONNECT RELATED METHODS
        private void CreateLine(ICircuitEntityBehaviour circuitEntity, Boolean isPlaced, ICircuitEntityBehaviour source, Int32 lineIndex, ICircuitEntityBehaviour sourceNeighbour)
        {
            // Builds one line starting at source's slot lineIndex and running through
            // sourceNeighbour and the cables beyond it. A null source, as when a cable chain has
            // no non-cable end, does nothing. The new LineData goes on source first;
            // ConnectLineSegments then appends the rest and stores the line on every entity it
            // reaches.
            if (source == null)
            {
                return;
            }

            // Initialize the source's line.
            LineData lineData = CreateNewLineData(source, lineIndex);

            // Both ends' roles are recorded; the lists refuse duplicates, so adding source again
            // after CreateNewLineData changes nothing.
            AddProducerToLineData(source, lineData);
            AddConsumerToLineData(source, lineData);
            AddProducerToLineData(sourceNeighbour, lineData);
            AddConsumerToLineData(sourceNeighbour, lineData);

            // source heads the line before ConnectLineSegments appends sourceNeighbour and
            // everything beyond it.
            lineData.segments.AddFirst(source);

            ConnectLineSegments(sourceNeighbour, source, lineData);

            // A line with exactly one producer is reversed so that producer comes first. Example:
            // segments C, K1, K2, P with producer P become P, K2, K1, C. The reversed list is a
            // new LinkedList put into lineData.segments, so nodes taken from the old list no
            // longer belong to the line.
            if (lineData.producers.Count == 1 && lineData.segments.First.Value != lineData.producers[0])
            {
                LinkedList<ICircuitEntityBehaviour> newList = new LinkedList<ICircuitEntityBehaviour>();
                LinkedListNode<ICircuitEntityBehaviour> node = lineData.segments.Last;
                while (node != null)
                {
                    newList.AddLast(node.Value);

                    node = node.Previous;
                }
                lineData.segments = newList;
            }

            // This refresh only acts if sourceNeighbour is already marked connected.
            CheckForLineDisruption(sourceNeighbour);

            // Wires are drawn from the cable being connected, or, when that entity is not a cable,
            // from the cable next to it.
            CableBehaviour cable = circuitEntity as CableBehaviour;
            CableBehaviour prevCable = sourceNeighbour as CableBehaviour;
            if (cable != null)
            {
                EnableDrawWires(isPlaced, cable);
            }
            else if (prevCable != null)
            {
                EnableDrawWires(isPlaced, prevCable);
            }
        }

        /// <summary>
        /// Marks source as reached by a producer and follows each unvisited line to the non-cable
        /// at its far end, recursing there. Lines ending in a cable, or holding only one segment,
        /// lead nowhere. Each slot is marked before it is followed, so the recursion ends once
        /// every reachable slot is marked, even when lines form loops. Indexing linesChecked
        /// assumes LineCount is at most four, and every entity reached needs an entry created by
        /// CheckConnections.
        /// </summary>
        private void CheckProducerConnections(ICircuitEntityBehaviour source)
        {
            ConnectionData sourceData = _connectionData[source];
            sourceData.hasProducer = true;

            Int32 lineCount = source.LineCount;
            for (Int32 i = 0; i < lineCount; i++)
            {
                if (sourceData.linesChecked[i])
                {
                    continue;
                }
                sourceData.linesChecked[i] = true;

                LineData lineData = source.GetLine(i);
                if (lineData == null)
                {
                    continue;
                }
                // A single-segment line has no far end; requiring at least two segments also keeps
                // Last.Previous and First.Next below from being null.
                if (lineData.segments.Count <= 1)
                {
                    continue;
                }

                // The far end is whichever end is not source, since a line can run either way
                // after the producer-first reversal.
                ICircuitEntityBehaviour neighbour = lineData.segments.Last.Value;
                Boolean fromFirstToLast = true;
                if (neighbour == source)
                {
                    fromFirstToLast = false;
                    neighbour = lineData.segments.First.Value;
                }
                // A line ending in a cable is a dead end and carries reach no further.
                if (EntityTypeHelper.HasTag(neighbour.Data.Type, EntityType.CABLE))
                {
                    continue;
                }

                // prevNeighbour is the segment touching the far end; it tells which of the far
                // end's slots faces this line.
                ICircuitEntityBehaviour prevNeighbour = lineData.segments.Last.Previous.Value;
                if (!fromFirstToLast)
                {
                    prevNeighbour = lineData.segments.First.Next.Value;
                }

                // -1 means that segment is not one grid unit away from the far end in a cardinal
                // direction, so the line is not treated as reaching it.
                Int32 neighbourToSource = GetLineIndex(neighbour, prevNeighbour);

                if (neighbourToSource == -1)
                {
                    continue;
                }
                // The recursion also follows the far end's line back to source, where source's
                // already marked slots are skipped.
                CheckProducerConnections(neighbour);
            }
        }

        /// <summary>
        /// Same walk as the producer pass but sets hasConsumer. It does not pass through producers:
        /// a producer at a far end is flagged and the walk stops there. A far end whose facing slot
        /// was already visited in this pass is not entered again.
        /// </summary>
        private void CheckConsumerConnections(ICircuitEntityBehaviour source)
        {
            ConnectionData sourceData = _connectionData[source];
            sourceData.hasConsumer = true;

            Int32 lineCount = source.LineCount;
            for (Int32 i = 0; i < lineCount; i++)
            {
                if (sourceData.linesChecked[i])
                {
                    continue;
                }
                sourceData.linesChecked[i] = true;

                LineData lineData = source.GetLine(i);
                if (lineData == null)
                {
                    continue;
                }
                if (lineData.segments.Count <= 1)
                {
                    continue;
                }

                ICircuitEntityBehaviour neighbour = lineData.segments.Last.Value;
                Boolean fromFirstToLast = true;
                if (neighbour == source)
                {
                    fromFirstToLast = false;
                    neighbour = lineData.segments.First.Value;
                }
                if (EntityTypeHelper.HasTag(neighbour.Data.Type, EntityType.CABLE))
                {
                    continue;
                }
                // A producer at the far end only records that a consumer reaches it.
                if (EntityTypeHelper.HasTag(neighbour.Data.Type, EntityType.PRODUCER))
                {
                    _connectionData[neighbour].hasConsumer = true;
                }
                else
                {
                    ICircuitEntityBehaviour prevNeighbour = lineData.segments.Last.Previous.Value;
                    if (!fromFirstToLast)
                    {
                        prevNeighbour = lineData.segments.First.Next.Value;
                    }
                    // If the far end's facing slot was already visited in this pass, that line was
                    // followed from there and is not followed again.
                    Int32 neighbourToSource = GetLineIndex(neighbour, prevNeighbour);
                    if (neighbourToSource == -1 || _connectionData[neighbour].linesChecked[neighbourToSource])
                    {
                        continue;
                    }
                    CheckConsumerConnections(neighbour);
                }
            }
        }

        /// <summary>
        /// Decides for each line whether it is live and writes the result to the cables on it;
        /// source.isConnected becomes true when any of its lines is live. A line is live when both
        /// ends hold both hasProducer and hasConsumer, or when it lists two or more producers. The
        /// test gives the same answer from either end, so a line visited again from its other end
        /// rewrites the same values.
        /// </summary>
        private void SetConnectionStatus(ICircuitEntityBehaviour source)
        {

            ConnectionData sourceData = _connectionData[source];

            Boolean isNetworkConnected = false;
            Int32 lineCount = source.LineCount;
            for (Int32 i = 0; i < lineCount; i++)
            {
                // Each slot is marked as it is visited; after the reset before this pass, none
                // start marked.
                if (sourceData.linesChecked[i])
                {
                    continue;
                }
                sourceData.linesChecked[i] = true;

                LineData lineData = source.GetLine(i);
                if (lineData == null)
                {
                    continue;
                }
                if (lineData.segments.Count <= 1)
                {
                    continue;
                }

                // The far end may be a cable when the line stops at a dead end. Cable entries are
                // reset but never flagged, so such a line is live only through the two-producer
                // rule.
                ICircuitEntityBehaviour neighbour = lineData.segments.Last.Value;
                if (neighbour == source)
                {
                    neighbour = lineData.segments.First.Value;
                }

                ConnectionData neighbourData = _connectionData[neighbour];

                Boolean isConnected = false;
                if (sourceData.hasConsumer && sourceData.hasProducer && neighbourData.hasConsumer && neighbourData.hasProducer)
                {
                    isNetworkConnected = true;
                    isConnected = true;
                }
                else if (lineData.producers.Count >= 2)
                {
                    isConnected = true;
                    isNetworkConnected = true;
                }

                // Cables are updated in order until the first switched-off cable. That cable and
                // those after it keep their previous isConnected, while the loop below gives every
                // cable on the line the disruption flag.
                Boolean isDisrupted = false;
                LinkedListNode<ICircuitEntityBehaviour> node = lineData.segments.First;
                while (node != null)
                {
                    ICircuitEntityBehaviour ce = node.Value;
                    // Producers on the line are passed over.
                    if (!EntityTypeHelper.HasTag(ce.Data.Type, EntityType.PRODUCER))
                    {
                        if (EntityTypeHelper.HasTag(ce.Data.Type, EntityType.CABLE) && !node.Value.Data.On)
                        {
                            isDisrupted = true;
                            break;
                        }

                        if (EntityTypeHelper.HasTag(ce.Data.Type, EntityType.CABLE))
                        {
                                ce.isConnected = isConnected;
                        }
                    }

                    node = node.Next;
                }

                node = lineData.segments.First;
                while (node != null)
                {
                    if (EntityTypeHelper.HasTag(node.Value.Data.Type, EntityType.CABLE))
                    {
                        node.Value.isDisrupted = isDisrupted;
                    }
                    node = node.Next;
                }
            }

            // Non-cables with no lines, or whose lines all fail the test, end up not connected.
            source.isConnected = isNetworkConnected;
        }


        //WIRE METHODS
        private void EnableDrawWires(Boolean isPlaced, CableBehaviour cable)
        {
            // A cable that has just been placed but is not ready waits for its OnDrawWires event;
            // in every other case drawing happens now.
            if (isPlaced && !cable.isReady)
            {
                cable.OnDrawWires += DrawWires;
            }
            else
            {
                DrawWires(cable);
            }
        }

        /// <summary>
        /// Draws wires from cable to each ready neighbouring cable and to each non-cable in its
        /// Connections, and records mesh rotations for later rotation checks. Neighbouring cables
        /// that are not yet ready are skipped and get no wire from this call.
        /// </summary>
        private void DrawWires(CableBehaviour cable)
        {
            // Unsubscribing first makes a deferred draw run once per subscription; removing a
            // handler that was never added does nothing in C#.
            cable.OnDrawWires -= DrawWires;

            Transform mesh = cable.transform.Find("Mesh");

            // A cable drawn before is first brought in line with any rotation since its last
            // check; a new cable records its current rotation as both its current and its starting
            // value.
            if (_cableRotation.ContainsKey(cable))
            {
                CheckForWireAdjustments(cable, mesh);
            }

            if (!_cableRotation.ContainsKey(cable))
            {
                _cableRotation.Add(cable, mesh.localEulerAngles.y);
                _cableStartRotation.Add(cable, mesh.localEulerAngles.y);
            }

            // Connections can hold cables and non-cables; each kind is handled below.
            Int32 cableCount = cable.Connections.Count;
            for (Int32 i = 0; i < cableCount; i++)
            {
                ICircuitEntityBehaviour target = cable.Connections[i];
                CableBehaviour targetAsCable = target as CableBehaviour;
                if (targetAsCable != null)
                {
                    if (!targetAsCable.isReady)
                    {
                        continue;
                    }

                    Transform targetMesh = targetAsCable.transform.Find("Mesh");

                    if (_cableRotation.ContainsKey(targetAsCable))
                    {
                        CheckForWireAdjustments(targetAsCable, targetMesh);
                    }
                    else
                    {
                        _cableRotation.Add(targetAsCable, targetMesh.localEulerAngles.y);
                        _cableStartRotation.Add(targetAsCable, targetMesh.localEulerAngles.y);
                    }
                    // DrawWires returns early if a wire already exists in either direction, so an
                    // already joined pair gets no second wire.
                    DrawWires(mesh, cable, target);
                }
                else if (!EntityTypeHelper.HasTag(target.Data.Type, EntityType.CABLE))
                {
                    DrawWires(mesh, cable, target);
                }
            }
        }

        /// <summary>
        /// Builds one wire holder under source.WireHolder, named WIRE_PREFIX plus the target's
        /// object name and holding up to three splines between matching wire points of the two
        /// ends. An existing wire in either direction stops it, keeping one holder per pair. With
        /// isRedraw false the holder drops into place with a short bounce tween; redraws appear at
        /// once.
        /// </summary>
        private void DrawWires(Transform sourceMesh, ICircuitEntityBehaviour source, ICircuitEntityBehaviour target, Boolean isRedraw = false)
        {
            if (SearchForWire(source, target.gameObject.name) != null)
            {
                return;
            }
            if (SearchForWire(target, source.gameObject.name) != null)
            {
                return;
            }

            // Mesh scales are set to one while point positions are read and restored afterwards,
            // so wire ends are measured at unscaled size.
            Vector3 sourceScale = sourceMesh.localScale;
            sourceMesh.localScale = Vector3.one;

            Transform targetMesh = null;
            Vector3 targetScale = Vector3.one;
            if (target is CableBehaviour)
            {
                // A cable target's mesh scale is set to one the same way; non-cable targets keep
                // their scale.
                targetMesh = target.transform.Find("Mesh");
                targetScale = targetMesh.localScale;
                targetMesh.localScale = Vector3.one;
            }

            // create game object for wire holder and wires
            GameObject holder = CreateNewGameObjectChild(source.WireHolder, WIRE_PREFIX + target.gameObject.name);
            // Three wire children always exist; the size rules below decide which of them get a
            // spline.
            GameObject wire0 = CreateNewGameObjectChild(holder.transform, "Wire_0");
            GameObject wire1 = CreateNewGameObjectChild(holder.transform, "Wire_1");
            GameObject wire2 = CreateNewGameObjectChild(holder.transform, "Wire_2");

            List<Transform> listOne = new List<Transform>();
            List<Transform> listTwo = new List<Transform>();
            Int32 sourceToTargetCardinal;
            if (!EntityTypeHelper.HasTag(source.Data.Type, EntityType.CABLE))
            {
                // A non-cable source uses its single wire point facing the target for all three
                // wires. GetCardinalDirectionIndex returns -1 unless the target sits in the cell
                // of one of the source's connection offsets, so the target must be such an
                // adjacent entity.
                sourceToTargetCardinal = GetCardinalDirectionIndex(source, target);
                listOne.Add(source.WirePoints[sourceToTargetCardinal]);
                listOne.Add(source.WirePoints[sourceToTargetCardinal]);
                listOne.Add(source.WirePoints[sourceToTargetCardinal]);

                listTwo = target.WirePoints;
            }

            Int32 targetToSourceCardinal;
            // A non-cable target likewise uses its one facing point three times, while the
            // source's own point list is used as it is.
            if (!EntityTypeHelper.HasTag(target.Data.Type, EntityType.CABLE))
            {
                targetToSourceCardinal = GetCardinalDirectionIndex(target, source);
                listTwo.Add(target.WirePoints[targetToSourceCardinal]);
                listTwo.Add(target.WirePoints[targetToSourceCardinal]);
                listTwo.Add(target.WirePoints[targetToSourceCardinal]);

                listOne = source.WirePoints;

            }

            Boolean shouldSpawnWires = true;
            // Between two cables, the point lists are reordered so that wire i joins matching
            // sides. A false result means no consistent pairing: no splines are drawn, but the
            // holder is still added.
            if ((source is CableBehaviour) && (target is CableBehaviour))
            {
                shouldSpawnWires = SortWirePoints(source.WirePoints, target.WirePoints, ref listOne, ref listTwo);
            }

            if (shouldSpawnWires)
            {
                // Each end's hash code is matched against the three cable type constants. A
                // non-cable end gets type -1 and width Single.MaxValue, so the other end's width
                // wins below.
                Int32 sourceType = source.Data.Type.GetHashCode();
                Single sourceWidth = Single.MaxValue;
       
                switch (sourceType)
                {
                    case PowerVizItem.CABLE_SMALL_TYPE:
                        sourceWidth = WIRE_WIDTH_SMALL;
                        break;
                    case PowerVizItem.CABLE_MEDIUM_TYPE:
                        sourceWidth = WIRE_WIDTH_MEDIUM;
                        break;
                    case PowerVizItem.CABLE_LARGE_TYPE:
                        sourceWidth = WIRE_WIDTH_LARGE;
                        break;
                    default:
                        sourceType = -1;
                        break;
                }

                Int32 targetType = target.Data.Type.GetHashCode();
                Single targetWidth = Single.MaxValue;
                switch (targetType)
                {
                    case PowerVizItem.CABLE_SMALL_TYPE:
                        targetWidth = WIRE_WIDTH_SMALL;
                        break;
                    case PowerVizItem.CABLE_MEDIUM_TYPE:
                        targetWidth = WIRE_WIDTH_MEDIUM;
                        break;
                    case PowerVizItem.CABLE_LARGE_TYPE:
                        targetWidth = WIRE_WIDTH_LARGE;
                        break;
                    default:
                        targetType = -1;
                        break;
                }


                Single width = sourceWidth;
                Int32 type1 = sourceType;
                Int32 type2 = targetType;
                // The thinner end sets the width; type1 and type2 become the thinner and the
                // thicker type. Example: a medium source and a small target give width 0.02, type1
                // small and type2 medium.
                if (targetWidth < sourceWidth)
                {
                    width = targetWidth;
                    type1 = targetType;
                    type2 = sourceType;

                }

                List<GameObject> wires = new List<GameObject>() {wire0, wire1, wire2 };
                // These branches choose which wires stay. Small-small, or small to a non-cable,
                // keeps only the middle wire. Medium-medium, or medium to a non-cable, keeps the
                // two outer wires. Large keeps all three. Small-medium and medium-large keep the
                // outer two. Any other pairing, such as small with large, keeps all three.
                if ((sourceType == PowerVizItem.CABLE_SMALL_TYPE && targetType == PowerVizItem.CABLE_SMALL_TYPE) ||
                    (type1 == PowerVizItem.CABLE_SMALL_TYPE && type2 == -1))
                {

                    // destory small wire1 and small wire3
                    wires[0] = null;
                    wires[2] = null;
                }
                else if ((sourceType == PowerVizItem.CABLE_MEDIUM_TYPE && targetType == PowerVizItem.CABLE_MEDIUM_TYPE) ||
                    (type1 == PowerVizItem.CABLE_MEDIUM_TYPE && type2 == -1))
                {
                    // destory medium wire2
                    wires[1] = null;
                }
                else if ((sourceType == PowerVizItem.CABLE_LARGE_TYPE && targetType == PowerVizItem.CABLE_LARGE_TYPE) || (type1 == PowerVizItem.CABLE_LARGE_TYPE && type2 == -1))
                {
                    // do nothing
                }
                else if (type1 == PowerVizItem.CABLE_SMALL_TYPE && type2 == PowerVizItem.CABLE_MEDIUM_TYPE)
                {
                    // destroy 2nd
                    wires[1] = null;

                }
                else if (type1 == PowerVizItem.CABLE_MEDIUM_TYPE && type2 == PowerVizItem.CABLE_LARGE_TYPE)
                {
                    // destroy 2nd
                    wires[1] = null;

                }

                for (Int32 i = 0, l = wires.Count; i < l; i++)
                {
                    GameObject wire = wires[i];
                    if (wire == null)
                    {
                        continue;
                    }

                    // Wire i runs from listOne[i] to listTwo[i], so both lists need at least three
                    // entries.
                    Transform item1 = listOne[i];
                    Transform item2 = listTwo[i];

                    Vector3 item1Position = item1.position;
                    Vector3 item2Position = item2.position;

                    // The spline is drawn on the wire object between the two world positions at
                    // the chosen width.
                    CurveUtil.DrawSpline(wire, item1Position, item2Position, -0.1f, 2, width);
                }
            }




            // Scales are restored only after all positions have been read.
            sourceMesh.localScale = sourceScale;

            // Recording the holder on source is what lets SearchForWire find it and stop a second
            // drawing for the pair.
            source.Wires.Add(holder);

            if (target is CableBehaviour)
            {
                targetMesh.localScale = targetScale;
            }

            // A new holder starts hidden, 0.05 above its rest height. After a 0.05 s delay it
            // bounces down to 0 over 0.5 s, and it is shown only when the tween starts, so it
            // stays hidden during the delay.
            if (!isRedraw)
            {
                holder.SetActive(false);
                holder.transform.localPosition = new Vector3(0, 0.05f, 0);

                holder.transform.DOKill(false);
                holder.transform.DOLocalMoveY(0, 0.5f, false).SetEase(Ease.OutBounce).SetDelay(0.05f).OnStart(() => {
                    OnWireDropStart(holder.transform);
                });
            }
        }

        /// <summary>
        /// Tween start callback that reveals the hidden wire holder.
        /// </summary>
        private void OnWireDropStart(Transform holder)
        {
            holder.gameObject.SetActive(true);
        }

        /// <summary>
        /// Orders two cables' three wire points so index i on one cable faces index i on the other.
        /// The directions from point 0 and from point 2 toward point 1 show which way each list
        /// runs. If either cable's points lie exactly along x, both lists are ordered by x; along
        /// z, by z. For diagonal layouts, lists are paired by shared rounded coordinates of the
        /// point 0s. The aligned cases append to the ref lists; the other cases point them at the
        /// input lists.
        /// </summary>
        private Boolean SortWirePoints(List<Transform> list1, List<Transform> list2, ref List<Transform> sortedList1, ref List<Transform> sortedList2)
        {
            // Each direction is normalized, so exactly axis-aligned points give a component of
            // exactly 1 or -1.
            Vector3 firstMiddleWith0Norm = (list1[1].position - list1[0].position).normalized;
            Vector3 firstMiddleWith2Norm = (list1[1].position - list1[2].position).normalized;

            Vector3 secondMiddleWith0Norm = (list2[1].position - list2[0].position).normalized;
            Vector3 secondMiddleWith2Norm = (list2[1].position - list2[2].position).normalized;

            // checks for x axis align wires
            if (Mathf.Abs(firstMiddleWith0Norm.x) == 1 || Mathf.Abs(secondMiddleWith0Norm.x) == 1)
            {
                // Example: points at x = 0, 1, 2 give +1 for the point-0 direction and -1 for the
                // point-2 direction, so the order stays 0, 1, 2. Points at x = 2, 1, 0 give -1 and
                // +1 and are reversed, so aligned points end up ordered from the lowest x.
                if (firstMiddleWith0Norm.x > firstMiddleWith2Norm.x)
                {
                    sortedList1.Add(list1[0]);
                    sortedList1.Add(list1[1]);
                    sortedList1.Add(list1[2]);
                }
                else
                {
                    sortedList1.Add(list1[2]);
                    sortedList1.Add(list1[1]);
                    sortedList1.Add(list1[0]);
                }

                if (secondMiddleWith0Norm.x > secondMiddleWith2Norm.x)
                {
                    sortedList2.Add(list2[0]);
                    sortedList2.Add(list2[1]);
                    sortedList2.Add(list2[2]);
                }
                else
                {
                    sortedList2.Add(list2[2]);
                    sortedList2.Add(list2[1]);
                    sortedList2.Add(list2[0]);
                }

                return true;
            }


            // checks for z axis align wires
            if (Mathf.Abs(firstMiddleWith0Norm.z) == 1 || Mathf.Abs(secondMiddleWith0Norm.z) == 1)
            {
                // Same rule on z: aligned points end up ordered from the lowest z.
                if (firstMiddleWith0Norm.z > firstMiddleWith2Norm.z)
                {
                    sortedList1.Add(list1[0]);
                    sortedList1.Add(list1[1]);
                    sortedList1.Add(list1[2]);
                }
                else
                {
                    sortedList1.Add(list1[2]);
                    sortedList1.Add(list1[1]);
                    sortedList1.Add(list1[0]);
                }

                if (secondMiddleWith0Norm.z > secondMiddleWith2Norm.z)
                {
                    sortedList2.Add(list2[0]);
                    sortedList2.Add(list2[1]);
                    sortedList2.Add(list2[2]);
                }
                else
                {
                    sortedList2.Add(list2[2]);
                    sortedList2.Add(list2[1]);
                    sortedList2.Add(list2[0]);
                }

                return true;
            }


            // Diagonal case: neither axis test passed, and both cables' point-0 directions have a
            // z component strictly between 0 and 1 in size.
            if (Mathf.Abs(firstMiddleWith0Norm.z) < 1 && Mathf.Abs(firstMiddleWith0Norm.z) > 0 && Mathf.Abs(secondMiddleWith0Norm.z) < 1 && Mathf.Abs(secondMiddleWith0Norm.z) > 0)
            {
                Vector3 first0Pos = list1[0].position;
                Vector3 first2Pos = list1[2].position;

                Vector3 second0Pos = list2[0].position;

                // Coordinates are rounded to one decimal before comparing. If the two point 0s
                // share an x or a z, the lists already pair up.
                if (Math.Round(first0Pos.x, 1) == Math.Round(second0Pos.x, 1) || Math.Round(first0Pos.z, 1) == Math.Round(second0Pos.z, 1))
                {

                    sortedList1 = list1;
                    sortedList2 = list2;
                    return true;
                }
                else if (Math.Round(first2Pos.x, 1) == Math.Round(second0Pos.x, 1) || Math.Round(first2Pos.z, 1) == Math.Round(second0Pos.z, 1))
                {

                    // Reversing only the first list pairs its point-2 side with the second cable's
                    // point 0.
                    sortedList1.Add(list1[2]);
                    sortedList1.Add(list1[1]);
                    sortedList1.Add(list1[0]);
                    sortedList2 = list2;
                    return true;

                }
                else
                {
                    // No shared coordinate: the lists are left as given, and false tells DrawWires
                    // to draw no splines.
                    D.Log("WTF - THIS SHOULDN'T HAPPEN");
                    sortedList1 = list1;
                    sortedList2 = list2;
                    return false;
                }

            }

            // Any layout not covered above uses the points in their given order.
            sortedList1 = list1;
            sortedList2 = list2;

            return true;
        }

        /// <summary>
        /// The transform is parented first and its local position, rotation and scale reset
        /// afterwards, so the child sits exactly at its parent's origin whatever its world
        /// placement was.
        /// </summary>
        private GameObject CreateNewGameObjectChild(Transform parent, String name)
        {
            GameObject go = new GameObject();
            go.name = name;
            go.transform.parent = parent;
            go.transform.localPosition = Vector3.zero;
            go.transform.localEulerAngles = Vector3.zero;
            go.transform.localScale = Vector3.one;
            return go;
        }

        /// <summary>
        /// Finds which cardinal side of source faces target by checking the board cell at each
        /// non-zero connection offset. Indices follow GetLineIndex's order: 0 for y = 1, 1 for x =
        /// 1, 2 for y = -1, 3 for x = -1. The loop does not stop at a match, so a later matching
        /// offset overrides an earlier one; -1 means target was not found.
        /// </summary>
        private Int32 GetCardinalDirectionIndex(ICircuitEntityBehaviour source, ICircuitEntityBehaviour targetCable)
        {
            Int32 arrayIndex = -1;
            Int32 connectionLength = source.Data.Connections.Length;
            for (Int32 i = 0; i < connectionLength; i++)
            {
                Point p = source.Data.Connections[i];
                // A zero offset means no connection on that side.
                if (p == Point.zero)
                {
                    continue;
                }

                ICircuitEntityBehaviour neighbour;
                // The offset is added to the grid coordinate, so the lookup is by board cell, not
                // world position.
                if (entities.GetEntityOnBoardAt(source.Data.Coord + p, out neighbour))
                {
                    if (neighbour == targetCable)
                    {
                        if (p.y == 1) // 12
                        {
                            arrayIndex = 0;
                        }
                        else if (p.x == 1) // 3
                        {
                            arrayIndex = 1;
                        }
                        else if (p.y == -1) //6
                        {
                            arrayIndex = 2;
                        }
                        else if (p.x == -1) // 9
                        {
                            arrayIndex = 3;
                        }
                    }
                }
            }

            return arrayIndex;
        }

        /// <summary>
        /// Reacts to a change in the mesh's local y rotation since the last check. Both angles are
        /// reduced to their fraction of a quarter turn, rounded to one decimal. If the fractions
        /// differ, every wire between this cable and its connections is destroyed and redrawn
        /// without the drop tween. If they match, each holder is turned by how far the mesh has
        /// rotated from its starting rotation. Example: 0 to 90 gives fractions 0 and 0, so holders
        /// turn; 0 to 45 gives 0 and 0.5, so wires are rebuilt.
        /// </summary>
        private void CheckForWireAdjustments(CableBehaviour cable, Transform mesh)
        {
            Vector3 meshEulerAngles = mesh.localEulerAngles;
            Single newRotation = meshEulerAngles.y;
            // An exact float comparison: any change in the stored angle triggers an update.
            if (newRotation != _cableRotation[cable])
            {
                Int32 childCount = cable.WireHolder.childCount;
                Single meshRotation = (Single)Math.Round((mesh.localEulerAngles.y / 90) % 1, 1);
                Single startupRotation = (Single)Math.Round((_cableRotation[cable] / 90) % 1, 1);
                if (Mathf.Abs(meshRotation - startupRotation) > 0)
                {

                    Int32 connectionCount = cable.Connections.Count;
                    for (Int32 i = 0; i < connectionCount; i++)
                    {
                        ICircuitEntityBehaviour connection = cable.Connections[i];
                        // Wires in both directions are rebuilt, since the holder for a pair can
                        // sit under either end.
                        if (connection != cable)
                        {

                            GameObject wire = SearchForWire(cable, connection.gameObject.name);
                            if (wire != null)
                            {
                                wire.transform.DOKill(false);
                                cable.Wires.Remove(wire);
                                GameObject.DestroyImmediate(wire);
                                DrawWires(mesh, cable, connection, true);


                            }
                            // The connection's own wire toward this cable is rebuilt from the
                            // connection's side, using the connection's mesh.
                            wire = SearchForWire(connection, cable.gameObject.name);
                            if (wire != null)
                            {
                                Transform connectionMesh = connection.transform.Find("Mesh");

                                wire.transform.DOKill(false);
                                connection.Wires.Remove(wire);
                                GameObject.DestroyImmediate(wire);
                                DrawWires(connectionMesh, connection, cable, true);
                            }
                        }
                    }
                }
                else
                {
                    for (Int32 i = childCount - 1; i >= 0; i--)
                    {
                        Transform child = cable.WireHolder.GetChild(i);
                        // Only holders named with WIRE_PREFIX are turned; other children keep
                        // their rotation.
                        if (child.name.Contains(WIRE_PREFIX))
                        {
                            Vector3 childLocalEuler = child.transform.localEulerAngles;
                            Vector3 meshLocalEuler = mesh.localEulerAngles;
                            // The rotation is set from the starting angle rather than added to, so
                            // repeated turns do not build up.
                            childLocalEuler.y = meshLocalEuler.y - _cableStartRotation[cable];
                            child.transform.localEulerAngles = childLocalEuler;
                        }
                    }
                }
                // The new angle becomes the reference for the next check, whichever branch ran.
                _cableRotation[cable] = mesh.localEulerAngles.y;
            }
        }

        /// <summary>
        /// Looks up a holder in source.Wires named WIRE_PREFIX plus the other end's object name, so
        /// a pair of ends is identified by object names. Returns null when none matches.
        /// </summary>
        private GameObject SearchForWire(ICircuitEntityBehaviour source, String nameStr)
        {
            nameStr = WIRE_PREFIX + nameStr;
            Int32 count = source.Wires.Count;
            for (Int32 i = 0; i < count; i++)
            {
                GameObject wire = source.Wires[i];
                // Destroyed holders compare equal to null under Unity's object comparison and are
                // skipped.
                if (wire == null)
                {
                    continue;
                }

                if (wire.name == nameStr)
                {
                    return wire;
                }
            }
            return null;
        }

        /// <summary>
        /// Deletes wires that no longer belong. Unless the entity is being removed, neighbours from
        /// SaveTempDataForDelete that are still adjacent are dropped from the saved list, so only
        /// departed neighbours lose their wire; on removal all saved neighbours do. A cable being
        /// removed also loses all of its own holders and rotation records.
        /// </summary>
        private void RemoveWires(ICircuitEntityBehaviour source, Boolean isRemoved)
        {
            List<ICircuitEntityBehaviour> currentNeighbours = GetNeighbours(source);
            Int32 len = currentNeighbours.Count;
            for (Int32 i = 0; i < len; i++)
            {
                ICircuitEntityBehaviour neighbour = currentNeighbours[i];
                // When the entity only moved, neighbours still beside it keep their wire.
                if (!isRemoved && _tempOldNeighbours.Contains(neighbour))
                {
                    _tempOldNeighbours.Remove(neighbour);
                }
            }

            CableBehaviour cable = source as CableBehaviour;
            if (cable != null)
            {
                // Only a cable that leaves the board loses its own holders here; a cable that
                // stays keeps them.
                if (isRemoved)
                {
                    if (_cableRotation.ContainsKey(cable))
                    {
                        _cableRotation.Remove(cable);
                        _cableStartRotation.Remove(cable);
                    }

                    Int32 childCount = cable.WireHolder.childCount;
                    for (Int32 i = childCount - 1; i >= 0; i--)
                    {
                        Transform child = cable.WireHolder.GetChild(i);
                        if (child.name.Contains(WIRE_PREFIX))
                        {
                            child.DOKill(false);
                            cable.Wires.Remove(child.gameObject);
                            GameObject.DestroyImmediate(child.gameObject);
                        }
                    }
                }
            }

            Int32 count = _tempOldNeighbours.Count;
            for (Int32 i = count - 1; i >= 0; i--)
            {
                ICircuitEntityBehaviour oldNeighbour = _tempOldNeighbours[i];

                GameObject wire = null;
                // For a cable neighbour, the holder is looked up on the neighbour under this
                // entity's name; for a non-cable neighbour, it is looked up on this entity under
                // the neighbour's name.
                if (oldNeighbour is CableBehaviour)
                {
                    wire = SearchForWire(oldNeighbour, source.gameObject.name);
                }
                else
                {
                    wire = SearchForWire(source, oldNeighbour.gameObject.name);
                }

                if (wire != null)
                {
                    wire.transform.DOKill(false);
                    oldNeighbour.Wires.Remove(wire);
                    GameObject.DestroyImmediate(wire);
                }
            }

            // Emptying the list means a later call without a fresh SaveTempDataForDelete removes
            // only wires of the entity's own, if any.
            _tempOldNeighbours.Clear();
        }

        //GETTERS
        private List<ICircuitEntityBehaviour> GetNeighbours(ICircuitEntityBehaviour circuitEntity)
        {
            // Collects the board entities at each non-zero connection offset, in the order of
            // Data.Connections; offsets with an empty cell add nothing, so the list can be shorter
            // than MAX_LINES.
            List<ICircuitEntityBehaviour> neighbours = new List<ICircuitEntityBehaviour>(MAX_LINES);
            foreach (Point connection in circuitEntity.Data.Connections)
            {
                if (connection == Point.zero)
                {
                    continue; // skip if no connection in this direction
                }

                ICircuitEntityBehaviour neighbour;
                // Neighbours are found by grid cell through Data.Coord, not by world position.
                if (entities.GetEntityOnBoardAt(circuitEntity.Data.Coord + connection, out neighbour))
                {
                    neighbours.Add(neighbour);
                }
            }
            return neighbours;
        }

        /// <summary>
        /// Line-level form of the public disruption check: a line is disrupted when any cable on it
        /// is switched off, every cable on it is given that flag, and the flag is returned. Unlike
        /// the public overload, it does not require any entity to be connected.
        /// </summary>
        private Boolean CheckForLineDisruption(LinkedList<ICircuitEntityBehaviour> segments)
        {

            Boolean isDisrupted = false;
            LinkedListNode<ICircuitEntityBehaviour> node = segments.First;
            while (node != null)
            {
                if (node.Value is CableBehaviour && !node.Value.Data.On)
                {
                    isDisrupted = true;
                    break;
                }
                node = node.Next;
            }

            node = segments.First;

            while (node != null)
            {
                if (EntityTypeHelper.HasTag(node.Value.Data.Type, EntityType.CABLE))
                {
                    node.Value.isDisrupted = isDisrupted;
                }
                node = node.Next;
            }

            return isDisrupted;
        }


        // * You do not need to provide prevEntity, unless you are trying to
        // * calculate starting from an underground cable.
        private void ConnectLineSegments(ICircuitEntityBehaviour entity, ICircuitEntityBehaviour prevEntity, LineData lineData)
        {
            // Appends entity and stores the line on it: at slot 0 for a cable, or for a non-cable
            // at the slot facing prevEntity, which then ends the walk. A cable carries on through
            // every neighbour except prevEntity, so a branching cable chain adds all of its
            // branches, depth first, to the same segments list.
            lineData.segments.AddLast(entity);

            Boolean isCable = false;
            if (entity is CableBehaviour)
            {
                isCable = true;
                entity.SetLine(0, lineData);
            }
            else
            {
                // prevEntity is required here; a non-cable with a null prevEntity has no direction
                // from which to compute its slot.
                Int32 lineIndex = GetLineIndex(entity, prevEntity);
                entity.SetLine(lineIndex, lineData);

            }

            if (!isCable)
            {
                return;
            }

            // Only cables reach this point and spread the line further.
            List<ICircuitEntityBehaviour> neighbours = GetNeighbours(entity);

            Int32 count = neighbours.Count;
            for (Int32 i = 0; i < count; i++)
            {
                ICircuitEntityBehaviour neighbour = neighbours[i];
                // Skipping the previous entity keeps the walk from stepping straight back along
                // the chain.
                if (neighbour == prevEntity)
                {
                    continue; // skip if the neighbour is the same as the previous neighbour
                }

                // A non-cable reached from a cable ends this branch: it joins the segments and the
                // producer and consumer lists and gets the line at the slot facing the cable.
                if (!EntityTypeHelper.HasTag(neighbour.Data.Type, EntityType.CABLE))
                {
                    lineData.segments.AddLast(neighbour);
                    AddProducerToLineData(neighbour, lineData);
                    AddConsumerToLineData(neighbour, lineData);
                    Int32 lineIndex = GetLineIndex(neighbour, entity);

                    // If that non-cable already heads the line, the cable chain has looped back to
                    // its starting entity. It then gets its own LineData at the facing slot,
                    // holding a reversed copy of the segments so far, instead of the shared line.
                    // Example: segments E, K1, K2, E give a new line E, K2, K1, E on E's slot
                    // toward K2.
                    if (lineData.segments.First.Value == neighbour)
                    {
                        LineData innerLineData = CreateNewLineData(neighbour, lineIndex);
                        innerLineData.segments.Clear();
                        LinkedList<ICircuitEntityBehaviour> newList = new LinkedList<ICircuitEntityBehaviour>();
                        LinkedListNode<ICircuitEntityBehaviour> node = lineData.segments.Last;
                        while (node != null)
                        {
                            newList.AddLast(node.Value);

                            node = node.Previous;
                        }
                        innerLineData.segments = newList;
                    }
                    else
                    {
                        // Otherwise the non-cable shares this same LineData at its facing slot.
                        neighbour.SetLine(lineIndex, lineData);
                    }
                }
                else
                {

                    // The current cable becomes prevEntity for the next step.
                    ConnectLineSegments(neighbour, entity, lineData);
                }
            }
        }

        /// <summary>
        /// Consumers and transformers are both listed as consumers; null and duplicate entries are
        /// ignored.
        /// </summary>
        private void AddConsumerToLineData(ICircuitEntityBehaviour consumer, LineData lineData)
        {
            if (consumer == null)
            {
                return;
            }
            if (!EntityTypeHelper.HasTag(consumer.Data.Type, EntityType.CONSUMER) && !EntityTypeHelper.HasTag(consumer.Data.Type, EntityType.TRANSFORMER))
            {
                return;
            }
            if (lineData.consumers.Contains(consumer))
            {
                return;
            }
            lineData.consumers.Add(consumer);
        }

        /// <summary>
        /// Only producer-tagged entities are listed; null and duplicate entries are ignored.
        /// </summary>
        private void AddProducerToLineData(ICircuitEntityBehaviour producer, LineData lineData)
        {
            if (producer == null)
            {
                return;
            }
            if (!EntityTypeHelper.HasTag(producer.Data.Type, EntityType.PRODUCER))
            {
                return;
            }
            if (lineData.producers.Contains(producer))
            {
                return;
            }
            lineData.producers.Add(producer);
        }

        /// <summary>
        /// Makes a fresh line that already lists source as producer or consumer and stores it on
        /// source at lineIndex.
        /// </summary>
        private LineData CreateNewLineData(ICircuitEntityBehaviour source, Int32 lineIndex)
        {
            LineData lineData = new LineData();
            AddProducerToLineData(source, lineData);
            AddConsumerToLineData(source, lineData);
            source.SetLine(lineIndex, lineData);
            return lineData;
        }

        /// <summary>
        /// Depth-first search along a cable chain for a non-cable next to any cable in it. On
        /// finding one it sets source to that entity, sourceNeighbour to the cable beside it and
        /// lineIndex to source's slot facing that cable, then returns from that level. The ref
        /// values are left untouched when none is found.
        /// </summary>
        private void FindLineSource(ICircuitEntityBehaviour entity, ICircuitEntityBehaviour prevEntity, ref ICircuitEntityBehaviour source, ref ICircuitEntityBehaviour sourceNeighbour, ref Int32 lineIndex)
        {
            List<ICircuitEntityBehaviour> neighbours = GetNeighbours(entity);

            Int32 count = neighbours.Count;
            for (Int32 i = 0; i < count; i++)
            {
                ICircuitEntityBehaviour neighbour = neighbours[i];
                // Skipping the cable just come from keeps the search from turning straight back.
                if (neighbour == prevEntity)
                {
                    continue; // skip if the neighbour is the same as the previous neighbour
                }

                // A non-cable beside this cable ends the search at this level.
                if (!EntityTypeHelper.HasTag(neighbour.Data.Type, EntityType.CABLE))
                {
                    source = neighbour;
                    sourceNeighbour = entity;
                    lineIndex = GetLineIndex(source, entity);
                    return;
                }
                else
                {

                    // Recurses into a neighbouring cable with this cable as prevEntity. The loop
                    // then carries on, so a later non-cable neighbour at this level can overwrite
                    // what the deeper call found.
                    FindLineSource(neighbour, entity, ref source, ref sourceNeighbour, ref lineIndex);
                }
            }
        }

        #endregion
        /// <summary>
        /// Returns source's slot facing targetCable from the difference in world position, which
        /// must be exactly one unit along z or x; anything else gives -1. z is tested before x, so
        /// slots 0 and 2 win when both match. Example: a target at source + (0, 0, 1) gives 0; at
        /// source + (-1, 0, 0) gives 3.
        /// </summary>
        public Int32 GetLineIndex(ICircuitEntityBehaviour source, ICircuitEntityBehaviour targetCable)
        {
            // World positions are compared with exact equality, so this depends on entities
            // sitting exactly on a one-unit grid.
            Vector3 norm = (targetCable.transform.position - source.transform.position);

            // cable direction comes from 12 0'clock (z = 1,x = 0)
            if (norm.z == 1)
            {
                return 0;
            } // cable direction comes from 3 o'clock (x = 1, z = 0)
            else if (norm.x == 1)
            {
                return 1;
            } // cable direction comes from 6 0'clock (z = -1, x = 0)
            else if (norm.z == -1)
            {
                return 2;
            } // cable direction comes from 9 o'clock (x = -1, z = 0)
            else if (norm.x == -1)
            {
                return 3;
            }
            return -1;
        }


        /// <summary>
        /// Returns the board entity in direction lineIndex, using the first non-zero connection
        /// offset that points that way; it returns null when that cell is empty or no offset points
        /// that way.
        /// </summary>
        private ICircuitEntityBehaviour GetNeighbourEntity(ICircuitEntityBehaviour source, Int32 lineIndex)
        {
            // Get all of the non-null connections from inside the entity
            Int32 connectionLength = source.Data.Connections.Length;
            for (Int32 i = 0; i < connectionLength; i++)
            {
                Point p = source.Data.Connections[i];
                if (p == Point.zero)
                {
                    continue;
                }

                // Each test looks at one component only, so an offset of (1, 1) would match both
                // slot 0 and slot 1.
                Boolean isSameLine = false;
                isSameLine |= (lineIndex == 0 && p.y == 1);  // 12
                isSameLine |= (lineIndex == 1 && p.x == 1);  // 3 
                isSameLine |= (lineIndex == 2 && p.y == -1); // 6
                isSameLine |= (lineIndex == 3 && p.x == -1); // 9

                if (isSameLine)
                { // Search for entities around the source point, looking for a matching connection
                  // Search in all four directions around the source; 12, 3, 6, 9 cardinal compass directions
                    ICircuitEntityBehaviour neighbour;
                    // Only the first offset in the requested direction is tried; an empty cell
                    // there returns null without looking at later offsets.
                    if (!entities.GetEntityOnBoardAt(source.Data.Coord + p, out neighbour))
                    {
                        return null;
                    }

                    return neighbour;


                }
            }
            return null;
        }

    }
}
