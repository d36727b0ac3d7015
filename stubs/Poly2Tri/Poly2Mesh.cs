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
                Triangulate(rings, vertices, indexOf, triangles);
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

        /// <summary>
        /// The triangulator's corners are the input points, so each maps back to its vertex.
        /// </summary>
        private static void Triangulate(List<Coordinate[]> rings, List<Vector3> vertices,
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

                int a = indexOf[(corners[0].X, corners[0].Y)];
                int b = indexOf[(corners[1].X, corners[1].Y)];
                int c = indexOf[(corners[2].X, corners[2].Y)];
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
    }
}
