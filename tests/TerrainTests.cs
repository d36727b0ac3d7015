using System.Collections.Generic;
using Example;
using Tordavan;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class TerrainTests
    {
        static List<string> ChildNames(Transform t)
        {
            List<string> names = new List<string>();
            for (int i = 0; i < t.childCount; i++)
                names.Add(t.GetChild(i).name);
            return names;
        }

        [Fact]
        public void BoxTerrainHasFillStripsAndColliders()
        {
            Terrain2D terrain = TerrainScenes.BoxTerrain();

            Transform material = terrain.transform.Find("Terrain2D Sprites").Find("Material: Rock");
            Assert.Equal(new[] { "Polygon", "CEILING 0", "WALL 1", "GROUND 2", "WALL 3" }, ChildNames(material));
            Assert.Equal(2, material.Find("Polygon").GetComponent<MeshFilter>().sharedMesh.triangles.Length / 3);
            foreach (string strip in new[] { "CEILING 0", "WALL 1", "GROUND 2", "WALL 3" })
            {
                Mesh mesh = material.Find(strip).GetComponent<MeshFilter>().sharedMesh;
                Assert.Equal(4, mesh.vertices.Length);
                Assert.Equal(2, mesh.triangles.Length / 3);
            }

            Transform colliders = terrain.transform.Find("colliders");
            EdgeCollider2D[] edges = colliders.GetComponentsInChildren<EdgeCollider2D>();
            Assert.Equal(4, edges.Length);
            Assert.All(edges, e => Assert.Equal(2, e.points.Length));
            Assert.Single(colliders.GetComponentsInChildren<PolygonCollider2D>());
        }
    }
}
