/*
 * Computes grid paths with A* over a World's fields, either directly through FindPath or by
 * queuing a PathInfo that a single background thread fills in. FindPath seeds the open list with
 * the start cell and repeatedly removes the node with the lowest FValue. It expands that node's
 * eight neighbours through ExpandDiagonaly and ExpandNode, and on reaching the end cell walks the
 * PreviousNode chain in ConstructPathOptimized. FindPathAsync and the worker share only the static
 * queue, and the caller polls the returned PathInfo. Init must run before queued requests are
 * served, and Release ends the worker loop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;


/// <summary>
/// Request and result record shared between FindPathAsync's caller and the worker thread; Path is
/// ordered end first, and is null with HasError set when no route exists.
/// </summary>
public class PathInfo
{
    public World World;
    public Vector2 StartPosition;
    public Vector2 EndPosition;
    public List<Vector2> Path;
    public bool HasFinished = false;
    public bool HasError = false;
}

public static unsafe class PathfindingSystem
{
    /// <summary>
    /// Search node: GValue is the summed movement cost from the start, FValue adds the straight
    /// distance to the goal, and PreviousNode links back toward the start.
    /// </summary>
    public class Node
    {
        public GridPosition Position;
        public float FValue;
        public float GValue;
        public Node PreviousNode = null;
        public Node(GridPosition position)
        {
            Position = position;
        }
    }
    
    private static ConcurrentQueue<PathInfo> _pathfindingQueue = new ConcurrentQueue<PathInfo>();
    private static Thread _pathfindingThread;
    private static AutoResetEvent _resetEvent;
    
    /// <summary>
    /// Replacing _pathfindingThread makes any earlier worker fail its loop test and exit, so
    /// calling Init again leaves only the new thread serving the fresh queue. The world argument is
    /// not used here; each request carries its own.
    /// </summary>
    public static void Init(World world)
    {
        _pathfindingQueue = new ConcurrentQueue<PathInfo>();
        
        if (_pathfindingThread != null)
        {
            _pathfindingThread = null;
        }
        
        _pathfindingThread = new Thread(PathfindingThreadLoop);
        _pathfindingThread.Start();
    }

    /// <summary>
    /// Clearing the field is the stop signal: the worker sees that it no longer matches
    /// Thread.CurrentThread and leaves its loop after the current iteration.
    /// </summary>
    public static void Release()
    {
        if (_pathfindingThread != null)
        {
            _pathfindingThread = null;
        }
    }

    private static void PathfindingThreadLoop()
    {
        while (Thread.CurrentThread == _pathfindingThread)
        {
            try
            {
                if (_pathfindingQueue.TryDequeue(out var info))
                {
                    // Path and HasError are written before HasFinished, so a caller polling
                    // HasFinished finds the result fields already assigned.
                    info.Path = FindPath(info.World, info.StartPosition, info.EndPosition);
                    info.HasError = info.Path == null;
                    info.HasFinished = true;
                }
                
            }
            catch (Exception e)
            {
                if (e is ThreadAbortException)
                {
                    break;
                }
                Debug.LogError(e);
            }
            
            // Sleeps 10 ms only when no work is waiting, so a backlog is drained without pauses.
            if (_pathfindingQueue.IsEmpty)
            {
                Thread.Sleep(10);
            }
        }
    }
    
    public static List<Vector2> FindPath(this World world, Vector2 startPosition, Vector2 endPosition)
    {
        // Positions outside the world are clamped in, so the search starts and aims at in-bounds
        // cells; the start cell's own walkability is not checked.
        startPosition = world.ClampIntoBounds(startPosition);
        endPosition = world.ClampIntoBounds(endPosition);
        
        var openList = new List<Node>();
        // Closed cells are tracked by position, while open nodes stay in a list that
        // FindAndRemoveNextNode scans linearly.
        var closedList = new HashSet<GridPosition>();

        GridPosition startPoint = new GridPosition(startPosition);
        GridPosition endPoint = new GridPosition(endPosition);

        openList.Add(new Node(startPoint));
        while (openList.Count > 0)
        {
            Node current = FindAndRemoveNextNode(openList);

            if (current.Position == endPoint)
            {
                return ConstructPathOptimized(current, startPosition, endPosition);
            }
            
            closedList.Add(current.Position);

            // Diagonals are tried before straight steps; ExpandNode re-parents a node when the new
            // cost is equal or lower, so on ties the later straight step wins.
            ExpandDiagonaly(world, current, (-1, -1), endPoint, closedList, openList);
            ExpandDiagonaly(world, current, (-1, 1), endPoint, closedList, openList);
            ExpandDiagonaly(world, current, (1, -1), endPoint, closedList, openList);
            ExpandDiagonaly(world, current, (1, 1), endPoint, closedList, openList);
            
            ExpandNode(world, current, (-1, 0), endPoint, closedList, openList);
            ExpandNode(world, current, (0, -1), endPoint, closedList, openList);
            ExpandNode(world, current, (0, 1), endPoint, closedList, openList);
            ExpandNode(world, current, (1, 0), endPoint, closedList, openList);
        }

        // Reached only when every reachable enabled cell has been closed without hitting the end
        // cell.
        Utilities.DebugUtil.LogError($"Couldn't find a path from {startPosition} to {endPosition}");
        return null;
    }
    
    public static PathInfo FindPathAsync(this World world, Vector2 startPosition, Vector2 endPosition)
    {
        var pathInfo = new PathInfo()
        {
            EndPosition = endPosition,
            StartPosition = startPosition,
            HasFinished = false,
            HasError = false,
            World = world
        };

        _pathfindingQueue.Enqueue(pathInfo);
        return pathInfo;
    }
    
    /// <summary>
    /// Walks from the end node back to the start, keeping only cells where the step direction
    /// changes plus both ends, so the list is ordered end first. For cells (0,0),(1,0),(2,0) the
    /// middle one is dropped, giving [(2,0),(0,0)] before the exact positions replace them.
    /// </summary>
    private static List<Vector2> ConstructPathOptimized(Node current, Vector2 startPosition, Vector2 endPosition)
    {
        var path = new List<Vector2>();
        var lastPoint = current.Position;
        while (current != null)
        {
            var dif = current.Position - lastPoint;
            if (current.PreviousNode == null || current.PreviousNode.Position - current.Position != dif)
            {
                path.Add(current.Position.ToVector2);
            }
            
            lastPoint = current.Position;
            current = current.PreviousNode;
        }

        // The end cells are replaced by the exact requested positions; if start and end share a
        // cell only one point was collected, so the path becomes end followed by start.
        if (path.Count >= 2)
        {
            path[0] = endPosition;
            path[path.Count - 1] = startPosition;
        }
        else
        {
            path.Clear();
            path.Add(endPosition);
            path.Add(startPosition);
        }
        
        return path;
    }

    /// <summary>
    /// Free to walk means enabled and not blocked; ExpandNode uses this only to price a cell, not
    /// to exclude it.
    /// </summary>
    public static bool IsWalkable(World world, GridPosition position)
    {
        if (!world.InBounds(position))
        {
            return false;
        }
        
        var field = world.Field(position);
        return field->Enabled && !field->Blocked;
    }
    
    /// <summary>
    /// Looser test used by the search: blocked cells still count, so paths may cross them at a
    /// higher cost.
    /// </summary>
    public static bool IsWalkableForPathFinding(World world, GridPosition position)
    {
        if (!world.InBounds(position))
        {
            return false;
        }
        
        var field = world.Field(position);
        return field->Enabled;
    }

    /// <summary>
    /// A diagonal step is allowed when at least one of the two orthogonal cells beside it is
    /// enabled, so the path cannot squeeze between two disabled corners.
    /// </summary>
    static void ExpandDiagonaly(World world, Node current, GridPosition offset, GridPosition end, HashSet<GridPosition> closedList, List<Node> openList)
    {
        var leftPoint = current.Position + new GridPosition(offset.X, 0);
        var topPoint = current.Position + new GridPosition(0, offset.Y);
        if (IsWalkableForPathFinding(world, leftPoint) || IsWalkableForPathFinding(world, topPoint))
        {
            ExpandNode(world, current, offset, end, closedList, openList);
        }
    }

    static void ExpandNode(World world, Node current, GridPosition offset, GridPosition end, HashSet<GridPosition> closedList, List<Node> openList)
    {
        var nextPosition = current.Position + offset;
        if (closedList.Contains(nextPosition))
        {
            return;
        }

        if (IsWalkableForPathFinding(world, nextPosition) == false)
        {
            return;
        }
        
        var distance = (current.Position - nextPosition).Distance;
        // Base cost 10, or 100 for a blocked cell; an occupant replaces either value with its walk
        // cost plus the poison penalty.
        var movementCost = 10f;
        if (IsWalkable(world, nextPosition) == false)
        {
            movementCost = 100f;
        }

        if (world.GetFieldOccupant(world.Field(nextPosition)->OccupantID, out var occupant))
        {
            movementCost = occupant.Settings.WalkCost + world.Field(nextPosition)->PoisonCount * Game.Settings.UpkeepSettings.GroundPoisonWalkCostMultiplier;
        }

        // Fast ground divides the cost: MovementSpeed 2 turns 10 into 10 / (2 * 2) = 2.5.
        if (world.Field(nextPosition)->MovementSpeed > 1)
        {
            movementCost /= world.Field(nextPosition)->MovementSpeed * 2f;
        }
        
        // Step cost is scaled by step length, so a diagonal step costs its Distance times the cell
        // cost.
        var gValue = current.GValue + distance * movementCost;

        var node = openList.Find(n=> n.Position == nextPosition);
        if (node != null)
        {
            // An open node keeps its parent only when its recorded cost is strictly lower than the
            // new route's.
            if (node.GValue < gValue)
            {
                return;
            }
        }
        else
        {
            node = new Node(nextPosition);
            openList.Add(node);
        }

        node.PreviousNode = current;
        node.GValue = gValue;
        node.FValue = gValue + (nextPosition - end).Distance; // h-value: distance to the end
    }

    /// <summary>
    /// Linear scan for the lowest FValue, where on ties the earliest node in the list wins; callers
    /// pass a non-empty list, as FindPath's loop condition ensures.
    /// </summary>
    public static Node FindAndRemoveNextNode(List<Node> nodes) {
        var max = float.MaxValue;
        var index = -1;

        for (var i = 0; i < nodes.Count; i++)
        {
            if (nodes[i].FValue < max)
            {
                max = nodes[i].FValue;
                index = i;
            }
        }

        var result = nodes[index];
        nodes.RemoveAt(index);
        return result;
    }
}
