/*
 * Tests SplineWater, covering its built pieces and how it samples points along the spline. Rebuild
 * is shown clamping settings, and the wave simulation is run step by step. Bodies entering and
 * leaving change their velocity and fire events. Each water is created through WaterScenes at its
 * own far origin and is driven by Rebuild, Steps, Enter and Exit, with Heights reading back the
 * surface column by column. Pushes and splashes only act while Application.isPlaying is true.
 * Tests that set the flag rely on Dispose, which xUnit calls after each test, to put it back.
 */
using System;
using System.Collections.Generic;
using Example;
using Tordavan;
using UnityEngine;
using Xunit;

namespace Tests
{
    [Collection("Global")]
    public class WaterTests : IDisposable
    {
        static readonly Vector3[] Level = { new Vector3(0, 0), new Vector3(2.3f, 0) };
        static readonly Vector3[] Basin = { new Vector3(0, 1), new Vector3(1, 0), new Vector3(2, 1) };
        static readonly Vector3[] Pool = { new Vector3(0, 0), new Vector3(2, 0), new Vector3(2, 1), new Vector3(0, 1) };
        static readonly Vector3[] Slope = { new Vector3(0, 0), new Vector3(4, 1) };

        /// <summary>
        /// A shared counter, so each call hands out a new spot; the first is (1020, -1000), and
        /// spots lie 20 units apart.
        /// </summary>
        static int next;

        // Each water sits on its own spot, so its triggers overlap only its own bodies.
        static Vector3 Origin()
        {
            next++;
            return new Vector3(1000 + 20 * next, -1000);
        }

        public void Dispose()
        {
            // Resets the flag so a test that entered play mode cannot affect the next one.
            Application.isPlaying = false;
        }

        static SplineWater Lake(Vector3 origin)
        {
            // An open lake shape with 2 points per unit; the body tests all use it.
            return WaterScenes.CreateWater("Lake", origin, false, WaterScenes.Lake, 2);
        }

        [Fact]
        public void WaterBuildsMeshLineColliderAndTriggers()
        {
            // 2.3 units at 5 points per unit gives 12 surface points, as the CalculatePoints data
            // below also shows.
            SplineWater water = WaterScenes.CreateWater("Water", Origin(), false, Level, 5);
            WaterScenes.Rebuild(water);

            Assert.Equal(2, water.transform.childCount);
            Mesh mesh = water.GetMesh();
            // 24 vertices are 12 surface points plus 12 bottom points. 22 triangles are 11 quads
            // of two triangles each.
            Assert.Equal(24, mesh.vertices.Length);
            Assert.Equal(22, mesh.triangles.Length / 3);
            // The last vertex is the bottom of the last column: x 2.3, one unit below the surface.
            Assert.Equal(2.3f, mesh.vertices[23].x, 4);
            Assert.Equal(-1f, mesh.vertices[23].y, 4);
            // uv[11] is the last surface vertex, the top-right corner of the texture.
            Assert.Equal(new Vector2(1, 1), mesh.uv[11]);
            Transform meshObject = water.transform.Find("Mesh");
            Material copy = meshObject.GetComponent<MeshRenderer>().sharedMaterial;
            Assert.NotSame(water.material, copy);
            Assert.Equal(new Vector2(2, 1), copy.mainTextureScale);
            // The line follows the 12 surface points only.
            Assert.Equal(12, meshObject.GetComponent<LineRenderer>().positionCount);
            PolygonCollider2D poly = water.GetComponent<PolygonCollider2D>();
            Assert.True(poly.isTrigger);
            // The collider outlines all 24 mesh vertices.
            Assert.Equal(24, poly.points.Length);
            Transform triggers = water.transform.Find("Triggers");
            // One trigger per segment between the 12 points. The trigger parent stays inactive
            // until a body enters.
            Assert.Equal(11, triggers.childCount);
            Assert.False(triggers.gameObject.activeSelf);
        }

        [Theory]
        [InlineData(SplineWater.MeshSegmentType.Curve, false, 0.579f, -0.775f)]
        [InlineData(SplineWater.MeshSegmentType.Vertical, false, 0.8f, -0.8f)]
        public void BottomRowFollowsTheSegmentType(SplineWater.MeshSegmentType type, bool loop, float x, float y)
        {
            SplineWater water = WaterScenes.CreateWater("Basin", Origin(), loop, Basin, 2);
            water.meshSegmentType = type;
            WaterScenes.Rebuild(water);

            // The bottom row is the second half of the vertices, so 6 + 2 picks the third bottom
            // vertex, assuming 6 columns on top.
            Vector3 bottom = water.GetMesh().vertices[6 + 2];
            Assert.Equal(x, bottom.x, 3);
            Assert.Equal(y, bottom.y, 3);
        }

        [Fact]
        public void LoopTurnsVerticalIntoCurve()
        {
            SplineWater water = WaterScenes.CreateWater("Pool", Origin(), true, Pool, 2);
            water.meshSegmentType = SplineWater.MeshSegmentType.Vertical;
            WaterScenes.Rebuild(water);

            // Rebuild replaces Vertical with Curve on a looped water.
            Assert.Equal(SplineWater.MeshSegmentType.Curve, water.meshSegmentType);
        }

        [Fact]
        public void RebuildClampsTheLimits()
        {
            SplineWater water = WaterScenes.CreateWater("Water", Origin(), false, Level, 5);
            water.edgeSize = 50;
            water.mass = 0;
            water.waveLimitDistance = -2;
            water.damping = 0.01f;
            WaterScenes.Rebuild(water);

            // Rebuild clamps the settings: edgeSize 50 becomes 6, mass 0 becomes 0.001, distance
            // -2 becomes 0, and damping 0.01 becomes 0.021.
            Assert.Equal(6, water.edgeSize);
            Assert.Equal(0.001f, water.mass);
            Assert.Equal(0f, water.waveLimitDistance);
            Assert.Equal(0.021f, water.damping, 5);
        }

        [Theory]
        [InlineData(2.3f, 5, 12)]
        [InlineData(3f, 5, 16)]
        [InlineData(4f, 2, 9)]
        [InlineData(0.1f, 1, 2)]
        public void CalculatePointsReachesTheEnd(float length, int pointsPerUnit, int count)
        {
            Vector3[] line = { Vector3.zero, new Vector3(length, 0) };
            SplineWater water = WaterScenes.CreateWater("Water", Origin(), false, line, pointsPerUnit);

            List<Vector3> points = water.CalculatePoints();
            List<float> lengths = water.CalculateLengths01();
            // Each count includes both ends. For example, 3 units at 5 per unit give 15 steps and
            // 16 points, and even 0.1 units still give 2.
            Assert.Equal(count, points.Count);
            Assert.Equal(count, lengths.Count);
            // The last point lands exactly on the end, including for lengths such as 2.3 that are
            // not a whole number of steps.
            Assert.Equal(length, points[count - 1].x, 4);
            Assert.Equal(1f, lengths[count - 1]);
        }

        [Fact]
        public void LoopEndsOnItsFirstPoint()
        {
            SplineWater water = WaterScenes.CreateWater("Pool", Origin(), true, Pool, 2);

            // A 6-unit perimeter at 2 points per unit gives 12 points. The 13th repeats the first
            // to close the loop.
            Assert.Equal(13, water.points.Count);
            Assert.Equal(water.points[0], water.points[12]);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        public void SimulateCallsPushOnlyInPlayMode(int call)
        {
            SplineWater water = WaterScenes.CreateWater("Water", Origin(), false, Level, 5);
            // Picking one of the four pushes by index turns each into its own theory case.
            Action push = new Action[]
            {
                () => water.SimulateWaveAtIndex(5, -0.1f),
                () => water.SimulateWaveAreaAtIndex(5, -0.3f, 3),
                () => water.SimulateWaveAtRandomPos(-0.1f),
                () => water.SimulateWaveAtRandomPosArea(-0.3f, 3)
            }[call];

            push();
            WaterScenes.Steps(water, 1);
            // Outside play mode no column moves from the rest height of 1.
            Assert.All(WaterScenes.Heights(water), h => Assert.Equal(1f, h, 4));

            Application.isPlaying = true;
            push();
            WaterScenes.Steps(water, 1);
            // After the flag is set, the same push lowers at least one column by more than 0.05.
            Assert.Contains(WaterScenes.Heights(water), h => h < 0.95f);
        }

        [Fact]
        public void RandomAreaPushesAsMuchAsAreaAtIndex()
        {
            Application.isPlaying = true;
            SplineWater water = WaterScenes.CreateWater("Water", Origin(), false, Level, 5);
            // With a fixed seed the random position is repeatable. The test expects seed 7 to pick
            // index 2.
            UnityEngine.Random.InitState(7);
            water.SimulateWaveAtRandomPosArea(-0.3f, 3);
            WaterScenes.Steps(water, 1);
            float[] random = WaterScenes.Heights(water);

            // Rebuild returns the surface to rest before the same push is repeated at a fixed
            // index.
            WaterScenes.Rebuild(water);
            water.SimulateWaveAreaAtIndex(2, -0.3f, 3);
            WaterScenes.Steps(water, 1);
            Assert.Equal(WaterScenes.Heights(water), random);
        }

        [Theory]
        [InlineData(false, 0.929f, 0.976f, 1f)]
        [InlineData(true, 0.949f, 0.98f, 0.98f)]
        public void SpreadReachesTheNeighboursAndWrapsOnALoop(bool loop, float first, float second, float last)
        {
            Application.isPlaying = true;
            SplineWater water = loop
                ? WaterScenes.CreateWater("Pool", Origin(), true, Pool, 2)
                : WaterScenes.CreateWater("Water", Origin(), false, Level, 5);
            // Pushes the first column down, to see how far one step carries it.
            water.SimulateWaveAtIndex(0, -0.1f);
            WaterScenes.Steps(water, 1);

            float[] h = WaterScenes.Heights(water);
            Assert.Equal(first, h[0], 3);
            Assert.Equal(second, h[1], 3);
            // On the open line the far end h[11] stays at 1. On the loop, h[11] neighbours h[0]
            // through the closing point, so it drops too.
            Assert.Equal(last, h[11], 3);
        }

        [Theory]
        [InlineData(1, 0.2f, 0f, 0.5f, false, 1f, 1.02f)]
        [InlineData(1, -0.2f, 0f, 0.5f, false, 0.976f, 0.939f)]
        [InlineData(0, 0.3f, 0.9f, 0.5f, true, 1.05f, 1.05f)]
        [InlineData(0, 0.3f, 1f, 1f, true, 1.05f, 1.05f)]
        public void EdgesSoftenAndHoldTheWaveLimit(int index, float force, float top, float bottom, bool limit, float h0, float h1)
        {
            // The same push at the mirrored column gives the same heights at the other end.
            Application.isPlaying = true;
            // Runs once from each end: index 1 on the left mirrors index 10 on the right.
            foreach (bool right in new[] { false, true })
            {
                SplineWater water = WaterScenes.CreateWater("Water", Origin(), false, Level, 5);
                water.forceOnEdgesTop = top;
                water.forceOnEdgesBottom = bottom;
                water.waveLimitTop = limit;
                water.waveLimitDistance = 0.05f;
                // From the data: with top 0, an upward push leaves the edge column at 1 while its
                // neighbour rises. With bottom 0.5, a downward push still lowers the edge. With
                // waveLimitTop on and distance 0.05, heights stop at 1.05.
                water.SimulateWaveAtIndex(right ? 11 - index : index, force);
                WaterScenes.Steps(water, 1);

                float[] h = WaterScenes.Heights(water);
                Assert.Equal(h0, h[right ? 11 : 0], 3);
                Assert.Equal(h1, h[right ? 10 : 1], 3);
            }
        }

        [Fact]
        public void BodyEnteringSplashesFloatsAndLeaves()
        {
            Application.isPlaying = true;
            Vector3 origin = Origin();
            SplineWater lake = Lake(origin);
            WaterTestPanel panel = new GameObject("Panel").AddComponent<WaterTestPanel>();
            lake.SetTestPanel(panel);
            List<float> forces = new List<float>();
            lake.onEnterEvent.AddListener(forces.Add);
            lake.onExitEvent.AddListener(forces.Add);
            // Placed 0.1 below the surface at x 2, falling at 5 units per second.
            Rigidbody2D stone = WaterScenes.CreateBody("Stone", origin + new Vector3(2, -0.1f), new Vector2(0, -5));

            WaterScenes.Enter(lake, stone);
            // The force is 5 / 20 = 0.25, reported on enter as -0.25.
            Assert.Equal(new[] { -0.25f }, forces);
            // Entering keeps 0.6 of the velocity: -5 becomes -3.
            Assert.Equal(new Vector2(0, -3), stone.velocity);
            Assert.Equal(0.25f, panel.lastForceRaw);
            Assert.True(lake.transform.Find("Triggers").gameObject.activeSelf);

            WaterScenes.Steps(lake, 1);
            float[] h = WaterScenes.Heights(lake);
            // One step lowers the two columns around the splash to 0.911 and slows the stone
            // further.
            Assert.Equal(0.911f, h[3], 3);
            Assert.Equal(0.911f, h[4], 3);
            Assert.Equal(-2.711f, stone.velocity.y, 3);

            stone.velocity = new Vector2(0, 4);
            WaterScenes.Exit(lake, stone);
            // On exit the force is 4 / 20 = 0.2, reported positive, and 0.9 of the velocity is
            // kept, so 4 becomes 3.6.
            Assert.Equal(new[] { -0.25f, 0.2f }, forces);
            Assert.Equal(3.6f, stone.velocity.y, 4);
            // The triggers switch off again once the body has left.
            Assert.False(lake.transform.Find("Triggers").gameObject.activeSelf);
        }

        [Fact]
        public void BodyOnTheLastSegmentSplashes()
        {
            Application.isPlaying = true;
            Vector3 origin = Origin();
            SplineWater lake = Lake(origin);
            List<float> forces = new List<float>();
            lake.onEnterEvent.AddListener(forces.Add);

            // x 3.9 lies on the lake's last segment, which still splashes like the others.
            WaterScenes.Enter(lake, WaterScenes.CreateBody("Pebble", origin + new Vector3(3.9f, -0.1f), new Vector2(0, -5)));
            Assert.Equal(new[] { -0.25f }, forces);
        }

        [Theory]
        [InlineData(0.1f, 0f, 1000f, 1f, 1f, float.NaN, -1f, false, true)]
        [InlineData(0f, 0f, 0.2f, 1f, 10f, -0.2f, 0.2f, true, false)]
        [InlineData(0f, 0.4f, 1000f, 1f, 5f, -0.4f, 0.4f, true, false)]
        [InlineData(0f, 0f, 1000f, -1f, 5f, 0.25f, 0.25f, false, false)]
        [InlineData(0f, 0f, 1000f, 2f, 5f, -0.5f, 0.5f, false, false)]
        public void ForceRulesOnEnterAndExit(float threshold, float low, float high, float multiplier, float speed, float enterForce, float afterClamp, bool clamped, bool ignored)
        {
            Application.isPlaying = true;
            Vector3 origin = Origin();
            SplineWater lake = Lake(origin);
            lake.forceThreshold = threshold;
            lake.forceClampLow = low;
            lake.forceClampHigh = high;
            lake.forceMultiplier = multiplier;
            WaterTestPanel panel = new GameObject("Panel").AddComponent<WaterTestPanel>();
            lake.SetTestPanel(panel);
            List<float> enter = new List<float>();
            List<float> exit = new List<float>();
            lake.onEnterEvent.AddListener(enter.Add);
            lake.onExitEvent.AddListener(exit.Add);
            Rigidbody2D stone = WaterScenes.CreateBody("Stone", origin + new Vector3(2, -0.1f), new Vector2(0, -speed));

            WaterScenes.Enter(lake, stone);
            // The force is speed / 20 × multiplier. Below the threshold it is ignored: no event
            // fires, the velocity is untouched and lastForceAfterClamp reads -1. Otherwise it is
            // clamped into low..high, so 0.5 becomes 0.2 and 0.25 becomes 0.4. A multiplier of -1
            // flips the sign of the reported force.
            Assert.Equal(float.IsNaN(enterForce) ? new float[0] : new[] { enterForce }, enter);
            Assert.Equal(speed * (ignored ? 1f : 0.6f), -stone.velocity.y, 4);
            Assert.Equal(speed / 20 * multiplier, panel.lastForceAfterMultiplier, 5);
            // The exit repeats the same panel values because it is computed from the same speed.
            Assert.Equal((afterClamp, clamped, ignored), (panel.lastForceAfterClamp, panel.lastForceClamped, panel.lastForceIgnored));

            stone.velocity = new Vector2(0, speed);
            WaterScenes.Exit(lake, stone);
            Assert.Equal(float.IsNaN(enterForce) ? new float[0] : new[] { -enterForce }, exit);
            Assert.Equal(speed * (ignored ? 1f : 0.9f), stone.velocity.y, 4);
            Assert.Equal((afterClamp, clamped, ignored), (panel.lastForceAfterClamp, panel.lastForceClamped, panel.lastForceIgnored));
        }

        [Theory]
        [InlineData(SplineWater.ForceDirection.Gravity, 0f, 0.215f)]
        [InlineData(SplineWater.ForceDirection.NormalToSpline, -0.005f, 0.214f)]
        public void FloatingForceFollowsItsDirection(SplineWater.ForceDirection direction, float vx, float vy)
        {
            Application.isPlaying = true;
            Vector3 origin = Origin();
            SplineWater slope = WaterScenes.CreateWater("Slope", origin, false, Slope, 4);
            slope.forceDirection = direction;
            // The unit normal of the (4, 1) slope. The stone starts 0.3 below the surface point
            // (2, 0.5) along it.
            Vector3 normal = new Vector3(-1, 4).normalized;
            Rigidbody2D stone = WaterScenes.CreateBody("Stone", origin + new Vector3(2, 0.5f) - normal * 0.3f, Vector2.zero);
            slope.onEnter = false;

            WaterScenes.Enter(slope, stone);
            WaterScenes.Steps(slope, 1);
            // Gravity pushes straight up. NormalToSpline adds a small negative x, toward the side
            // the normal leans.
            Assert.Equal(vx, stone.velocity.x, 3);
            Assert.Equal(vy, stone.velocity.y, 3);
        }

        [Fact]
        public void BodyAboveTheSurfaceIsOnlySlowed()
        {
            Application.isPlaying = true;
            Vector3 origin = Origin();
            SplineWater lake = Lake(origin);
            // 0.1 above the surface, moving sideways.
            Rigidbody2D leaf = WaterScenes.CreateBody("Leaf", origin + new Vector3(1, 0.1f), new Vector2(1, 0));

            WaterScenes.Enter(lake, leaf);
            WaterScenes.Steps(lake, 2);
            // Each step keeps 0.98 of the velocity, giving 1 × 0.98 × 0.98 after two steps. No
            // upward force appears, since y stays 0.
            Assert.Equal(0.6f * 0.98f * 0.98f, leaf.velocity.x, 5);
            Assert.Equal(0f, leaf.velocity.y);
        }
    }
}
