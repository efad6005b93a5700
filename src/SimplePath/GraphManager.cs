/*
 * Builds a walk between two world points over a way-point graph. Each end snaps to its nearest way
 * point by squared distance, and A* runs between those indices with straight-line distance to the
 * goal as the estimate. The resulting way points are placed between the exact start and end. The
 * graph supplies node positions and an adjacency list indexed like the nodes; all search state
 * lives in arrays local to one call, so calls share nothing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SimplePath
{
    /// <summary>
    /// Shortest walks over a WayPointGraph.
    /// </summary>
    public static class GraphManager
    {
        /// <summary>
        /// The walk from start to end: start, the shortest way (A*) from the way point nearest to
        /// start to the one nearest to end, then end. Without way points, or with the two ends not
        /// linked, the walk goes straight from start to end.
        /// </summary>
        public static List<Vector3> Search(WayPointGraph graph, Vector3 start, Vector3 end)
        {
            // start is always the first point and end always the last, even when the graph adds
            // nothing; with no graph the result is just start, then end.
            List<Vector3> path = new List<Vector3>();
            path.Add(start);
            if (graph != null)
            {
                List<Vector3> nodes = graph.GetNodes();
                if (nodes.Count > 0)
                {
                    // neighbours[i] lists the node indices linked from node i; FindPath indexes it
                    // by node index, so it needs one entry per node.
                    List<int>[] neighbours = graph.GetNeighbours(nodes.Count);
                    List<int> walk = FindPath(nodes, neighbours, Nearest(nodes, start), Nearest(nodes, end));
                    if (walk != null)
                    {
                        for (int i = 0; i < walk.Count; i++)
                        {
                            path.Add(nodes[walk[i]]);
                        }
                    }
                }
            }
            path.Add(end);
            return path;
        }

        /// <summary>
        /// Ties keep the lower index, since only a strictly smaller distance replaces best; squared
        /// length orders points the same as distance without a square root.
        /// </summary>
        private static int Nearest(List<Vector3> nodes, Vector3 point)
        {
            int best = 0;
            float bestDistance = float.MaxValue;
            for (int i = 0; i < nodes.Count; i++)
            {
                float distance = (nodes[i] - point).sqrMagnitude;
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = i;
                }
            }
            return best;
        }

        /// <summary>
        /// A* over the way points; null when goal cannot be reached from from.
        /// </summary>
        private static List<int> FindPath(List<Vector3> nodes, List<int>[] neighbours, int from, int goal)
        {
            // cost holds the best walked distance found from from, previous the node it was
            // reached from (-1 for none), and closed marks nodes already expanded.
            int count = nodes.Count;
            float[] cost = new float[count];
            int[] previous = new int[count];
            bool[] closed = new bool[count];
            for (int i = 0; i < count; i++)
            {
                cost[i] = float.MaxValue;
                previous[i] = -1;
            }
            cost[from] = 0;
            List<int> open = new List<int>();
            open.Add(from);
            while (open.Count > 0)
            {
                // Linear scan for the open node with the lowest walked cost plus straight-line
                // distance to goal; ties keep the earlier one in open. Example: costs 5 and 3 with
                // remaining distances 2 and 6 score 7 and 9, so the first is taken.
                int current = open[0];
                float currentScore = cost[current] + Vector3.Distance(nodes[current], nodes[goal]);
                for (int i = 1; i < open.Count; i++)
                {
                    float score = cost[open[i]] + Vector3.Distance(nodes[open[i]], nodes[goal]);
                    if (score < currentScore)
                    {
                        current = open[i];
                        currentScore = score;
                    }
                }
                // Follows previous back from goal until -1, which only from keeps, inserting at
                // the front so the list runs from from to goal; when from equals goal the walk is
                // that single node.
                if (current == goal)
                {
                    List<int> walk = new List<int>();
                    for (int node = goal; node != -1; node = previous[node])
                    {
                        walk.Insert(0, node);
                    }
                    return walk;
                }
                open.Remove(current);
                closed[current] = true;
                foreach (int next in neighbours[current])
                {
                    // Expanded nodes are not revisited, so their cost is taken as final.
                    if (closed[next])
                    {
                        continue;
                    }
                    float nextCost = cost[current] + Vector3.Distance(nodes[current], nodes[next]);
                    // Only a shorter route rewrites cost and previous; a node already in open is
                    // not added a second time.
                    if (nextCost < cost[next])
                    {
                        cost[next] = nextCost;
                        previous[next] = current;
                        if (!open.Contains(next))
                        {
                            open.Add(next);
                        }
                    }
                }
            }
            // Reached when open empties without reaching goal; Search then returns only start and
            // end.
            return null;
        }
    }
}
