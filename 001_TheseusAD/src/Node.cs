using System.Drawing;

namespace TheseusAD
{
    /// <summary>
    /// A point in one cluster. ThreadConnected means a thread runs from this node to the next one.
    /// </summary>
    public class Node
    {
        public Point Point;
        public Node CoNode; // this is the Node in the Frame or Radius if this is some CapSpiral Node ( and vice versa ). If this is an ordinary AuxSpiral Node, this is null.

        public string ClassName;
        public int CId;
        public bool ThreadConnected;
        public bool IsJoint;
        public int CacheId;

        public Node(Point point, string className, int cId, bool threadConnected)
        {
            Point = point;
            ClassName = className;
            CId = cId;
            ThreadConnected = threadConnected;
            // A node starts as a joint exactly when a thread leaves it.
            IsJoint = threadConnected;
            CacheId = -1;
        }

        /// <summary>
        /// A shallow copy: CoNode is shared with the source.
        /// </summary>
        public static Node Clone(Node n)
        {
            return new Node(n.Point,n.ClassName,n.CId,n.ThreadConnected)
                    {CoNode = n.CoNode, IsJoint = n.IsJoint, CacheId = n.CacheId};
        }
    }
}
