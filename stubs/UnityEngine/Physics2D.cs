// Stand-in for UnityEngine (Unity engine): 2D colliders, rigidbody and Physics2D queries on axis-aligned boxes. Not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }

        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1f, 1f);

        // World box: position plus the offset scaled by lossyScale, size times |lossyScale|; rotation ignored.
        internal void WorldBox(out Vector2 min, out Vector2 max)
        {
            Vector3 scale = transform.lossyScale;
            Vector2 center = (Vector2)transform.position + offset * scale;
            Vector2 half = new Vector2(Math.Abs(size.x * scale.x), Math.Abs(size.y * scale.y)) * 0.5f;
            min = center - half;
            max = center + half;
        }

        // The collider that answers for this box: the nearest CompositeCollider2D on this object or
        // above it, else the box itself; null when that composite is disabled.
        internal Collider2D Owner()
        {
            // Any BoxCollider2D under a CompositeCollider2D is merged into it here, while Unity
            // merges only boxes that are set to be used by the composite.
            for (Transform t = transform; t != null; t = t.parent)
            {
                CompositeCollider2D composite = t.GetComponent<CompositeCollider2D>();
                if (composite != null) return composite.enabled ? composite : null;
            }
            return this;
        }

        public override Bounds bounds
        {
            get
            {
                WorldBox(out Vector2 min, out Vector2 max);
                return new Bounds(new Vector3((min.x + max.x) * 0.5f, (min.y + max.y) * 0.5f, transform.position.z),
                    new Vector3(max.x - min.x, max.y - min.y, 0f));
            }
        }
    }

    // The union of the enabled BoxCollider2D shapes on its object and below it.
    public class CompositeCollider2D : Collider2D
    {
        public enum GeometryType { Outlines, Polygons }

        /// <summary>
        /// Only stored: queries and paths treat the boxes as solid areas either way. In Unity an
        /// Outlines composite is hollow, so a point inside it is not reported by an overlap.
        /// </summary>
        public GeometryType geometryType { get; set; } = GeometryType.Polygons;

        private float[] pathsKey;
        private List<Vector2[]> pathsValue;

        private List<BoxCollider2D> Boxes()
        {
            var boxes = new List<BoxCollider2D>();
            foreach (BoxCollider2D box in Object.FindAll<BoxCollider2D>())
            {
                if (box.enabled && box.gameObject.activeInHierarchy && ReferenceEquals(box.Owner(), this)) boxes.Add(box);
            }
            return boxes;
        }

        public override Bounds bounds
        {
            get
            {
                List<BoxCollider2D> boxes = Boxes();
                if (boxes.Count == 0) return base.bounds;
                Vector2 min = new Vector2(float.MaxValue, float.MaxValue), max = new Vector2(float.MinValue, float.MinValue);
                foreach (BoxCollider2D box in boxes)
                {
                    box.WorldBox(out Vector2 bmin, out Vector2 bmax);
                    min = new Vector2(Math.Min(min.x, bmin.x), Math.Min(min.y, bmin.y));
                    max = new Vector2(Math.Max(max.x, bmax.x), Math.Max(max.y, bmax.y));
                }
                return new Bounds(new Vector3((min.x + max.x) * 0.5f, (min.y + max.y) * 0.5f, transform.position.z),
                    new Vector3(max.x - min.x, max.y - min.y, 0f));
            }
        }

        public int pathCount => Paths().Count;

        public int GetPathPointCount(int index) => Paths()[index].Length;

        // Points in the collider's local space, solid on the left (outer paths counterclockwise, holes clockwise).
        public int GetPath(int index, Vector2[] points)
        {
            Vector2[] path = Paths()[index];
            Array.Copy(path, points, Math.Min(path.Length, points.Length));
            return path.Length;
        }

        private List<Vector2[]> Paths()
        {
            Vector3 position = transform.position, scale = transform.lossyScale;
            var key = new List<float>();
            foreach (BoxCollider2D box in Boxes())
            {
                box.WorldBox(out Vector2 min, out Vector2 max);
                float x0 = (min.x - position.x) / scale.x, x1 = (max.x - position.x) / scale.x;
                float y0 = (min.y - position.y) / scale.y, y1 = (max.y - position.y) / scale.y;
                key.Add(Math.Min(x0, x1)); key.Add(Math.Min(y0, y1)); key.Add(Math.Max(x0, x1)); key.Add(Math.Max(y0, y1));
            }
            if (pathsValue == null || !key.SequenceEqual(pathsKey))
            {
                pathsKey = key.ToArray();
                pathsValue = Outline(pathsKey);
            }
            return pathsValue;
        }

        // Rectangles (x0, y0, x1, y1 each) to closed outlines: the covered cells of the grid made by
        // their edges, each cell side between covered and uncovered becomes a directed edge, and the
        // edges are chained taking the left turn where two regions touch at a corner.
        private static List<Vector2[]> Outline(float[] rects)
        {
            List<float> xs = Coordinates(rects, 0), ys = Coordinates(rects, 1);
            int nx = xs.Count - 1, ny = ys.Count - 1;
            var paths = new List<Vector2[]>();
            if (nx < 1 || ny < 1) return paths;
            var covered = new bool[nx, ny];
            for (int r = 0; r < rects.Length; r += 4)
            {
                int i0 = Nearest(xs, rects[r]), i1 = Nearest(xs, rects[r + 2]);
                int j0 = Nearest(ys, rects[r + 1]), j1 = Nearest(ys, rects[r + 3]);
                for (int i = i0; i < i1; i++) for (int j = j0; j < j1; j++) covered[i, j] = true;
            }
            bool C(int i, int j) => i >= 0 && j >= 0 && i < nx && j < ny && covered[i, j];

            var edges = new List<(int ax, int ay, int bx, int by)>();
            var outgoing = new Dictionary<(int, int), List<int>>();
            void Add(int ax, int ay, int bx, int by)
            {
                if (!outgoing.TryGetValue((ax, ay), out List<int> list)) outgoing[(ax, ay)] = list = new List<int>();
                list.Add(edges.Count);
                edges.Add((ax, ay, bx, by));
            }
            for (int j = 0; j < ny; j++)
            {
                for (int i = 0; i < nx; i++)
                {
                    if (!C(i, j)) continue;
                    if (!C(i, j - 1)) Add(i, j, i + 1, j);
                    if (!C(i + 1, j)) Add(i + 1, j, i + 1, j + 1);
                    if (!C(i, j + 1)) Add(i + 1, j + 1, i, j + 1);
                    if (!C(i - 1, j)) Add(i, j + 1, i, j);
                }
            }

            int Next(int e)
            {
                var (ax, ay, bx, by) = edges[e];
                List<int> outs = outgoing[(bx, by)];
                if (outs.Count == 1) return outs[0];
                foreach (int o in outs)
                {
                    var (_, _, cx, cy) = edges[o];
                    if ((bx - ax) * (cy - by) - (by - ay) * (cx - bx) > 0) return o;
                }
                return outs[0];
            }

            var used = new bool[edges.Count];
            for (int start = 0; start < edges.Count; start++)
            {
                if (used[start]) continue;
                var points = new List<Vector2>();
                int e = start;
                do
                {
                    used[e] = true;
                    int n = Next(e);
                    var (ax, ay, bx, by) = edges[e];
                    var (_, _, cx, cy) = edges[n];
                    // Keep only the corners.
                    if ((bx - ax) * (cy - by) - (by - ay) * (cx - bx) != 0) points.Add(new Vector2(xs[bx], ys[by]));
                    e = n;
                } while (e != start);
                paths.Add(points.ToArray());
            }
            return paths;
        }

        private static List<float> Coordinates(float[] rects, int axis)
        {
            var all = new List<float>();
            for (int r = 0; r < rects.Length; r += 4) { all.Add(rects[r + axis]); all.Add(rects[r + axis + 2]); }
            all.Sort();
            var merged = new List<float>();
            foreach (float v in all)
            {
                if (merged.Count == 0 || v - merged[merged.Count - 1] > 1e-4f) merged.Add(v);
            }
            return merged;
        }

        private static int Nearest(List<float> values, float v)
        {
            int i = values.BinarySearch(v);
            if (i >= 0) return i;
            i = ~i;
            if (i == 0) return 0;
            if (i == values.Count) return values.Count - 1;
            return v - values[i - 1] <= values[i] - v ? i - 1 : i;
        }
    }

    public enum RigidbodyType2D { Dynamic, Static }

    public class Rigidbody2D : Component
    {
        /// <summary>
        /// Only stored; nothing here moves bodies or applies gravity, whereas Unity simulates
        /// Dynamic bodies.
        /// </summary>
        public RigidbodyType2D bodyType { get; set; } = RigidbodyType2D.Dynamic;
    }

    public struct RaycastHit2D
    {
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public float distance { get; internal set; }
        public Collider2D collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;

        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        // Every layer but Ignore Raycast (2), as Unity's default.
        private const int DefaultRaycastLayers = ~(1 << 2);

        private struct Shape
        {
            public Collider2D collider;
            public Vector2 min, max;
        }

        // Enabled boxes of active objects on the mask's layers, read from the transforms at each call;
        // a box in a composite answers as the composite (and is on the composite's layer).
        private static List<Shape> Shapes(int layerMask)
        {
            var shapes = new List<Shape>();
            foreach (BoxCollider2D box in Object.FindAll<BoxCollider2D>())
            {
                if (!box.enabled || !box.gameObject.activeInHierarchy) continue;
                Collider2D owner = box.Owner();
                if (owner == null || (layerMask & (1 << owner.gameObject.layer)) == 0) continue;
                box.WorldBox(out Vector2 min, out Vector2 max);
                shapes.Add(new Shape { collider = owner, min = min, max = max });
            }
            return shapes;
        }

        // ---- Overlaps (touching counts) ----

        private static List<Collider2D> Overlap(int layerMask, Func<Shape, bool> test)
        {
            var result = new List<Collider2D>();
            foreach (Shape s in Shapes(layerMask))
            {
                if (test(s) && !result.Any(c => ReferenceEquals(c, s.collider))) result.Add(s.collider);
            }
            return result;
        }

        private static bool BoxTouches(Vector2 center, Vector2 half, Shape s) =>
            center.x + half.x >= s.min.x && center.x - half.x <= s.max.x &&
            center.y + half.y >= s.min.y && center.y - half.y <= s.max.y;

        private static bool CircleTouches(Vector2 center, float radius, Shape s)
        {
            float dx = center.x - Math.Clamp(center.x, s.min.x, s.max.x);
            float dy = center.y - Math.Clamp(center.y, s.min.y, s.max.y);
            return dx * dx + dy * dy <= radius * radius;
        }

        private static Vector2 Half(Vector2 size) => new Vector2(Math.Abs(size.x), Math.Abs(size.y)) * 0.5f;

        /// <summary>
        /// The angle argument is ignored, so the query box is always axis-aligned, while Unity
        /// rotates it by that angle; the same holds for OverlapBoxAll.
        /// </summary>
        public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle, int layerMask) =>
            Overlap(layerMask, s => BoxTouches(point, Half(size), s)).FirstOrDefault();

        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask) =>
            Overlap(layerMask, s => BoxTouches(point, Half(size), s)).ToArray();

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask) =>
            Overlap(layerMask, s => CircleTouches(point, radius, s)).FirstOrDefault();

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers) =>
            Overlap(layerMask, s => CircleTouches(point, radius, s)).ToArray();

        public static Collider2D OverlapPoint(Vector2 point, int layerMask) =>
            Overlap(layerMask, s => BoxTouches(point, Vector2.zero, s)).FirstOrDefault();

        // ---- Casts: one hit per collider, nearest first ----

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) =>
            Cast(origin, Vector2.zero, 0f, direction, distance, layerMask).FirstOrDefault();

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask) =>
            Cast(origin, Vector2.zero, 0f, direction, distance, layerMask);

        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask) =>
            Cast(start, Vector2.zero, 0f, end - start, (end - start).magnitude, layerMask).FirstOrDefault();

        public static RaycastHit2D[] LinecastAll(Vector2 start, Vector2 end, int layerMask) =>
            Cast(start, Vector2.zero, 0f, end - start, (end - start).magnitude, layerMask);

        /// <summary>
        /// As with OverlapBox, angle is ignored and the swept box stays axis-aligned, unlike Unity.
        /// </summary>
        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance, int layerMask) =>
            Cast(origin, Half(size), 0f, direction, distance, layerMask).FirstOrDefault();

        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask) =>
            Cast(origin, Vector2.zero, radius, direction, distance, layerMask).FirstOrDefault();

        // Sweeps a box (half extents) or a circle (radius) along direction. A cast that starts
        // touching a collider hits it at distance 0, at the origin, with the normal against the cast.
        private static RaycastHit2D[] Cast(Vector2 origin, Vector2 half, float radius, Vector2 direction, float distance, int layerMask)
        {
            Vector2 d = direction.normalized;
            var best = new List<RaycastHit2D>();
            foreach (Shape s in Shapes(layerMask))
            {
                if (!Sweep(origin, half, radius, d, distance, s, out RaycastHit2D hit)) continue;
                hit.collider = s.collider;
                int i = best.FindIndex(h => ReferenceEquals(h.collider, s.collider));
                if (i < 0) best.Add(hit);
                else if (hit.distance < best[i].distance) best[i] = hit;
            }
            return best.OrderBy(h => h.distance).ToArray();
        }

        private static bool Sweep(Vector2 o, Vector2 half, float radius, Vector2 d, float distance, Shape s, out RaycastHit2D hit)
        {
            hit = default;
            if (radius > 0f ? CircleTouches(o, radius, s) : BoxTouches(o, half, s))
            {
                hit.point = o;
                hit.normal = -d;
                hit.distance = 0f;
                return true;
            }

            float t = float.PositiveInfinity;
            Vector2 normal = Vector2.zero;
            if (radius > 0f)
            {
                // The box grown by the radius, with rounded corners.
                Slab(o, d, new Vector2(s.min.x - radius, s.min.y), new Vector2(s.max.x + radius, s.max.y), ref t, ref normal);
                Slab(o, d, new Vector2(s.min.x, s.min.y - radius), new Vector2(s.max.x, s.max.y + radius), ref t, ref normal);
                Corner(o, d, s.min, radius, ref t, ref normal);
                Corner(o, d, s.max, radius, ref t, ref normal);
                Corner(o, d, new Vector2(s.min.x, s.max.y), radius, ref t, ref normal);
                Corner(o, d, new Vector2(s.max.x, s.min.y), radius, ref t, ref normal);
            }
            else
            {
                Slab(o, d, s.min - half, s.max + half, ref t, ref normal);
            }
            if (!(t <= distance)) return false;

            Vector2 c = o + d * t;
            if (radius > 0f)
            {
                hit.point = c - normal * radius;
            }
            else
            {
                // On the face that was hit, in the middle of where the moved box meets it.
                float px = normal.x != 0f ? (normal.x > 0f ? s.max.x : s.min.x)
                    : (Math.Max(c.x - half.x, s.min.x) + Math.Min(c.x + half.x, s.max.x)) * 0.5f;
                float py = normal.y != 0f ? (normal.y > 0f ? s.max.y : s.min.y)
                    : (Math.Max(c.y - half.y, s.min.y) + Math.Min(c.y + half.y, s.max.y)) * 0.5f;
                hit.point = new Vector2(px, py);
            }
            hit.normal = normal;
            hit.distance = t;
            return true;
        }

        // Ray o + d t entering the box [min, max] from outside.
        private static void Slab(Vector2 o, Vector2 d, Vector2 min, Vector2 max, ref float best, ref Vector2 bestNormal)
        {
            float tNear = float.NegativeInfinity, tFar = float.PositiveInfinity;
            Vector2 normal = Vector2.zero;
            for (int axis = 0; axis < 2; axis++)
            {
                float oa = axis == 0 ? o.x : o.y, da = axis == 0 ? d.x : d.y;
                float lo = axis == 0 ? min.x : min.y, hi = axis == 0 ? max.x : max.y;
                if (da == 0f)
                {
                    if (oa < lo || oa > hi) return;
                    continue;
                }
                float t1 = (lo - oa) / da, t2 = (hi - oa) / da;
                float enter = Math.Min(t1, t2), exit = Math.Max(t1, t2);
                if (enter > tNear)
                {
                    tNear = enter;
                    normal = axis == 0 ? new Vector2(da > 0f ? -1f : 1f, 0f) : new Vector2(0f, da > 0f ? -1f : 1f);
                }
                tFar = Math.Min(tFar, exit);
            }
            if (tNear < 0f || tNear > tFar || tNear >= best) return;
            best = tNear;
            bestNormal = normal;
        }

        // Ray o + d t reaching the circle of the given radius around a corner.
        private static void Corner(Vector2 o, Vector2 d, Vector2 corner, float radius, ref float best, ref Vector2 bestNormal)
        {
            Vector2 m = o - corner;
            float b = Vector2.Dot(m, d), c = m.sqrMagnitude - radius * radius;
            float disc = b * b - c;
            if (c <= 0f || b > 0f || disc < 0f) return;
            float t = -b - (float)Math.Sqrt(disc);
            if (t < 0f || t >= best) return;
            best = t;
            bestNormal = (o + d * t - corner) / radius;
        }
    }
}
