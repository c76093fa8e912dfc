/*
 * Pairs one parent object id with its distance in a parent chain. OimParentNodeCollection sets the
 * distance to the node's one-based position, so the first parent has distance 1.
 */
namespace Torritix.QuickConnect.Connectors.RalveLia.oimImpl
{
    public class OimParentNode
    {
        private readonly int _distance;
        private readonly OimObjectId _root;

        public OimParentNode(OimObjectId root, int distance)
        {
            _root = root;
            _distance = distance;
        }

        public int Distance
        {
            get { return _distance; }
        }

        public OimObjectId Root
        {
            get { return _root; }
        }

        public override string ToString()
        {
            return string.Format("[{0}] {1}", _distance, _root);
        }
    }
}
