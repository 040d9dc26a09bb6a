// Stand-in for the SimplePathfinding library (YinYang.CodeProject.Projects.SimplePathfinding): a route on a
// grid whose blocked cells come from a mask image (dark pixels block), found by A* over eight directions.
using System;
using System.Collections.Generic;
using System.Drawing;
using YinYang.CodeProject.Projects.SimplePathfinding.Extensions;
using YinYang.CodeProject.Projects.SimplePathfinding.Helpers;

namespace YinYang.CodeProject.Projects.SimplePathfinding
{
    /// <summary>Tells whether the cell at (x, y) is blocked.</summary>
    public delegate bool StopFunction(int x, int y);
}

namespace YinYang.CodeProject.Projects.SimplePathfinding.Helpers
{
    /// <summary>For each cell, the distance in cells to the nearest blocked cell (0 on a blocked cell).</summary>
    public class DistanceMap
    {
        private readonly int[,] distance;

        public DistanceMap(bool[,] blocked)
        {
            int w = blocked.GetLength(0), h = blocked.GetLength(1);
            distance = new int[w, h];
            var queue = new Queue<Point>();
            for (int x = 0; x < w; x++)
                for (int y = 0; y < h; y++)
                {
                    distance[x, y] = blocked[x, y] ? 0 : int.MaxValue;
                    if (blocked[x, y]) queue.Enqueue(new Point(x, y));
                }
            while (queue.Count > 0)
            {
                Point p = queue.Dequeue();
                for (int dx = -1; dx <= 1; dx++)
                    for (int dy = -1; dy <= 1; dy++)
                    {
                        int nx = p.X + dx, ny = p.Y + dy;
                        if (nx < 0 || ny < 0 || nx >= w || ny >= h || distance[nx, ny] <= distance[p.X, p.Y] + 1) continue;
                        distance[nx, ny] = distance[p.X, p.Y] + 1;
                        queue.Enqueue(new Point(nx, ny));
                    }
            }
        }

        public int this[int x, int y] => distance[x, y];
    }
}

namespace YinYang.CodeProject.Projects.SimplePathfinding.Extensions
{
    public static class PathExtensions
    {
        /// <summary>The path's end points and the points where its direction changes.</summary>
        public static List<Point> Corners(this IList<Point> path)
        {
            var result = new List<Point>();
            for (int i = 0; i < path.Count; i++)
            {
                if (i == 0 || i == path.Count - 1) { result.Add(path[i]); continue; }
                Point a = path[i - 1], b = path[i], c = path[i + 1];
                if (b.X - a.X != c.X - b.X || b.Y - a.Y != c.Y - b.Y) result.Add(b);
            }
            return result;
        }
    }
}

namespace YinYang.CodeProject.Projects.SimplePathfinding.Scenarios
{
    public enum BlockMethodType { Precise, Fast }

    public abstract class BasePathScenario
    {
        protected BasePathScenario(int width, int height) { Width = width; Height = height; }

        public int Width { get; }
        public int Height { get; }

        /// <summary>Brings both points inside a width by height area.</summary>
        public static void CheckBounds(ref Point start, ref Point end, int width, int height)
        {
            start = new Point(Math.Max(0, Math.Min(width - 1, start.X)), Math.Max(0, Math.Min(height - 1, start.Y)));
            end = new Point(Math.Max(0, Math.Min(width - 1, end.X)), Math.Max(0, Math.Min(height - 1, end.Y)));
        }

        public abstract void CreateDefaultImage(Bitmap mask, BlockMethodType methodType, bool generateNew, bool minimizeHollowAreas, bool updateDistanceMap, bool showDistanceMap);

        /// <summary>Whether an object of the given diameter centred on (x, y) touches a blocked cell.</summary>
        public abstract bool IsBlocked(Bitmap mask, int x, int y, int diameter);
    }
}

namespace YinYang.CodeProject.Projects.SimplePathfinding.Scenarios.Specialized
{
    /// <summary>A scenario read from a mask image: dark pixels are walls.</summary>
    public class ImageFileScenario : BasePathScenario
    {
        private bool[,] blocked;
        private DistanceMap distances;
        private BlockMethodType method;

        public ImageFileScenario(int width, int height) : base(width, height) { }

        public override void CreateDefaultImage(Bitmap mask, BlockMethodType methodType, bool generateNew, bool minimizeHollowAreas, bool updateDistanceMap, bool showDistanceMap)
        {
            method = methodType;
            blocked = new bool[Width, Height];
            for (int x = 0; x < Width && x < mask.Width; x++)
                for (int y = 0; y < Height && y < mask.Height; y++)
                    blocked[x, y] = mask.GetPixel(x, y).GetBrightness() < 0.5f;
            distances = updateDistanceMap ? new DistanceMap(blocked) : null;
        }

        public override bool IsBlocked(Bitmap mask, int x, int y, int diameter)
        {
            if (x < 0 || y < 0 || x >= Width || y >= Height) return true;
            int radius = Math.Max(0, diameter / 2);
            if (distances != null) return distances[x, y] <= radius;
            if (method == BlockMethodType.Fast || radius == 0) return blocked[x, y];
            for (int dx = -radius; dx <= radius; dx++)
                for (int dy = -radius; dy <= radius; dy++)
                {
                    int nx = x + dx, ny = y + dy;
                    if (nx < 0 || ny < 0 || nx >= Width || ny >= Height || blocked[nx, ny]) return true;
                }
            return false;
        }
    }
}

namespace YinYang.CodeProject.Projects.SimplePathfinding.PathFinders
{
    public abstract class BasePathfinder
    {
        public abstract bool TryFindPath(Point start, Point end, StopFunction stopFunction,
            out IReadOnlyCollection<Point> path, out IReadOnlyCollection<Point> pivotPoints, bool performOptimization = false);
    }
}

namespace YinYang.CodeProject.Projects.SimplePathfinding.PathFinders.Evasion
{
    /// <summary>A* over the eight neighbours, diagonal steps costing 1.4; the search stops at 4 million cells.</summary>
    public class EvasionPathfinder : PathFinders.BasePathfinder
    {
        public override bool TryFindPath(Point start, Point end, StopFunction stopFunction,
            out IReadOnlyCollection<Point> path, out IReadOnlyCollection<Point> pivotPoints, bool performOptimization = false)
        {
            path = pivotPoints = Array.Empty<Point>();
            if (stopFunction(start.X, start.Y) || stopFunction(end.X, end.Y)) return false;
            var cost = new Dictionary<Point, double> { [start] = 0 };
            var from = new Dictionary<Point, Point>();
            var open = new PriorityQueue<Point, double>();
            open.Enqueue(start, Heuristic(start, end));
            var closed = new HashSet<Point>();
            while (open.Count > 0 && closed.Count < 4000000)
            {
                Point p = open.Dequeue();
                if (p == end)
                {
                    var full = new List<Point> { p };
                    while (from.TryGetValue(p, out p)) full.Add(p);
                    full.Reverse();
                    List<Point> corners = full.Corners();
                    pivotPoints = corners;
                    path = performOptimization ? corners : full;
                    return true;
                }
                if (!closed.Add(p)) continue;
                for (int dx = -1; dx <= 1; dx++)
                    for (int dy = -1; dy <= 1; dy++)
                    {
                        if (dx == 0 && dy == 0) continue;
                        var n = new Point(p.X + dx, p.Y + dy);
                        if (closed.Contains(n) || stopFunction(n.X, n.Y)) continue;
                        double c = cost[p] + (dx != 0 && dy != 0 ? 1.4 : 1.0);
                        if (cost.TryGetValue(n, out double old) && old <= c) continue;
                        cost[n] = c;
                        from[n] = p;
                        open.Enqueue(n, c + Heuristic(n, end));
                    }
            }
            return false;
        }

        private static double Heuristic(Point a, Point b)
        {
            int dx = Math.Abs(a.X - b.X), dy = Math.Abs(a.Y - b.Y);
            return Math.Max(dx, dy) + 0.4 * Math.Min(dx, dy);
        }
    }
}
