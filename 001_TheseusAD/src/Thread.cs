/*
 * Pairs a start and an end node to name one segment for debug marking.
 */
namespace TheseusAD
{
    public class Thread
    {
        public Node StartNode;
        public Node EndNode;

        public Thread(Node startNode, Node endNode)
        {
            StartNode = startNode;
            EndNode = endNode;
        }
    }
}
