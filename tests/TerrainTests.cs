/*
 * Tests for a 2D terrain system that builds meshes and colliders along a spline. Each test builds
 * a terrain through the TerrainScenes helpers, changes a setting, then calls Refresh and inspects
 * the generated hierarchy by name: the material node, a "Polygon" fill, one strip per segment, the
 * corner objects and the "colliders" children. The small helpers at the top walk that hierarchy
 * and turn segment info into strings, so the assertions can compare whole layouts at once.
 * Settings changed after creation only show up after another Refresh. The collider-creator tests
 * also need Host.Update after the spline's Refresh before anything is rebuilt.
 */
using System.Collections.Generic;
using System.Linq;
using Example;
using Tordavan;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit runs tests in the same collection one at a time. One test here swaps the shared
    /// default angle settings, so the tests must not overlap.
    /// </summary>
    [Collection("Global")]
    public class TerrainTests
    {
        /// <summary>
        /// A counter-clockwise L with six bends, one of them concave at (5, 5).
        /// </summary>
        static readonly Vector3[] LShape = { new Vector3(0, 0), new Vector3(10, 0), new Vector3(10, 5), new Vector3(5, 5), new Vector3(5, 10), new Vector3(0, 10) };

        /// <summary>
        /// Transform.Find returns null when a child is missing. If the "Terrain2D Sprites" node is
        /// absent, the second Find throws instead of returning null.
        /// </summary>
        static Transform MaterialNode(Component c, string material)
        {
            return c.transform.Find("Terrain2D Sprites").Find("Material: " + material);
        }

        /// <summary>
        /// Names come back in sibling order, so the ordered assertions also check the order in
        /// which children were created.
        /// </summary>
        static List<string> ChildNames(Transform t)
        {
            List<string> names = new List<string>();
            for (int i = 0; i < t.childCount; i++)
                names.Add(t.GetChild(i).name);
            return names;
        }

        /// <summary>
        /// Throws if the transform has no MeshFilter, because GetComponent then returns null.
        /// </summary>
        static Mesh MeshOf(Transform t)
        {
            return t.GetComponent<MeshFilter>().sharedMesh;
        }

        /// <summary>
        /// On the box this gives, for example, "GROUND 0-1 WALL 1-2 CEILING 2-3 WALL 3-4": the
        /// type, then the first and last step index of each segment.
        /// </summary>
        static string Types(Terrain2DArchitecture arch)
        {
            return string.Join(" ", arch.segmentsInfo.Select(s => s.type + " " + s.begin + "-" + s.end));
        }

        /// <summary>
        /// Width of a strip at its first and last step point: vertex i and i + n are its edges.
        /// </summary>
        static float[] EndWidths(Transform strip)
        {
            // The first half of the vertices is one long edge of the strip and the second half is
            // the other.
            Vector3[] v = MeshOf(strip).vertices;
            int n = v.Length / 2;
            // For an 18-vertex strip, n = 9, so the widths are measured between vertices 0 and 9
            // and between vertices 8 and 17.
            return new[] { (v[0] - v[n]).magnitude, (v[n - 1] - v[2 * n - 1]).magnitude };
        }

        static void SetCornerSprites(Terrain2DMaterial mat)
        {
            // Every one of the eight interior and exterior slots gets a 50 x 50 sprite, so a
            // corner can be built at any bend.
            Terrain2DMaterial.CornerSprites2 c = mat.cornerSprites;
            c.interiorTopLeft = Host.BlankSprite("interior top left", 50, 50);
            c.interiorTopRight = Host.BlankSprite("interior top right", 50, 50);
            c.interiorBotLeft = Host.BlankSprite("interior bottom left", 50, 50);
            c.interiorBotRight = Host.BlankSprite("interior bottom right", 50, 50);
            c.exteriorTopLeft = Host.BlankSprite("exterior top left", 50, 50);
            c.exteriorTopRight = Host.BlankSprite("exterior top right", 50, 50);
            c.exteriorBotLeft = Host.BlankSprite("exterior bottom left", 50, 50);
            c.exteriorBotRight = Host.BlankSprite("exterior bottom right", 50, 50);
        }

        /// <summary>
        /// A rounded 10 x 6 loop, eight steps a curve, with the eight corner sprites and some
        /// distortion.
        /// </summary>
        static Terrain2D CurvedTerrain()
        {
            // Four points make four curves; the handles list holds two handles per point, eight in
            // all.
            Vector3[] positions = { new Vector3(0, 0), new Vector3(10, 0), new Vector3(10, 6), new Vector3(0, 6) };
            Vector3[] handles =
            {
                new Vector3(-2, 0), new Vector3(2, 0), new Vector3(0, -2), new Vector3(0, 2),
                new Vector3(2, 0), new Vector3(-2, 0), new Vector3(0, 2), new Vector3(0, -2),
            };
            Terrain2DMaterial mat = TerrainScenes.CreateMaterial("Grass");
            SetCornerSprites(mat);
            // The arguments are: closed loop, eight steps per curve, and the handles defined
            // above.
            Terrain2D terrain = TerrainScenes.CreateTerrain("Curved terrain", true, 8, positions, mat, handles);
            // Distortion is set after creation, so the terrain is refreshed again to rebuild with
            // it.
            terrain.distortion = 0.3f;
            terrain.Refresh(true);
            return terrain;
        }

        static Terrain2D OpenTerrain(Terrain2D.SkirtType skirt, Vector3[] positions)
        {
            // An open line with one step per curve; the skirt is set afterwards and needs the
            // following Refresh.
            Terrain2D terrain = TerrainScenes.CreateTerrain("Open terrain", false, 1, positions, TerrainScenes.CreateMaterial("Hill"));
            terrain.skirtType = skirt;
            terrain.Refresh(true);
            return terrain;
        }

        [Fact]
        public void BoxTerrainHasFillStripsAndColliders()
        {
            Terrain2D terrain = TerrainScenes.BoxTerrain();

            Transform material = MaterialNode(terrain, "Rock");
            // The fill comes first, then one strip per segment, named by its type and first step
            // index.
            Assert.Equal(new[] { "Polygon", "CEILING 0", "WALL 1", "GROUND 2", "WALL 3" }, ChildNames(material));
            Mesh fill = MeshOf(material.Find("Polygon"));
            // A four-corner fill splits into two triangles.
            Assert.Equal(2, fill.triangles.Length / 3);
            Assert.All(fill.uv, uv => Assert.True(uv.x >= 0 && uv.x <= 1 && uv.y >= 0 && uv.y <= 1));
            foreach (string strip in new[] { "CEILING 0", "WALL 1", "GROUND 2", "WALL 3" })
            {
                // With one step per curve, each strip is a single quad: two step points times two
                // edges gives four vertices and two triangles.
                Assert.Equal(4, MeshOf(material.Find(strip)).vertices.Length);
                Assert.Equal(2, MeshOf(material.Find(strip)).triangles.Length / 3);
            }

            Transform colliders = terrain.transform.Find("colliders");
            EdgeCollider2D[] edges = colliders.GetComponentsInChildren<EdgeCollider2D>();
            // The box gets one two-point edge collider per segment and a single polygon collider
            // for the whole outline.
            Assert.Equal(4, edges.Length);
            Assert.All(edges, e => Assert.Equal(2, e.points.Length));
            Assert.Single(colliders.GetComponentsInChildren<PolygonCollider2D>());
        }

        [Fact]
        public void CurvedLoopHasCornersAtEachTypeChangeAndSeamlessDistortedStrips()
        {
            Terrain2D terrain = CurvedTerrain();
            Transform material = MaterialNode(terrain, "Grass");

            // The first and last ceiling runs merge across the seam: 31 to 32 + 7.
            Assert.Equal("WALL 7-14 GROUND 14-24 WALL 24-31 CEILING 31-39", TerrainScenes.Segments(terrain.arch));
            // The seam ceiling spans 8 steps, so it has 9 step points on each of its two edges: 18
            // vertices.
            Assert.Equal(18, MeshOf(material.Find("CEILING 31")).vertices.Length);
            // The name prefix has two spaces after "corner". The box's four type changes each give
            // an exterior corner.
            Assert.Equal(4, ChildNames(material).Count(n => n.StartsWith("corner  Exterior")));

            // Strips that meet at a step point, and the two ends of the seam, are equally wide.
            string[] order = { "WALL 7", "GROUND 14", "WALL 24", "CEILING 31", "WALL 7" };
            for (int i = 0; i + 1 < order.Length; i++)
                Assert.Equal(EndWidths(material.Find(order[i]))[1], EndWidths(material.Find(order[i + 1]))[0], 4);

            // The merged seam strip runs its uvs from 0 to 1 like any other.
            Vector2[] uv = MeshOf(material.Find("CEILING 31")).uv;
            Assert.Equal(0, uv[0].x, 4);
            // With 9 points per edge, uv[8] is the last vertex of the first edge.
            Assert.Equal(1, uv[8].x, 4);
        }

        [Fact]
        public void CornersAreInteriorOnlyAtConcaveBends()
        {
            Terrain2DMaterial mat = TerrainScenes.CreateMaterial("L");
            SetCornerSprites(mat);
            Terrain2D terrain = TerrainScenes.CreateTerrain("L", true, 1, LShape, mat);
            terrain.Refresh(true);

            List<string> corners = ChildNames(MaterialNode(terrain, "L")).Where(n => n.StartsWith("corner")).ToList();
            // Each of the six bends gets a corner; only the bend at (5, 5) is concave.
            Assert.Equal(6, corners.Count);
            Assert.Equal(new[] { "corner  Interior-BottomLeft" }, corners.Where(n => n.Contains("Interior")));
            // The interior corner sits exactly on the concave point.
            Assert.Equal(new Vector3(5, 5, 0), MaterialNode(terrain, "L").Find("corner  Interior-BottomLeft").localPosition);
        }

        /// <summary>
        /// Each row gives the previous, current and next points. For example, GROUND from (0,0)
        /// through (5,0) to (10,1) rises on its far side and gives BottomRight. A FILL segment
        /// never has a corner.
        /// </summary>
        [Theory]
        [InlineData(TerrainType.GROUND, 0, 0, 5, 0, 10, 1, Terrain2DMaterial.CornerType.BottomRight)]
        [InlineData(TerrainType.GROUND, 10, 0, 5, 0, 0, 1, Terrain2DMaterial.CornerType.BottomLeft)]
        [InlineData(TerrainType.GROUND, 0, 0, 5, 0, 10, 0, Terrain2DMaterial.CornerType.TopRight)]
        [InlineData(TerrainType.CEILING, 10, 0, 5, 0, 0, -1, Terrain2DMaterial.CornerType.TopLeft)]
        [InlineData(TerrainType.WALL, 0, 10, 5, 0, 10, 0, Terrain2DMaterial.CornerType.BottomLeft)]
        [InlineData(TerrainType.WALL, 0, 0, 5, 5, 5, 5, Terrain2DMaterial.CornerType.TopRight)]
        [InlineData(TerrainType.FILL, 0, 0, 5, 0, 10, 1, Terrain2DMaterial.CornerType.None)]
        public void CornerTypeFollowsTheNeighbours(TerrainType type, float x1, float y1, float x2, float y2, float x3, float y3, Terrain2DMaterial.CornerType expected)
        {
            // A fresh material with no sprites is enough, because the corner type depends only on
            // the three points and the segment type.
            Terrain2DMaterial mat = ScriptableObject.CreateInstance<Terrain2DMaterial>();
            Assert.Equal(expected, mat.GetCornerType(new Vector3(x1, y1), new Vector3(x2, y2), new Vector3(x3, y3), type));
        }

        [Fact]
        public void FillBuildsByColorSubdividesAndSortsByDepth()
        {
            Terrain2D terrain = TerrainScenes.BoxTerrain();
            Terrain2DMaterial mat = terrain.materialHolders[0].terrainMaterial;
            mat.fillType = Terrain2DMaterial.FillType.COLOR;
            mat.ColorFill = new Color(1, 0, 0, 1);
            mat.renderOrderType = Terrain2DMaterial.RenderOrderType.Z_DEPTH_3D;
            // Subdivision 2 turns the box fill's 2 triangles into the 8 asserted below.
            terrain.meshSubdivision = 2;
            terrain.Refresh(false);

            Transform material = MaterialNode(terrain, "Rock");
            Material fill = material.Find("Polygon").GetComponent<MeshRenderer>().sharedMaterial;
            Assert.Equal(new Color(1, 0, 0, 1), fill.GetColor("_Color"));
            Assert.Equal(8, MeshOf(material.Find("Polygon")).triangles.Length / 3);
            // With Z_DEPTH_3D the fill sits 0.1 behind, walls 0.1 in front, and ground at depth 0.
            Assert.Equal(0.1f, material.Find("Polygon").localPosition.z, 4);
            Assert.Equal(-0.1f, material.Find("WALL 1").localPosition.z, 4);
            Assert.Equal(0f, material.Find("GROUND 2").localPosition.z, 4);
        }

        [Fact]
        public void RandomizeDistortionsChangesTheStripWidths()
        {
            Terrain2D terrain = TerrainScenes.CreateTerrain("Box", true, 1, TerrainScenes.Box, TerrainScenes.CreateMaterial("Rock"));
            // Distortion must be nonzero, or a new random pattern would leave the widths
            // unchanged.
            terrain.distortion = 0.5f;
            terrain.Refresh(true);
            float[] before = EndWidths(MaterialNode(terrain, "Rock").Find("GROUND 2"));
            terrain.RandomizeDistortions();
            terrain.Refresh(false);
            // xUnit compares the two arrays element by element, so either end width changing is
            // enough.
            Assert.NotEqual(before, EndWidths(MaterialNode(terrain, "Rock").Find("GROUND 2")));
        }

        [Fact]
        public void InteriorFillsAroundTheCurveAndCollidesOnTheOutline()
        {
            Terrain2D terrain = TerrainScenes.InteriorTerrain();

            // Types is used here; the earlier curved test formats its segments with
            // TerrainScenes.Segments.
            Assert.Equal("GROUND 0-1 WALL 1-2 CEILING 2-3 WALL 3-4", Types(terrain.arch));
            Mesh fill = MeshOf(MaterialNode(terrain, "Cave").Find("Polygon"));
            Bounds b = fill.bounds;
            // The fill is a frame from (-2,-2) to (12,7) around the 10 x 5 outline.
            Assert.Equal(new Vector3(-2, -2, 0), b.min);
            Assert.Equal(new Vector3(12, 7, 0), b.max);
            // The ring between the outer and inner quads takes 8 triangles.
            Assert.Equal(8, fill.triangles.Length / 3);

            Vector2[] outline = terrain.transform.Find("colliders").GetComponentsInChildren<PolygonCollider2D>()[0].points;
            // The outer rectangle comes first and repeats its first point to close. The inner
            // outline follows, also closed: ten points in all.
            Assert.Equal(new[] { new Vector2(-2, 7), new Vector2(12, 7), new Vector2(12, -2), new Vector2(-2, -2), new Vector2(-2, 7),
                new Vector2(0, 5), new Vector2(0, 0), new Vector2(10, 0), new Vector2(10, 5), new Vector2(0, 5) }, outline);
        }

        [Theory]
        [InlineData(Terrain2D.SkirtType.TOP, false, 10, 12, 0, 12)]
        [InlineData(Terrain2D.SkirtType.BOTTOM, false, 10, -10, 0, -10)]
        [InlineData(Terrain2D.SkirtType.Y_GLOBAL_POSITION, false, 10, -10, 0, -10)]
        [InlineData(Terrain2D.SkirtType.FIRST_LAST_POINT, false, 10, -5, 0, -5)]
        [InlineData(Terrain2D.SkirtType.LEFT, true, -10, 10, -10, 0)]
        [InlineData(Terrain2D.SkirtType.RIGHT, true, 12, 10, 12, 0)]
        [InlineData(Terrain2D.SkirtType.X_GLOBAL_POSITION, true, -10, 10, -10, 0)]
        public void SkirtClosesTheOpenLine(Terrain2D.SkirtType skirt, bool vertical, float lastX, float lastY, float firstX, float firstY)
        {
            // A nearly vertical line for the LEFT, RIGHT and X_GLOBAL_POSITION skirts, which close
            // it sideways.
            Vector3[] cliff = { new Vector3(0, 0), new Vector3(2, 5), new Vector3(0, 10) };
            Terrain2D terrain = OpenTerrain(skirt, vertical ? cliff : TerrainScenes.Hill);

            Mesh fill = MeshOf(MaterialNode(terrain, "Hill").Find("Polygon"));
            // Three line points plus the two skirt points give the 5 vertices and 3 fill
            // triangles.
            Assert.Equal(5, fill.vertices.Length);
            Assert.Equal(3, fill.triangles.Length / 3);
            // Coordinates are rounded to whole numbers before the lookup, so small float
            // differences in the generated vertices do not break Contains.
            Assert.Contains(new Vector3(lastX, lastY, 0), fill.vertices.Select(v => new Vector3((float)System.Math.Round(v.x), (float)System.Math.Round(v.y), 0)));
            Assert.Contains(new Vector3(firstX, firstY, 0), fill.vertices.Select(v => new Vector3((float)System.Math.Round(v.x), (float)System.Math.Round(v.y), 0)));
        }

        [Fact]
        public void NoSkirtMakesNoFill()
        {
            Terrain2D terrain = OpenTerrain(Terrain2D.SkirtType.NONE, TerrainScenes.Hill);
            // Without a skirt the open line makes no fill, but its strip is still built.
            Assert.Null(MaterialNode(terrain, "Hill").Find("Polygon"));
            Assert.NotNull(MaterialNode(terrain, "Hill").Find("GROUND 0"));
        }

        /// <summary>
        /// The rows bracket each limit from both sides. After ResetValues, ground lies between 25
        /// and 155 degrees, ceiling between -44 and a lower limit above -136.1, and walls
        /// everywhere else.
        /// </summary>
        [Theory]
        [InlineData(24.9f, TerrainType.WALL)]
        [InlineData(25.1f, TerrainType.GROUND)]
        [InlineData(154.9f, TerrainType.GROUND)]
        [InlineData(155.1f, TerrainType.WALL)]
        [InlineData(0f, TerrainType.WALL)]
        [InlineData(-44.1f, TerrainType.CEILING)]
        [InlineData(-43.9f, TerrainType.WALL)]
        [InlineData(-136.1f, TerrainType.WALL)]
        public void DefaultAngleLimits(float degree, TerrainType expected)
        {
            Terrain2DArchitectureAngles angles = ScriptableObject.CreateInstance<Terrain2DArchitectureAngles>();
            angles.ResetValues();
            // Clockwise and exterior: the degree is taken as it is.
            Assert.Equal(expected, angles.GetTypeFromAngle(degree, true, false));
            // In the counter-clockwise direction the sign of the angle flips, so the negated
            // degree must give the same type.
            Assert.Equal(expected, angles.GetTypeFromAngle(-degree, false, false));
        }

        [Fact]
        public void OverrideSavedDefaultAndReplacementChangeTheSegments()
        {
            Terrain2D terrain = TerrainScenes.BoxTerrain();
            Terrain2DArchitectureAngles angles = ScriptableObject.CreateInstance<Terrain2DArchitectureAngles>();
            angles.ResetValues();
            // With replaceSegments on, every wall segment becomes NONE.
            angles.replaceSegments = true;
            angles.replaceWallsWith = TerrainType.NONE;
            // An angles object set on the architecture is used in place of the shared default.
            terrain.arch.overrideAngle = angles;
            terrain.Refresh(false);

            // A NONE segment builds, with no strip.
            Assert.Equal("CEILING 0-1 NONE 1-2 GROUND 2-3 NONE 3-4", Types(terrain.arch));
            // NONE segments are left out of the children, so indices 1 and 3 are skipped.
            Assert.Equal(new[] { "Polygon", "CEILING 0", "GROUND 2" }, ChildNames(MaterialNode(terrain, "Rock")));

            // Saved as the default, limits of 90 leave no walls.
            angles.replaceSegments = false;
            angles.maxGroundAngle = 90;
            angles.maxCeilingAngle = 90;
            // Clearing the override makes the architecture fall back to the shared default saved
            // below.
            terrain.arch.overrideAngle = null;
            // DefaultAngle is shared by every terrain, so it is saved here and restored in the
            // finally block, leaving later tests with the usual limits.
            Terrain2DArchitectureAngles previous = Terrain2DArchitectureAngles.DefaultAngle;
            angles.SaveCurrentAsDefaultAngle();
            try
            {
                terrain.arch.Refresh();
                // With both limits at 90 there are no walls: each former wall takes its
                // neighbour's type, and runs of the same type merge, so 0-1 and 1-2 become CEILING
                // 0-2.
                Assert.Equal("CEILING 0-2 GROUND 2-3 CEILING 3-4", Types(terrain.arch));
            }
            finally
            {
                previous.SaveCurrentAsDefaultAngle();
            }
        }

        [Fact]
        public void FlipsTurnGroundIntoCeiling()
        {
            Terrain2D box = TerrainScenes.BoxTerrain();
            // Passing true flips the types, so the box's ceiling at 0 and ground at 2 swap places
            // compared with BoxTerrain.
            box.arch.CalculateSegmentsInfo(true);
            Assert.Equal("GROUND 0-1 WALL 1-2 CEILING 2-3 WALL 3-4", Types(box.arch));

            // An open valley has more ceilings than floors: AUTO flips it, EXTERIOR does not.
            Vector3[] valley = { new Vector3(0, 2), new Vector3(5, 0), new Vector3(10, 2) };
            Terrain2D open = OpenTerrain(Terrain2D.SkirtType.NONE, valley);
            Assert.Equal("GROUND 0-2", Types(open.arch));
            // AUTO records its flip decision in manualFlip.
            Assert.True(open.arch.manualFlip);
            open.arch.aspect = Terrain2DArchitecture.Aspect.EXTERIOR;
            open.arch.Refresh();
            Assert.Equal("CEILING 0-2", Types(open.arch));
        }

        [Fact]
        public void ColliderCreatorWithoutArchitectureBuildsOnTheNextUpdate()
        {
            SplineColliderCreator creator = TerrainScenes.ColliderCreator();
            Transform colliders = creator.transform.Find("colliders");
            // The closed box outline gives four corners plus the repeated first point: five points
            // for both colliders.
            Assert.Equal(5, colliders.GetComponentsInChildren<EdgeCollider2D>().Single().points.Length);
            Assert.Equal(5, colliders.GetComponentsInChildren<PolygonCollider2D>().Single().points.Length);

            // Rebuilt on the Update after the spline's Refresh, with the object's layer.
            creator.gameObject.layer = 5;
            BezierSpline spline = creator.GetComponent<BezierSpline>();
            spline.loop = false;
            spline.Refresh();
            // The spline's Refresh alone does not rebuild; the old polygon collider is still
            // there.
            Assert.Single(creator.transform.Find("colliders").GetComponentsInChildren<PolygonCollider2D>());
            Host.Update(creator.gameObject);
            colliders = creator.transform.Find("colliders");
            // The open line has four points with no closing repeat, and an open line gets no
            // polygon collider.
            Assert.Equal(4, colliders.GetComponentsInChildren<EdgeCollider2D>().Single().points.Length);
            Assert.Empty(colliders.GetComponentsInChildren<PolygonCollider2D>());
            // The rebuilt collider objects take the layer of the creator's object.
            Assert.Equal(5, colliders.GetChild(0).gameObject.layer);
        }

        [Theory]
        [InlineData(Terrain2DArchitecture.Aspect.EXTERIOR, 5)]
        [InlineData(Terrain2DArchitecture.Aspect.INTERIOR, 10)]
        public void ColliderCreatorWithArchitectureUsesEachTypesSettings(Terrain2DArchitecture.Aspect aspect, int polygonPoints)
        {
            GameObject obj = new GameObject("Spline");
            Host.SetPoints(obj, true, 1, TerrainScenes.Box);
            // The architecture is added before the creator, so the creator builds per segment
            // type.
            obj.AddComponent<Terrain2DArchitecture>().aspect = aspect;
            SplineColliderCreator creator = obj.AddComponent<SplineColliderCreator>();
            creator.physicsSettings.edgeCollider.enabled = true;
            creator.physicsSettings.polygonCollider.enabled = true;
            creator.physicsSettings.groundCollider.enabled = true;
            creator.physicsSettings.groundCollider.isTrigger = true;
            obj.GetComponent<BezierSpline>().Refresh();
            Host.Update(obj);

            EdgeCollider2D[] edges = obj.transform.Find("colliders").GetComponentsInChildren<EdgeCollider2D>();
            Assert.Equal(4, edges.Length);
            // Only the ground edge collider is a trigger; its name ends in "GROUND".
            Assert.Equal(new[] { "GROUND" }, edges.Where(e => e.isTrigger).Select(e => e.name.Substring(e.name.Length - 6)));
            // An interior polygon has twice as many points as an exterior one.
            Assert.Equal(polygonPoints, obj.transform.Find("colliders").GetComponentsInChildren<PolygonCollider2D>().Single().points.Length);

            // Edited, the spline is rebuilt from its segments as they are now.
            BezierSpline spline = obj.GetComponent<BezierSpline>();
            // Two steps per curve put three points on each segment's edge collider.
            spline.stepsPerCurve = 2;
            spline.Refresh();
            Host.Update(obj);
            edges = obj.transform.Find("colliders").GetComponentsInChildren<EdgeCollider2D>();
            Assert.Equal(4, edges.Length);
            Assert.All(edges, e => Assert.Equal(3, e.points.Length));
        }

        [Fact]
        public void ActiveColliderCreatorTakesOverTheTerrainsColliders()
        {
            Terrain2D terrain = TerrainScenes.CreateTerrain("Box", true, 1, TerrainScenes.Box, TerrainScenes.CreateMaterial("Rock"));
            SplineColliderCreator creator = terrain.gameObject.AddComponent<SplineColliderCreator>();
            creator.physicsSettings.edgeCollider.enabled = true;
            // Once a creator is on the object, the terrain's own Refresh no longer builds
            // colliders, so "colliders" stays absent until Update.
            terrain.Refresh(true);
            Assert.Null(terrain.transform.Find("colliders"));
            Host.Update(terrain.gameObject);
            Assert.Equal(4, terrain.transform.Find("colliders").GetComponentsInChildren<EdgeCollider2D>().Length);
            // Only edge colliders were enabled, so no polygon collider is built.
            Assert.Empty(terrain.transform.Find("colliders").GetComponentsInChildren<PolygonCollider2D>());
        }

        [Theory]
        [InlineData(MaterialTextureInfo.RotationMode.NONE, 1, 1)]
        [InlineData(MaterialTextureInfo.RotationMode.LEFT, 0, 1)]
        [InlineData(MaterialTextureInfo.RotationMode._180, 0, 0)]
        [InlineData(MaterialTextureInfo.RotationMode.FLIP_HORIZONTAL, 0, 1)]
        [InlineData(MaterialTextureInfo.RotationMode.FLIP_RIGHT, 0, 0)]
        public void StripUvsFollowTheRotationMode(MaterialTextureInfo.RotationMode rotation, float u, float v)
        {
            // On the box the ground strip is mirrored back once (counter-clockwise, exterior), so
            // its first top vertex shows the uv of the mirrored mode.
            Terrain2DMaterial mat = TerrainScenes.CreateMaterial("Rock");
            // The rotation is set before the terrain is created, so the first build already uses
            // it.
            mat.infoGround.rotation = rotation;
            Terrain2D terrain = TerrainScenes.CreateTerrain("Box", true, 1, TerrainScenes.Box, mat);
            terrain.Refresh(true);
            // uv[0] is the first vertex of the strip's first edge.
            Assert.Equal(new Vector2(u, v), MeshOf(MaterialNode(terrain, "Rock").Find("GROUND 2")).uv[0]);
        }

        [Theory]
        [InlineData(MaterialTextureInfo.RotationMode.NONE, MaterialTextureInfo.RotationMode.LEFT, MaterialTextureInfo.RotationMode.RIGHT, MaterialTextureInfo.RotationMode._180, MaterialTextureInfo.RotationMode.FLIP_HORIZONTAL)]
        [InlineData(MaterialTextureInfo.RotationMode.LEFT, MaterialTextureInfo.RotationMode._180, MaterialTextureInfo.RotationMode.NONE, MaterialTextureInfo.RotationMode.RIGHT, MaterialTextureInfo.RotationMode.FLIP_LEFT)]
        [InlineData(MaterialTextureInfo.RotationMode.FLIP_HORIZONTAL, MaterialTextureInfo.RotationMode.FLIP_LEFT, MaterialTextureInfo.RotationMode.FLIP_RIGHT, MaterialTextureInfo.RotationMode.FLIP_180, MaterialTextureInfo.RotationMode.NONE)]
        [InlineData(MaterialTextureInfo.RotationMode.FLIP_RIGHT, MaterialTextureInfo.RotationMode.FLIP_HORIZONTAL, MaterialTextureInfo.RotationMode.FLIP_180, MaterialTextureInfo.RotationMode.FLIP_LEFT, MaterialTextureInfo.RotationMode.RIGHT)]
        public void RotationModesTurnAndMirror(MaterialTextureInfo.RotationMode mode, MaterialTextureInfo.RotationMode left, MaterialTextureInfo.RotationMode right, MaterialTextureInfo.RotationMode half, MaterialTextureInfo.RotationMode mirror)
        {
            // Each row holds a mode and its results: NONE turns left to LEFT and right to RIGHT,
            // turns half-way to _180, and mirrors to FLIP_HORIZONTAL. Mirroring FLIP_HORIZONTAL
            // returns NONE.
            Assert.Equal(left, MaterialTextureInfo.RotateLeft(mode));
            Assert.Equal(right, MaterialTextureInfo.RotateRight(mode));
            Assert.Equal(half, MaterialTextureInfo.Rotate180(mode));
            Assert.Equal(mirror, MaterialTextureInfo.MirrorHorizontal(mode));
        }

        [Theory]
        [InlineData(MaterialTextureInfo.SpriteStretchType.ADAPTATIVE, 0.6f, 5f, false, 2f, 1f)]
        [InlineData(MaterialTextureInfo.SpriteStretchType.ADAPTATIVE, 0.4f, 5f, false, 3f, 1f)]
        [InlineData(MaterialTextureInfo.SpriteStretchType.ADAPTATIVE, 0.5f, 5f, false, 2f, 1f)]
        [InlineData(MaterialTextureInfo.SpriteStretchType.ADAPTATIVE, 0.5f, 0.5f, false, 1f, 1f)]
        [InlineData(MaterialTextureInfo.SpriteStretchType.ADAPTATIVE, 0.6f, 5f, true, 1f, 5f)]
        [InlineData(MaterialTextureInfo.SpriteStretchType.CONTINUOUS, 0.5f, 5f, false, 2.5f, 1f)]
        public void ScaleAfterStretchRoundsByTheStretchValue(MaterialTextureInfo.SpriteStretchType type, float stretchValue, float length, bool flip90, float x, float y)
        {
            // A 200 x 100 px sprite at 100 px a unit: 2 units wide, 1 high.
            MaterialTextureInfo info = new MaterialTextureInfo(true);
            info.sprite = Host.BlankSprite("strip", 200, 100);
            info.stretchType = type;
            info.stretchValue = stretchValue;
            // In the data, x reads as a count of 2-unit sprites along length 5: 2.5. ADAPTATIVE
            // rounds up only when the 0.5 fraction exceeds stretchValue (0.4 gives 3, while 0.5
            // and 0.6 give 2), and it never goes below 1 (length 0.5 gives 1). CONTINUOUS keeps
            // 2.5 as it is. With flip90, the 1-unit side runs along the strip, so y is 5.
            Vector2 scale = SplineTerrain2DCreator.GetScaleAfterStretch(info, length, 1, flip90);
            Assert.Equal(x, scale.x, 4);
            Assert.Equal(y, scale.y, 4);
        }
    }
}
