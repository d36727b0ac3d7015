using System.Collections.Generic;
using UnityEngine;

namespace Tordavan
{
    /// <summary>
    /// Geometry and scene helpers shared by the spline components. Angles are in degrees.
    /// </summary>
    public static class Utils
    {
        public static Vector3 GetDirFromPoints(Vector3 a, Vector3 b)
        {
            return (b - a).normalized;
        }

        /// <summary>
        /// Angle of a direction measured from +Y towards +X: (0, 1) gives 0, (1, 0) gives 90 and
        /// (-1, 0) gives -90.
        /// </summary>
        public static float GetAngleFromDir(Vector2 dir)
        {
            return Mathf.Atan2(dir.x, dir.y) * Mathf.Rad2Deg;
        }

        /// <summary>
        /// Signed angle at b from b→a to b→c, counter-clockwise positive: a left turn of the path
        /// a, b, c gives -90, a right turn +90, and a straight line ±180.
        /// </summary>
        public static float GetAngleABC(Vector3 a, Vector3 b, Vector3 c)
        {
            Vector2 ba = a - b;
            Vector2 bc = c - b;

            return Mathf.Atan2(ba.x * bc.y - ba.y * bc.x, ba.x * bc.x + ba.y * bc.y) * Mathf.Rad2Deg;
        }

        public static Vector2[] GetPoints2DFromVector(List<Vector3> points, bool removeLastPoint)
        {
            int count = removeLastPoint ? points.Count - 1 : points.Count;
            Vector2[] result = new Vector2[Mathf.Max(count, 0)];

            for (int i = 0; i < result.Length; i++)
                result[i] = points[i];

            return result;
        }

        /// <summary>
        /// Returns the direct child with that name, or makes one with an identity local
        /// placement, so whatever is placed under it in local space lines up with the parent.
        /// </summary>
        public static Transform CreateOrFindChildNode(Transform parent, string name)
        {
            Transform child = parent.Find(name);

            if (child == null)
            {
                child = new GameObject(name).transform;
                child.parent = parent;
                child.localPosition = Vector3.zero;
                child.localRotation = Quaternion.identity;
                child.localScale = Vector3.one;
            }

            return child;
        }

        public static Bounds GetBoundsFromPoints(List<Vector3> points)
        {
            Bounds bounds = new Bounds(points.Count > 0 ? points[0] : Vector3.zero, Vector3.zero);

            foreach (Vector3 p in points)
                bounds.Encapsulate(p);

            return bounds;
        }

        /// <summary>
        /// Each point's place in the bounds, from 0 at min to 1 at max on x and y. A flat side
        /// of the bounds maps to 0.
        /// </summary>
        public static List<Vector2> GetUVsFromPointsAndBounds(List<Vector3> points, Bounds bounds)
        {
            List<Vector2> uvs = new List<Vector2>(points.Count);
            Vector3 min = bounds.min;
            Vector3 size = bounds.size;

            foreach (Vector3 p in points)
            {
                uvs.Add(new Vector2(size.x != 0 ? (p.x - min.x) / size.x : 0f,
                                    size.y != 0 ? (p.y - min.y) / size.y : 0f));
            }

            return uvs;
        }

        /// <summary>
        /// True when the polygon through the points (closed from the last back to the first)
        /// has a negative signed area in x and y, which is clockwise with y up.
        /// </summary>
        public static bool ArePointsClockwise(List<Vector3> points)
        {
            float doubleArea = 0f;

            for (int i = 0; i < points.Count; i++)
            {
                Vector3 p = points[i];
                Vector3 q = points[(i + 1) % points.Count];
                doubleArea += p.x * q.y - q.x * p.y;
            }

            return doubleArea < 0f;
        }

        /// <summary>
        /// World box of the object's renderers and its children's. An object without any gives
        /// an empty box at its position.
        /// </summary>
        public static Bounds GetBounds(GameObject obj)
        {
            Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();

            if (renderers.Length == 0)
                return new Bounds(obj.transform.position, Vector3.zero);

            Bounds bounds = renderers[0].bounds;

            for (int i = 1; i < renderers.Length; i++)
                bounds.Encapsulate(renderers[i].bounds);

            return bounds;
        }

        public static class MeshHelper2
        {
            /// <summary>
            /// Splits every triangle into level × level smaller ones. Level 1 leaves the mesh; the
            /// level is worked off as its factors, 2 splitting into 4 and 3 into 9, so 6 is a split
            /// in 4 followed by a split in 9. Points made on an edge are shared by both triangles of
            /// that edge, with their uvs, and the winding of each triangle is kept.
            /// </summary>
            public static void Subdivide(Mesh mesh, int level)
            {
                while (level > 1 && level % 2 == 0)
                {
                    Split(mesh, 2);
                    level /= 2;
                }

                while (level > 1 && level % 3 == 0)
                {
                    Split(mesh, 3);
                    level /= 3;
                }

                // Any other factor, such as 5, is split in one go the same way.
                if (level > 1)
                    Split(mesh, level);
            }

            /// <summary>
            /// Point (i, j) of a triangle a, b, c is a + (b - a) i / n + (c - a) j / n, with i + j
            /// at most n; the small triangles are the grid cells between those points.
            /// </summary>
            static void Split(Mesh mesh, int n)
            {
                List<Vector3> vertices = new List<Vector3>(mesh.vertices);
                Vector2[] oldUVs = mesh.uv;
                List<Vector2> uvs = (oldUVs != null && oldUVs.Length == vertices.Count) ? new List<Vector2>(oldUVs) : null;
                int[] triangles = mesh.triangles;
                List<int> newTriangles = new List<int>(triangles.Length * n * n);

                // The inner points of an edge, listed from its lower vertex index to its higher one.
                Dictionary<long, int[]> edgePoints = new Dictionary<long, int[]>();
                int[,] grid = new int[n + 1, n + 1];

                for (int t = 0; t + 2 < triangles.Length; t += 3)
                {
                    int a = triangles[t], b = triangles[t + 1], c = triangles[t + 2];

                    for (int i = 0; i <= n; i++)
                    {
                        for (int j = 0; i + j <= n; j++)
                        {
                            if (i == 0 && j == 0)
                                grid[i, j] = a;
                            else if (i == n)
                                grid[i, j] = b;
                            else if (j == n)
                                grid[i, j] = c;
                            else if (j == 0)
                                grid[i, j] = GetEdgePoint(a, b, i, n, edgePoints, vertices, uvs);
                            else if (i == 0)
                                grid[i, j] = GetEdgePoint(a, c, j, n, edgePoints, vertices, uvs);
                            else if (i + j == n)
                                grid[i, j] = GetEdgePoint(b, c, j, n, edgePoints, vertices, uvs);
                            else
                                grid[i, j] = AddPoint(a, b, c, (float)i / n, (float)j / n, vertices, uvs);
                        }
                    }

                    for (int i = 0; i < n; i++)
                    {
                        for (int j = 0; i + j < n; j++)
                        {
                            newTriangles.Add(grid[i, j]);
                            newTriangles.Add(grid[i + 1, j]);
                            newTriangles.Add(grid[i, j + 1]);

                            if (i + j < n - 1)
                            {
                                newTriangles.Add(grid[i + 1, j]);
                                newTriangles.Add(grid[i + 1, j + 1]);
                                newTriangles.Add(grid[i, j + 1]);
                            }
                        }
                    }
                }

                mesh.vertices = vertices.ToArray();
                if (uvs != null)
                    mesh.uv = uvs.ToArray();
                mesh.triangles = newTriangles.ToArray();
            }

            /// <summary>
            /// Index of the point k / n of the way from u to v, made the first time the edge is
            /// met in either direction.
            /// </summary>
            static int GetEdgePoint(int u, int v, int k, int n, Dictionary<long, int[]> edgePoints, List<Vector3> vertices, List<Vector2> uvs)
            {
                int low = Mathf.Min(u, v), high = Mathf.Max(u, v);
                long key = ((long)low << 32) | (uint)high;
                int[] inner;

                if (!edgePoints.TryGetValue(key, out inner))
                {
                    inner = new int[n - 1];
                    for (int m = 1; m < n; m++)
                        inner[m - 1] = AddPoint(low, high, high, (float)m / n, 0f, vertices, uvs);
                    edgePoints.Add(key, inner);
                }

                return u == low ? inner[k - 1] : inner[n - k - 1];
            }

            static int AddPoint(int a, int b, int c, float sb, float sc, List<Vector3> vertices, List<Vector2> uvs)
            {
                float sa = 1f - sb - sc;
                vertices.Add(vertices[a] * sa + vertices[b] * sb + vertices[c] * sc);
                if (uvs != null)
                    uvs.Add(uvs[a] * sa + uvs[b] * sb + uvs[c] * sc);

                return vertices.Count - 1;
            }
        }
    }
}
