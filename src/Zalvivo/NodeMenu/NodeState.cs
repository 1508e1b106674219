/*
 * Three states a menu node can take: complete, open or closed.
 */
namespace Zalvivo.NodeMenu
{
    public enum NodeState
    {
        Complete,
        Open,
        Closed
    }
}
