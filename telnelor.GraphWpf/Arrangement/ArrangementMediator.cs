/*
 * Lays out a graph as a layered tree. FindRoot picks a start node among nodes whose GenericMarker
 * is not 1. Traverse then walks outgoing edges depth first from it, marking every node it reaches
 * with 1, so a later FindRoot call picks among nodes not yet placed. Traverse only enters nodes
 * whose marker is 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using telnelor.GraphWpf.Models;

namespace telnelor.GraphWpf.Arrangement
{
    internal static class ArrangementMediator
    {
        public static Node FindRoot(IList<Node> nodes)
        {
            // Stays null, and is returned as null, when the list is empty or every node is marked
            // 1.
            Node root = null;
            var rootScore = 0;
            foreach (var node in nodes.Where(x=>x.GenericMarker != 1))
            {
                if (root == null)
                {
                    root = node;
                    rootScore = root.OutgoingEdges.Count - root.IncomingEdges.Count;
                }
                else if (root.IncomingEdges.Count != 0 && node.IncomingEdges.Count == 0 && node.OutgoingEdges.Count != 0)
                {
                    // A node with outgoing edges but no incoming ones displaces a root that has
                    // incoming edges, whatever the scores.
                    root = node;
                    rootScore = root.OutgoingEdges.Count - root.IncomingEdges.Count;
                }
                else if (root.IncomingEdges.Count != 0 || node.IncomingEdges.Count == 0)
                {
                    // Once the root has no incoming edges, only nodes that also have none can
                    // replace it. They need a strictly higher outgoing-minus-incoming score, so
                    // ties keep the earlier node.
                    var score = node.OutgoingEdges.Count - node.IncomingEdges.Count;
                    if (score > rootScore)
                    {
                        root = node;
                        rootScore = score;
                    }
                }
            }
            return root;
        }

        public static int Traverse(INode node, int x, int y, double gridSize1, double gridSize2, ref int depth)
        {
            if (node.GenericMarker != 0)
            {
                // -1 tells the caller to skip this child without using up a column.
                return -1;
            }

            depth = Math.Max(depth, y);
            node.GenericMarker = 1;

            var nodeX = x;
            var children = 0;
            var childrenLeftSum = 0;

            for (var ch = 0; ch < node.OutgoingEdges.Count; ch++)
            {
                var e = node.OutgoingEdges[ch];

                if (e.Target == e.Source)
                {
                    continue;
                }

                // x is the next free column, so each child subtree starts where the previous one
                // ended.
                var nextX = Traverse(e.Target, x, y+1, gridSize1, gridSize2, ref depth);
                if (nextX == -1)
                {
                    continue;
                }

                childrenLeftSum += (int)e.Target.Left;
                x = nextX;
                children++;
            }

            if (children != 0)
            {
                // With gridSize1 60 and two leaf children from column 0, the Lefts are 0 and 60
                // and the parent gets 30; integer division truncates.
                nodeX = childrenLeftSum / children;
            }
            else
            {
                nodeX *= (int)gridSize1;
            }

            node.Left = nodeX;
            node.Top = gridSize2 * y;

            // A leaf uses one column; a parent returns the column after its last subtree.
            return children == 0 ? x+1 : x;
        }
    }
}
