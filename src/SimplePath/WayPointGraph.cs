using System;
using System.Collections.Generic;
using UnityEngine;

namespace SimplePath
{
    /// <summary>
    /// The walking paths of a scene: way points and the links between them. Without listed way
    /// points the graph's children are the way points; without listed links each way point links
    /// to the next.
    /// </summary>
    public class WayPointGraph : MonoBehaviour
    {
        /// <summary>
        /// A two-way link between the way points at two indices.
        /// </summary>
        [Serializable]
        public class Link
        {
            public int from;
            public int to;
        }

        public List<Transform> wayPoints = new List<Transform>();

        public List<Link> links = new List<Link>();

        /// <summary>
        /// World positions of the way points.
        /// </summary>
        public List<Vector3> GetNodes()
        {
            List<Vector3> nodes = new List<Vector3>();
            if (wayPoints != null && wayPoints.Count > 0)
            {
                for (int i = 0; i < wayPoints.Count; i++)
                {
                    if (wayPoints[i] != null)
                    {
                        nodes.Add(wayPoints[i].position);
                    }
                }
            }
            else
            {
                for (int i = 0; i < transform.childCount; i++)
                {
                    nodes.Add(transform.GetChild(i).position);
                }
            }
            return nodes;
        }

        /// <summary>
        /// Neighbour indices of each way point.
        /// </summary>
        public List<int>[] GetNeighbours(int nodeCount)
        {
            List<int>[] neighbours = new List<int>[nodeCount];
            for (int i = 0; i < nodeCount; i++)
            {
                neighbours[i] = new List<int>();
            }
            if (links != null && links.Count > 0)
            {
                for (int i = 0; i < links.Count; i++)
                {
                    Link link = links[i];
                    if (link == null || link.from < 0 || link.to < 0 || link.from >= nodeCount || link.to >= nodeCount || link.from == link.to)
                    {
                        continue;
                    }
                    if (!neighbours[link.from].Contains(link.to))
                    {
                        neighbours[link.from].Add(link.to);
                    }
                    if (!neighbours[link.to].Contains(link.from))
                    {
                        neighbours[link.to].Add(link.from);
                    }
                }
            }
            else
            {
                for (int i = 0; i + 1 < nodeCount; i++)
                {
                    neighbours[i].Add(i + 1);
                    neighbours[i + 1].Add(i);
                }
            }
            return neighbours;
        }
    }
}
