/*
 * Runs an A* search over the Voronoi tile graph to find a walkable route between two map tiles.
 * FindPath takes the open node with the lowest FValue, stops at the end tile, and otherwise closes
 * that tile and lets ExpandNode score each neighbour. Step cost and heuristic are both
 * straight-line distances between LocalPositions. ConstructPath follows PreviousNode links back
 * and reverses them, so the result runs from start to end inclusive.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class WorldMapPathfinding
{
    public class Node
    {
        public MapTile Tile;
        public float FValue;
        public float GValue;
        public Node PreviousNode;

        public Node(MapTile tile)
        {
            Tile = tile;
        }
    }

    public static List<MapTile> FindPath(MapTile start, MapTile end)
    {
        List<Node> openList = new List<Node>();
        HashSet<MapTile> closedList = new HashSet<MapTile>();

        openList.Add(new Node(start));

        while (openList.Count > 0)
        {
            var currentNode = FindAndRemoveNextNode(openList);
            if (currentNode.Tile == end)
            {
                return ConstructPath(currentNode);
            }

            closedList.Add(currentNode.Tile);

            foreach (var neighbor in currentNode.Tile.VoronoiSite.Neighbors)
            {
                ExpandNode(currentNode, neighbor.Tile, end, closedList, openList);
            }
        }

        // Also reached when the end tile is blocked, since blocked tiles never enter the open
        // list.
        return null; // No path found
    }

    private static void ExpandNode(Node current, MapTile next, MapTile end, HashSet<MapTile> closedList, List<Node> openList)
    {
        if (closedList.Contains(next))
        {
            return;
        }

        // Only neighbours are tested, so a blocked start tile still begins the search.
        if (next.IsBlocked())
        {
            return;
        }

        var gDist = Vector3.Distance(current.Tile.LocalPosition, next.LocalPosition);
        var slope = 1;
        var gValue = current.GValue + gDist * slope;

        var existing = openList.Find(n => n.Tile == next);
        if (existing != null)
        {
            // The comparison is strict, so a route of equal cost replaces the stored predecessor.
            if (existing.GValue < gValue)
            {
                return; // There is already a better path to this node
            }
        }
        else
        {
            existing = new Node(next);
            openList.Add(existing);
        }

        existing.PreviousNode = current;
        existing.GValue = gValue;
        var hDist = Vector3.Distance(end.LocalPosition, next.LocalPosition);
        existing.FValue = gValue + hDist;
    }

    private static List<MapTile> ConstructPath(Node current)
    {
        List<MapTile> path = new List<MapTile>();

        while (current != null)
        {
            path.Add(current.Tile);
            current = current.PreviousNode;
        }

        path.Reverse();
        return path;
    }

    /// <summary>
    /// Linear scan, so each pop costs time proportional to the open list; ties go to the earliest
    /// node.
    /// </summary>
    public static Node FindAndRemoveNextNode(List<Node> nodes)
    {
        float minFValue = float.MaxValue;
        int minIndex = -1;

        for (int i = 0; i < nodes.Count; i++)
        {
            if (nodes[i].FValue < minFValue)
            {
                minFValue = nodes[i].FValue;
                minIndex = i;
            }
        }

        var retNode = nodes[minIndex];
        nodes.RemoveAt(minIndex);
        return retNode;
    }
}
