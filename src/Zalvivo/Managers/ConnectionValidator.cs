/*
 * Holds per-type rules for whether a circuit neighbour can take another connection, plus helpers
 * that count and follow connection offsets. Init must run first: it stores the circuit and fills
 * the validator table that GetValidator and ElementCount read. Connections are offsets from an
 * entity's Coord, and Point.zero marks an empty slot. DeviceTable in the same file maps the model
 * string Unity reports to a quality level and resolution. Create builds its single instance
 * lazily.
 */
using System.Collections.Generic;
using Zalvivo.Behaviours.Entities;
using Zalvivo.Data;
using Zalvivo.Interfaces;
using Zalvivo.Sim;
using Zalvivo.Sim.Elements;

namespace Zalvivo.Managers
{

    public static class ConnectionValidator
    {
        /// <summary>
        /// The three validators here decide from the neighbour's taken connections alone;
        /// entityCoord is passed but not read.
        /// </summary>
        public delegate bool Validator(ICircuitEntityBehaviour neighbour, Point entityCoord);
        
        static Circuit circuit;
        static Dictionary<EntityType, Validator> validators;
        static Validator nullValidator;

        public static void Init(Circuit circ)
        {
            circuit = circ;
            validators = new Dictionary<EntityType, Validator>
            {
                { EntityType.CABLE, ValidateCable },
                { EntityType.CONSUMER, ValidateConsumer },
                { EntityType.PRODUCER, ValidateProducer }
            };
            // Rejects every neighbour; GetValidator returns it for any base type without an entry.
            nullValidator = (neighbour, entity) => { return false; };
        }

        static bool ValidateCable(ICircuitEntityBehaviour neighbour, Point entityCoord)
        {
            // A cable neighbour accepts another link only while fewer than 2 of its slots are
            // taken; e.g. one taken slot gives true, two give false.
            return TakenConnections(neighbour.Data.Connections) < 2;
        }

        static bool ValidateConsumer(ICircuitEntityBehaviour neighbour, Point entityCoord)
        {
            // Consumers and producers allow up to 4 taken slots before refusing.
            return TakenConnections(neighbour.Data.Connections) < 4;
        }

        static bool ValidateProducer(ICircuitEntityBehaviour neighbour, Point entityCoord)
        {
            return TakenConnections(neighbour.Data.Connections) < 4;
        }

        /// <summary>
        /// Counts the slots that differ from Point.zero; e.g. [(0,1),(0,0),(1,0),(0,0)] gives 2.
        /// </summary>
        public static int TakenConnections(Point[] connections)
        {
            int taken = 0;
            foreach (Point p in connections)
            {
                if (p != Point.zero)
                    taken++;
            }
            return taken;
        }

        /// <summary>
        /// Adds each offset to the entity's Coord and compares it with target; e.g. Coord (3,4)
        /// with offset (1,0) reaches (4,4). The loop does not stop early, but the result is the
        /// same.
        /// </summary>
        public static bool HasDirectConnectionTo(Point target, ICircuitEntityBehaviour entity)
        {
            bool has = false;
            foreach (Point conn in entity.Data.Connections)
            {
                if (entity.Data.Coord + conn == target)
                    has = true;
            }
            return has;
        }

        /// <summary>
        /// Keeps neighbours that have a connection landing on realCoord. An empty input returns the
        /// same list instance, while any other input returns a new list. A neighbour with two
        /// offsets reaching realCoord is added twice.
        /// </summary>
        public static List<ICircuitEntityBehaviour> FilterNeighbours(Point realCoord, List<ICircuitEntityBehaviour> neighbours)
        {
            if (neighbours.Count == 0)
                return neighbours;
            List<ICircuitEntityBehaviour> newNeigh = new List<ICircuitEntityBehaviour>(4);
            foreach (ICircuitEntityBehaviour ent in neighbours)
            {
                foreach (Point conn in ent.Data.Connections)
                {
                    if (ent.Data.Coord + conn == realCoord)
                    {
                        newNeigh.Add(ent);
                    }
                }
            }
            return newNeigh;
        }

        static Validator GetValidator(EntityType type)
        {
            Validator validator;
            // Looks the type up by its base type, so subtypes share one rule. A missing key leaves
            // validator null, which falls back to nullValidator.
            validators.TryGetValue(EntityTypeHelper.GetBaseType(type), out validator);
            return validator ?? nullValidator;
        }

        static int ElementCount(ICircuitEntityBehaviour entity)
        {
            // Counts the circuit elements at the entity's VirtualCoord, not its Coord; this needs
            // Init to have set circuit.
            List<CircuitElement> elems = circuit.GetElements(entity.Data.VirtualCoord);
            
            return elems.Count;
        }
    }

    public class DeviceInfo
    {
        public int level;
        public float resolution;
    }

    /// <summary>
    /// Maps device model strings to DeviceInfo; any model not in the table gets fallback.
    /// </summary>
    public class DeviceTable
    {
        private Dictionary<string, DeviceInfo> table;
        private DeviceInfo editorDI;
        private DeviceInfo fallback;

        private static DeviceTable instance;

        public DeviceTable()
        {
            table = new Dictionary<string, DeviceInfo>();
            editorDI = new DeviceInfo() { level = 2, resolution = 1f };
            // Used for every unknown model: level 0 at resolution 1.
            fallback = new DeviceInfo() { level = 0, resolution = 1f };

            // Add uses Dictionary.Add, so a repeated model string would throw during construction.
            Add("iPhone1,1", 0, 1f);
            Add("iPhone1,2", 0, 1f);
            Add("iPhone2,1", 0, 1f);
            Add("iPhone3,1", 0, 0.5f);
            Add("iPhone3,2", 0, 0.5f);
            Add("iPhone4,1", 0, 1f);
            Add("iPhone5,1", 1, 1f);
            Add("iPhone5,2", 1, 1f);
            Add("iPhone5,3", 1, 1f);
            Add("iPhone5,4", 1, 1f);
            Add("iPhone6,1", 2, 1f);
            Add("iPhone6,2", 2, 1f);
            Add("iPhone7,2", 2, 1f);
            Add("iPhone7,1", 2, 1f);
            Add("iPhone8,1", 2, 1f);
            Add("iPhone8,2", 2, 1f);
            Add("iPad2,5", 0, 1f);
            Add("iPad2,6", 0, 1f);
            Add("iPad2,7", 0, 1f);
            Add("iPad4,4", 1, 1f);
            Add("iPad4,5", 1, 1f);
            Add("iPad4,6", 1, 1f);
            Add("iPad4,7", 1, 1f);
            Add("iPad4,8", 1, 1f);
            Add("iPad4,9", 1, 1f);
            Add("iPad5,1", 2, 1f);
            Add("iPad5,2", 2, 1f);
            Add("iPad1,1", 0, 1f);
            Add("iPad2,1", 0, 1f);
            Add("iPad2,2", 0, 1f);
            Add("iPad2,3", 0, 1f);
            Add("iPad2,4", 0, 1f);
            Add("iPad3,1", 0, 0.5f);
            Add("iPad3,2", 0, 0.5f);
            Add("iPad3,3", 0, 0.5f);
            Add("iPad3,4", 1, 1f);
            Add("iPad3,5", 1, 1f);
            Add("iPad3,6", 1, 1f);
            Add("iPad4,1", 2, 1f);
            Add("iPad4,2", 2, 1f);
            Add("iPad4,3", 2, 1f);
            Add("iPad5,3", 2, 1f);
            Add("iPad5,4", 2, 1f);
            Add("iPad6,7", 2, 1f);
            Add("iPad6,8", 2, 1f);
            Add("iPod1,1", 0, 1f);
            Add("iPod2,1", 0, 1f);
            Add("iPod3,1", 0, 1f);
            Add("iPod4,1", 0, 1f);
            Add("iPod5,1", 0, 1f);
            Add("iPod7,1", 2, 1f);
        }

        /// <summary>
        /// Builds the table only on the first call; until then Instance returns null.
        /// </summary>
        public static DeviceTable Create()
        {
            instance = instance ?? new DeviceTable();
            return instance;
        }

        public static DeviceTable Instance
        {
            get { return instance; }
        }

        public DeviceInfo GetInfo()
        {
            return GetInfoFor(UnityEngine.SystemInfo.deviceModel);
        }

        /// <summary>
        /// Returns the stored DeviceInfo object itself, not a copy, so a change made by a caller
        /// shows in later lookups for that model, or for all unknown models through fallback.
        /// </summary>
        private DeviceInfo GetInfoFor(string model)
        {
            DeviceInfo info = null;
            table.TryGetValue(model, out info);
            if (info == null)
                info = fallback;
            return info;
        }

        private void Add(string model, int level, float resolution = 1f)
        {
            table.Add(model, new DeviceInfo { level = level, resolution = resolution });
        }
    }
}
