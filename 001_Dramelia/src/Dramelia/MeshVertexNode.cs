/*
 * Builds a tree of mesh vertices in which each node's parent chain is a path back to the root. add
 * links a child in and sets its parent. isExist and getCount walk that chain upward.
 * addVertexTable and addEdgeTable copy the chain's vertices or connecting edges into a caller's
 * list, skipping duplicates. getLeafs gathers the childless nodes that end each path, and
 * removeChild prunes one level.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Dramelia.StPL;

namespace Dramelia
{
    public class MeshVertexNode : StObject
    {
        /// <summary>
        /// parent is null at the root, and child stays null until the first add; a null child marks
        /// a leaf.
        /// </summary>
        public Ge3dMeshVertex item;
        public MeshVertexNode parent;
        public List<MeshVertexNode> child;

        public MeshVertexNode(Ge3dMeshVertex v)
        {
            item = v;
        }

        public void add(MeshVertexNode node)
        {
            node.parent = this;
            if (child == null) child = new List<MeshVertexNode>();
            child.Add(node);
        }

        /// <summary>
        /// Only direct children are cleared, getting a null item and parent; their own subtrees are
        /// left as they are. This node then counts as a leaf again.
        /// </summary>
        public void removeChild()
        {
            if (child != null)
            {
                foreach (MeshVertexNode node in child)
                {
                    node.item = null;
                    node.parent = null;
                }
                child.Clear();
                child = null;
            }
        }

        public bool isExist(Ge3dMeshVertex v)
        {
            for (MeshVertexNode p = this; p != null; p = p.parent)
            {
                // Casting to object compares references, so no overloaded equality on the vertex
                // type is used.
                if ((object)p.item == (object)v) return true;
            }
            return false;
        }

        public List<MeshVertexNode> getLeafs()
        {
            List<MeshVertexNode> list = new List<MeshVertexNode>(10);
            collectLeafs(list);
            return list;
        }

        /// <summary>
        /// Counts nodes from this one up to the root, inclusive; for root, a, b, calling it on b
        /// returns 3.
        /// </summary>
        public int getCount()
        {
            int count = 0;
            for (MeshVertexNode p = this; p != null; p = p.parent)
            {
                count++;
            }
            return count;
        }

        public void addVertexTable(List<Ge3dMeshVertex> table)
        {
            for (MeshVertexNode p = this; p != null; p = p.parent)
            {
                if (!table.Contains(p.item)) table.Add(p.item);
            }
        }

        /// <summary>
        /// Adds the edge between each consecutive pair going up. For root, a, b, calling it on b
        /// adds the edges (b, a) and (a, root), while the root alone adds none.
        /// </summary>
        public void addEdgeTable(List<Ge3dMeshEdge> table, Ge3dMesh group)
        {
            Ge3dMeshVertex v1 = item;
            for (MeshVertexNode p = parent; p != null; p = p.parent)
            {
                Ge3dMeshVertex v2 = p.item;
                Ge3dMeshEdge e = group.findEdge(v1, v2);
                if (!table.Contains(e)) table.Add(e);
                v1 = v2;
            }
        }

        /// <summary>
        /// Prints this node, indented by one tab per level, then recurses into the children
        /// depth-first.
        /// </summary>
        public void dump(int level)
        {
            if (0 < level)
            {
                for (int i = 0; i < level; i++)
                {
                    Trace.Write("\t");
                }
            }
            Trace.Write("(x = " + item.point.x);
            Trace.Write("\ty = " + item.point.y);
            Trace.Write("\tz = " + item.point.z);
            Trace.WriteLine(")");
            if (child != null)
            {
                foreach (MeshVertexNode node in child)
                {
                    node.dump(level + 1);
                }
            }
        }

        /// <summary>
        /// Depth-first, so the leaves come out in the order of the child lists.
        /// </summary>
        void collectLeafs(List<MeshVertexNode> list)
        {
            if (child == null)
            {
                list.Add(this);
            }
            else
            {
                foreach (MeshVertexNode node in child)
                {
                    node.collectLeafs(list);
                }
            }
        }
    }
}
