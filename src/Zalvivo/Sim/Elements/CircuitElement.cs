/*
 * Declares the element and waveform enums and a base class for circuit parts. A caller sets grid
 * coordinates with Init, then calls SetPoints to build the post points and bounding box. Node
 * numbers come in through SetNode, and solved voltages and currents are passed back through
 * SetNodeVoltage and SetCurrent. The virtual members default to a linear two-post element with no
 * internal nodes, no voltage sources, and no stamping or iteration work; subclasses override these
 * defaults.
 */
using Zalvivo.Interfaces;

namespace Zalvivo.Sim.Elements
{
    /// <summary>
    /// Explicit values, mostly in steps of 100, keep each type's integer fixed if members move;
    /// RESISTOR_POWER sits at 801, next to RESISTOR.
    /// </summary>
    public enum ElementType
    {
        UNDEFINED = 0,
        GROUND = 100,
        VOLTAGE = 200,
        CURRENT = 300,
        WIRE = 400,
        CAPACITOR = 500,
        INDUCTOR = 600,
        TRANSFORMER = 700,
        RESISTOR = 800,
        RESISTOR_POWER = 801,
        SWITCH = 900
    }

    public enum Waveform
    {
        DC,
        AC
    }
}

namespace Zalvivo.Sim.Elements
{
    /// <summary>
    /// A circuit part between two grid points (From, To). Posts are the points its nodes sit on.
    /// </summary>
    public class CircuitElement
    {
        // The circuit whose Stamp the elements write into; set by the Simulator.
        public static Circuit circuit;

        public ElementType type;

        protected ICircuitEntityBehaviour owner;
        /// <summary>
        /// Init sets the raw From (x, y) and To (x2, y2) coordinates; point1 and point2 follow them
        /// only after SetPoints.
        /// </summary>
        protected int x;
        protected int y;
        protected int x2;
        protected int y2;
        protected Point point1;
        protected Point point2;
        /// <summary>
        /// The array has one slot per post plus one per internal node and is sized once in the
        /// constructor; SetNode and GetNode index it by p.
        /// </summary>
        protected int[] nodes;
        /// <summary>
        /// Has the same length as nodes; SetNodeVoltage writes it and Reset zeroes it.
        /// </summary>
        protected float[] volts;
        protected int voltSource;
        protected float current;

        /// <summary>
        /// The sizes come from virtual calls, which C# dispatches to subclass overrides even before
        /// the subclass constructor body runs; the base gives 2 + 0 = 2 slots.
        /// </summary>
        public CircuitElement(ICircuitEntityBehaviour owner)
        {
            this.owner = owner;
            this.type = ElementType.UNDEFINED;
            this.nodes = new int[GetPostCount() + GetInternalNodeCount()];
            this.volts = new float[GetPostCount() + GetInternalNodeCount()];
        }

        public BoundingBox BoundingBox { get; private set; }

        public int XFromUnMult { get { return x; } }
        public int YFromUnMult { get { return y; } }
        public int XToUnMult { get { return x2; } }
        public int YToUnMult { get { return y2; } }

        public virtual bool IsNonLinear
        {
            get { return false; }
        }

        /// <summary>
        /// Stores the coordinates only, so GetPost and BoundingBox keep their old values until
        /// SetPoints runs.
        /// </summary>
        public void Init(int xf, int yf, int xt, int yt)
        {
            x = xf;
            y = yf;
            x2 = xt;
            y2 = yt;
        }

        public void SetPoints()
        {
            point1 = new Point(x, y);
            point2 = new Point(x2, y2);
            BoundingBox = new BoundingBox(x, y, x2, y2);
        }

        /// <summary>
        /// Moves From to (px, py) and To along with it.
        /// </summary>
        public void MoveTo(int px, int py)
        {
            // Keeps the From-to-To offset: with From (1,2) and To (4,2), MoveTo(5,5) gives To
            // (4+5-1, 2+5-2) = (8,5).
            Init(px, py, x2 + px - x, y2 + py - y);
            SetPoints();
        }

        public Point GetPost(int n)
        {
            // Any n other than 0 returns point2.
            return n == 0 ? point1 : point2;
        }

        public virtual int GetPostCount()
        {
            return 2;
        }

        public virtual int GetInternalNodeCount()
        {
            return 0;
        }

        public virtual int GetVoltageSourceCount()
        {
            return 0;
        }

        public void SetNode(int p, int n)
        {
            nodes[p] = n;
        }

        public int GetNode(int p)
        {
            return nodes[p];
        }

        /// <summary>
        /// The base keeps a single voltSource value, and each call replaces the previous one.
        /// </summary>
        public void SetVoltageSource(int n, int v)
        {
            voltSource = v;
        }

        public void SetNodeVoltage(int n, float c)
        {
            // The value is stored before CalculateCurrent runs, so an override sees the new
            // voltage; the base version does nothing.
            volts[n] = c;
            CalculateCurrent();
        }

        protected virtual void CalculateCurrent()
        {
        }

        public virtual void Stamp()
        {
        }

        public virtual void StartIteration()
        {
        }

        public virtual void Update()
        {
        }

        /// <summary>
        /// The base stores c whatever vs is.
        /// </summary>
        public virtual void SetCurrent(int vs, float c)
        {
            current = c;
        }

        /// <summary>
        /// Clears only the solved values; node numbers, coordinates and type stay as they were.
        /// </summary>
        public void Reset()
        {
            for (int i = 0; i < volts.Length; i++)
            {
                volts[i] = 0f;
            }

            current = 0f;
        }

        /// <summary>
        /// By default every pair of posts counts as connected and no post connects to ground;
        /// subclasses override these to change that.
        /// </summary>
        public virtual bool GetConnection(int n1, int n2)
        {
            return true;
        }

        public virtual bool HasGroundConnection(int n)
        {
            return false;
        }
    }
}
