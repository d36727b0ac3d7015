// A small working replacement for the Poly2Mesh triangulation helper, written for this project.
// It keeps the helper's names (namespace Poly2Tri, Poly2Mesh.Polygon, Poly2Mesh.CreateGameObject)
// and hands the triangulation itself to NetTopologySuite (PolygonTriangulator, holes included).

using System;
using System.Collections.Generic;
using NetTopologySuite.Algorithm;
using NetTopologySuite.Geometries;
using NetTopologySuite.Triangulate.Polygon;
using UnityEngine;

namespace Poly2Tri
{
    public static class Poly2Mesh
    {
        /// <summary>
        /// An outline with optional holes, each point with an optional uv (same index).
        /// </summary>
        public class Polygon
        {
            public List<Vector3> outside = new List<Vector3>();
            public List<Vector2> outsideUVs;
            public List<List<Vector3>> holes = new List<List<Vector3>>();
            public List<List<Vector2>> holesUVs = new List<List<Vector2>>();
        }

        /// <summary>
        /// Creates a GameObject named <paramref name="name"/> with a MeshFilter and a MeshRenderer
        /// whose mesh covers the outline less its holes. Triangles are wound clockwise.
        /// </summary>
        public static GameObject CreateGameObject(Polygon polygon, string name)
        {
            GameObject obj = new GameObject(name);
            MeshFilter filter = obj.AddComponent<MeshFilter>();
            obj.AddComponent<MeshRenderer>();
            filter.sharedMesh = CreateMesh(polygon);
            return obj;
        }

        private static Mesh CreateMesh(Polygon polygon)
        {
            List<Vector3> vertices = new List<Vector3>();
            List<Vector2> uvs = new List<Vector2>();
            Dictionary<(double, double), int> indexOf = new Dictionary<(double, double), int>();
            List<int> triangles = new List<int>();

            List<Coordinate[]> rings = new List<Coordinate[]>();

            if (polygon != null && polygon.outside != null)
            {
                Coordinate[] shell = AddRing(polygon.outside, polygon.outsideUVs, vertices, uvs, indexOf);
                if (shell != null)
                {
                    rings.Add(shell);
                    if (polygon.holes != null)
                    {
                        for (int h = 0; h < polygon.holes.Count; h++)
                        {
                            List<Vector2> holeUVs = polygon.holesUVs != null && h < polygon.holesUVs.Count ? polygon.holesUVs[h] : null;
                            Coordinate[] hole = AddRing(polygon.holes[h], holeUVs, vertices, uvs, indexOf);
                            if (hole != null)
                            {
                                rings.Add(hole);
                            }
                        }
                    }
                }
            }

            if (rings.Count > 0)
            {
                Triangulate(rings, vertices, uvs, indexOf, triangles);
            }

            Mesh mesh = new Mesh();
            mesh.vertices = vertices.ToArray();
            mesh.uv = uvs.ToArray();
            mesh.triangles = triangles.ToArray();
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// Registers the ring's points as mesh vertices (one per distinct x/y) and returns the
        /// closed ring, or null when it has fewer than three distinct points.
        /// </summary>
        private static Coordinate[] AddRing(List<Vector3> points, List<Vector2> pointUVs, List<Vector3> vertices,
            List<Vector2> uvs, Dictionary<(double, double), int> indexOf)
        {
            if (points == null)
            {
                return null;
            }

            List<Coordinate> ring = new List<Coordinate>();
            for (int i = 0; i < points.Count; i++)
            {
                Vector3 p = points[i];
                (double, double) key = ((double)p.x, (double)p.y);
                if (!indexOf.ContainsKey(key))
                {
                    indexOf[key] = vertices.Count;
                    vertices.Add(p);
                    uvs.Add(pointUVs != null && i < pointUVs.Count ? pointUVs[i] : new Vector2(0, 0));
                }

                Coordinate c = new Coordinate(key.Item1, key.Item2);
                // Repeated consecutive points are one corner.
                if (ring.Count == 0 || !ring[ring.Count - 1].Equals2D(c))
                {
                    ring.Add(c);
                }
            }

            // An outline given already closed loses its closing point here; it is closed again below.
            while (ring.Count > 1 && ring[ring.Count - 1].Equals2D(ring[0]))
            {
                ring.RemoveAt(ring.Count - 1);
            }

            if (ring.Count < 3)
            {
                return null;
            }

            ring.Add(ring[0].Copy());
            return ring.ToArray();
        }

        private static void Triangulate(List<Coordinate[]> rings, List<Vector3> vertices, List<Vector2> uvs,
            Dictionary<(double, double), int> indexOf, List<int> triangles)
        {
            GeometryFactory factory = new GeometryFactory();

            // NetTopologySuite's normal orientation: shell clockwise, holes counter-clockwise.
            LinearRing shell = factory.CreateLinearRing(Oriented(rings[0], true));
            LinearRing[] holes = new LinearRing[rings.Count - 1];
            for (int i = 1; i < rings.Count; i++)
            {
                holes[i - 1] = factory.CreateLinearRing(Oriented(rings[i], false));
            }

            Geometry geometry = factory.CreatePolygon(shell, holes);

            Geometry result = PolygonTriangulator.Triangulate(geometry);

            for (int g = 0; g < result.NumGeometries; g++)
            {
                Geometry triangle = result.GetGeometryN(g);
                Coordinate[] corners = triangle.Coordinates;
                if (corners.Length < 3)
                {
                    continue;
                }

                int a = IndexOf(corners[0], rings, vertices, uvs, indexOf);
                int b = IndexOf(corners[1], rings, vertices, uvs, indexOf);
                int c = IndexOf(corners[2], rings, vertices, uvs, indexOf);
                if (a == b || b == c || a == c)
                {
                    continue;
                }

                // Twice the signed area with x right and y up: negative is clockwise.
                Vector3 pa = vertices[a];
                Vector3 pb = vertices[b];
                Vector3 pc = vertices[c];
                double area2 = ((double)pb.x - pa.x) * ((double)pc.y - pa.y) - ((double)pc.x - pa.x) * ((double)pb.y - pa.y);
                if (area2 == 0)
                {
                    continue;
                }

                triangles.Add(a);
                if (area2 < 0)
                {
                    triangles.Add(b);
                    triangles.Add(c);
                }
                else
                {
                    triangles.Add(c);
                    triangles.Add(b);
                }
            }
        }

        private static Coordinate[] Oriented(Coordinate[] ring, bool clockwise)
        {
            bool isCounterClockwise = Orientation.IsCCW(ring);
            if (isCounterClockwise == clockwise)
            {
                Coordinate[] reversed = (Coordinate[])ring.Clone();
                Array.Reverse(reversed);
                return reversed;
            }

            return ring;
        }

        /// <summary>
        /// The vertex index of a triangle corner. Corners are the input points; a point the
        /// triangulator adds (where a hole touches another ring) becomes a new vertex whose z and
        /// uv are interpolated along the ring edge it lies on.
        /// </summary>
        private static int IndexOf(Coordinate corner, List<Coordinate[]> rings, List<Vector3> vertices,
            List<Vector2> uvs, Dictionary<(double, double), int> indexOf)
        {
            (double, double) key = (corner.X, corner.Y);
            if (indexOf.TryGetValue(key, out int index))
            {
                return index;
            }

            double bestDistance = double.MaxValue;
            int bestA = 0;
            int bestB = 0;
            double bestT = 0;
            foreach (Coordinate[] ring in rings)
            {
                for (int i = 0; i + 1 < ring.Length; i++)
                {
                    Coordinate p0 = ring[i];
                    Coordinate p1 = ring[i + 1];
                    double dx = p1.X - p0.X;
                    double dy = p1.Y - p0.Y;
                    double lengthSquared = dx * dx + dy * dy;
                    double t = lengthSquared > 0 ? ((corner.X - p0.X) * dx + (corner.Y - p0.Y) * dy) / lengthSquared : 0;
                    t = Math.Max(0, Math.Min(1, t));
                    double ex = p0.X + t * dx - corner.X;
                    double ey = p0.Y + t * dy - corner.Y;
                    double distance = ex * ex + ey * ey;
                    if (distance < bestDistance)
                    {
                        bestDistance = distance;
                        bestA = indexOf[(p0.X, p0.Y)];
                        bestB = indexOf[(p1.X, p1.Y)];
                        bestT = t;
                    }
                }
            }

            float f = (float)bestT;
            Vector3 va = vertices[bestA];
            Vector3 vb = vertices[bestB];
            Vector2 ua = uvs[bestA];
            Vector2 ub = uvs[bestB];
            index = vertices.Count;
            vertices.Add(new Vector3((float)corner.X, (float)corner.Y, va.z + (vb.z - va.z) * f));
            uvs.Add(new Vector2(ua.x + (ub.x - ua.x) * f, ua.y + (ub.y - ua.y) * f));
            indexOf[key] = index;
            return index;
        }
    }
}
