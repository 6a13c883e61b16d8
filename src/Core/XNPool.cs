using System;
using System.Collections.Generic;

namespace Core
{
    /// <summary>
    /// A fixed set of pre-built items handed out and taken back, so bullets, texts and sparks are
    /// reused instead of allocated during play. Callers re-initialise an item each time they get
    /// it. Returns are deferred: nodes are flagged while ActiveNodes is being walked and leave it
    /// together in ReturnAllFlagged.
    /// </summary>
    public class XNPool<T> where T : new()
    {
        /// <summary>
        /// One slot of the pool. The item stays with its node for the pool's whole life.
        /// </summary>
        public class Node
        {
            public readonly T Item;
            internal bool IsActive;
            internal bool IsFlagged;

            internal Node(T item)
            {
                Item = item;
            }
        }

        private static readonly Predicate<Node> isFlagged = node => node.IsFlagged;

        private readonly List<Node> allNodes;
        private readonly List<Node> activeNodes;
        private readonly Stack<Node> freeNodes;
        private readonly List<Node> flaggedNodes;

        public XNPool(int capacity)
        {
            allNodes = new List<Node>(capacity);
            activeNodes = new List<Node>(capacity);
            freeNodes = new Stack<Node>(capacity);
            flaggedNodes = new List<Node>();
            for (int i = 0; i < capacity; i++)
            {
                Node node = new Node(new T());
                allNodes.Add(node);
                freeNodes.Push(node);
            }
        }

        /// <summary>
        /// Nodes in use, oldest first: a full pool frees its longest-lived nodes from the front
        /// (ParticleSystem.Emit).
        /// </summary>
        public IReadOnlyList<Node> ActiveNodes
        {
            get { return activeNodes; }
        }

        /// <summary>
        /// Every node, idle ones included, so each item can be configured once up front.
        /// </summary>
        public IEnumerable<Node> AllNodes
        {
            get { return allNodes; }
        }

        public int ActiveCount
        {
            get { return activeNodes.Count; }
        }

        public int AvailableCount
        {
            get { return freeNodes.Count; }
        }

        /// <summary>
        /// Moves an idle node to the end of ActiveNodes. Callers check AvailableCount first; an
        /// exhausted pool throws rather than growing, because a grown item would miss the setup
        /// done through AllNodes.
        /// </summary>
        public Node Get()
        {
            if (freeNodes.Count == 0)
            {
                throw new InvalidOperationException("XNPool<" + typeof(T).Name + "> has no free node.");
            }
            Node node = freeNodes.Pop();
            node.IsActive = true;
            activeNodes.Add(node);
            return node;
        }

        /// <summary>
        /// Marks an active node to be returned by the next ReturnAllFlagged. Flagging twice, or
        /// flagging an idle node, does nothing.
        /// </summary>
        public void FlagForReturn(Node node)
        {
            if (node.IsActive && !node.IsFlagged)
            {
                node.IsFlagged = true;
                flaggedNodes.Add(node);
            }
        }

        /// <summary>
        /// Returns the flagged nodes; the rest of ActiveNodes keeps its order.
        /// </summary>
        public void ReturnAllFlagged()
        {
            if (flaggedNodes.Count == 0)
            {
                return;
            }
            activeNodes.RemoveAll(isFlagged);
            foreach (Node node in flaggedNodes)
            {
                node.IsFlagged = false;
                node.IsActive = false;
                freeNodes.Push(node);
            }
            flaggedNodes.Clear();
        }

        /// <summary>
        /// Returns every active node at once, e.g. bullets still in flight when a fight ends.
        /// </summary>
        public void Clear()
        {
            foreach (Node node in activeNodes)
            {
                node.IsFlagged = false;
                node.IsActive = false;
                freeNodes.Push(node);
            }
            activeNodes.Clear();
            flaggedNodes.Clear();
        }
    }
}
