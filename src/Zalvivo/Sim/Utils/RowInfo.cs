/*
 * Holds the bookkeeping for one row of the circuit matrix. Stamp reads type, value, mapRow and
 * mapCol to redirect or fold entries, and sets rsChanges and lsChanges.
 */
namespace Zalvivo.Sim.Utils
{
    public class RowInfo
    {
        public const int ROW_NORMAL = 0;
        public const int ROW_CONST = 1;
        public const int ROW_EQUAL = 2;
        public int nodeEq;
        public int type;
        public int mapCol;
        public int mapRow;
        public float value;
        public bool rsChanges;
        public bool lsChanges;
        public bool dropRow;

        public RowInfo()
        {
            type = ROW_NORMAL;
        }

        /// <summary>
        /// Restores every field to the state a new instance starts in, so the object can be reused.
        /// </summary>
        public void Reset()
        {
            nodeEq = 0;
            type = ROW_NORMAL;
            mapCol = 0;
            mapRow = 0;
            value = 0f;
            rsChanges = false;
            lsChanges = false;
            dropRow = false;
        }
    }
}
