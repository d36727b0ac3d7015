using System;
using System.Collections.Generic;
using Tordavan;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// SplineWater scenes: the water it builds, its waves in play mode and the bodies that fall in.
    /// Each water sits far from the other scenes, so its triggers overlap only its own bodies.
    /// </summary>
    public static class WaterScenes
    {
        public static readonly Vector3[] Level = { new Vector3(0, 0), new Vector3(2.3f, 0) };
        public static readonly Vector3[] Basin = { new Vector3(0, 1), new Vector3(1, 0), new Vector3(2, 1) };
        public static readonly Vector3[] Pool = { new Vector3(0, 0), new Vector3(2, 0), new Vector3(2, 1), new Vector3(0, 1) };
        public static readonly Vector3[] Lake = { new Vector3(0, 0), new Vector3(4, 0) };
        public static readonly Vector3[] Slope = { new Vector3(0, 0), new Vector3(4, 1) };

        public static void Run()
        {
            BuildScenes();
            WaveScenes();
            BodyScenes();
        }

        /// <summary>
        /// A water as the inspector sets it up: the spline, the component, a Sprites/Default
        /// material with a repeating blank sprite and an edge material; the spline refresh and the
        /// next Update then rebuild it with those fields.
        /// </summary>
        public static SplineWater CreateWater(string name, Vector3 origin, bool loop, Vector3[] positions, int pointsPerUnit)
        {
            GameObject obj = new GameObject(name);
            obj.transform.position = origin;
            Host.SetPoints(obj, loop, 1, positions);
            SplineWater water = obj.AddComponent<SplineWater>();
            water.pointsPerUnit = pointsPerUnit;
            water.material = new Material(Shader.Find("Sprites/Default"));
            water.textureInfo.sprite = Host.BlankSprite("water", 100, 100, 100, TextureWrapMode.Repeat);
            water.edgeMaterial = new Material(Shader.Find("Sprites/Default"));
            Rebuild(water);
            return water;
        }

        /// <summary>
        /// What a change in the inspector leads to: the spline refreshes and the next Update rebuilds.
        /// </summary>
        public static void Rebuild(SplineWater water)
        {
            water.spline.Refresh();
            Host.Update(water.gameObject);
        }

        /// <summary>
        /// A falling body: a Rigidbody2D with its velocity and a square PolygonCollider2D of the
        /// given half size, at a world position.
        /// </summary>
        public static Rigidbody2D CreateBody(string name, Vector3 position, Vector2 velocity, float halfSize = 0.2f)
        {
            GameObject obj = new GameObject(name);
            obj.transform.position = position;
            PolygonCollider2D collider = obj.AddComponent<PolygonCollider2D>();
            collider.points = new[] { new Vector2(-halfSize, -halfSize), new Vector2(halfSize, -halfSize), new Vector2(halfSize, halfSize), new Vector2(-halfSize, halfSize) };
            Rigidbody2D body = obj.AddComponent<Rigidbody2D>();
            body.velocity = velocity;
            return body;
        }

        /// <summary>
        /// A water with a test panel and listeners that print the enter and exit forces.
        /// </summary>
        public static WaterTestPanel Watch(SplineWater water)
        {
            WaterTestPanel panel = new GameObject("Test panel").AddComponent<WaterTestPanel>();
            water.SetTestPanel(panel);
            water.onEnterEvent.AddListener(f => Console.WriteLine("  onEnterEvent " + Host.F(f)));
            water.onExitEvent.AddListener(f => Console.WriteLine("  onExitEvent " + Host.F(f)));
            return panel;
        }

        public static void Enter(SplineWater water, Rigidbody2D body)
        {
            water.gameObject.SendMessage("OnTriggerEnter2D", body.GetComponent<Collider2D>());
        }

        public static void Exit(SplineWater water, Rigidbody2D body)
        {
            water.gameObject.SendMessage("OnTriggerExit2D", body.GetComponent<Collider2D>());
        }

        public static void Steps(SplineWater water, int count)
        {
            for (int i = 0; i < count; i++)
                water.gameObject.SendMessage("FixedUpdate");
        }

        /// <summary>
        /// Each column's height: the distance from its bottom vertex to its surface vertex.
        /// </summary>
        public static float[] Heights(SplineWater water)
        {
            Vector3[] v = water.GetMesh().vertices;
            int n = v.Length / 2;
            float[] h = new float[n];
            for (int i = 0; i < n; i++)
                h[i] = (v[i] - v[i + n]).magnitude;
            return h;
        }

        static void BuildScenes()
        {
            SplineWater level = CreateWater("Level water", new Vector3(100, -20), false, Level, 5);
            Program.Scene("SplineWater on a level line 2.3 long, 5 per unit, depth 1", level.gameObject);
            Console.WriteLine("length " + Host.F(level.spline.Length) + ", " + level.pointsPerUnit + " per unit: " + level.points.Count + " columns (local top, bottom, uv top, uv bottom)");
            PrintColumns(level);
            Transform meshObject = level.transform.Find("Mesh");
            Material copy = meshObject.GetComponent<MeshRenderer>().sharedMaterial;
            Console.WriteLine("material copy " + (copy != level.material) + ", texture " + copy.mainTexture.name + ", scale " + Host.F(copy.mainTextureScale));
            LineRenderer line = meshObject.GetComponent<LineRenderer>();
            Console.WriteLine("line " + line.positionCount + " positions, loop " + line.loop + ", first " + Host.F((Vector2)line.GetPosition(0)) + " last " + Host.F((Vector2)line.GetPosition(line.positionCount - 1)));
            PolygonCollider2D poly = level.GetComponent<PolygonCollider2D>();
            Console.WriteLine("collider trigger " + poly.isTrigger + ": " + Points(poly.points));
            Transform triggers = level.transform.Find("Triggers");
            Console.WriteLine("Triggers active " + triggers.gameObject.activeSelf + ", " + triggers.childCount + " triggers, Trigger 0 trigger " + triggers.GetChild(0).GetComponent<Collider2D>().isTrigger + ": " + Points(triggers.GetChild(0).GetComponent<PolygonCollider2D>().points));
            Console.WriteLine();

            SplineWater curve = CreateWater("Basin Curve", new Vector3(110, -20), false, Basin, 2);
            SplineWater vertical = CreateWater("Basin Vertical", new Vector3(120, -20), false, Basin, 2);
            vertical.meshSegmentType = SplineWater.MeshSegmentType.Vertical;
            vertical.textureInfo.rotation = MaterialTextureInfo.RotationMode.LEFT;
            Rebuild(vertical);
            Console.WriteLine("== SplineWater on a V basin, 2 per unit: Curve (bottom along the normals)");
            PrintColumns(curve);
            Console.WriteLine("== The same basin, Vertical (bottom straight down), uvs rotated LEFT");
            PrintColumns(vertical);
            Console.WriteLine();

            level.edgeSize = 50;
            level.mass = 0;
            level.waveLimitDistance = -2;
            level.damping = 0.01f;
            level.spline.points[1].position = new Vector3(3, 0);
            Rebuild(level);
            Console.WriteLine("== The level water after its end moved to (3, 0), limits set out of range");
            Console.WriteLine("children: " + Children(level.transform) + "; " + level.transform.Find("Triggers").childCount + " triggers, " + level.points.Count + " columns, last " + Host.F((Vector2)level.points[level.points.Count - 1]));
            Console.WriteLine("edgeSize 50 -> " + level.edgeSize + ", mass 0 -> " + Host.F(level.mass) + ", waveLimitDistance -2 -> " + Host.F(level.waveLimitDistance) + ", damping 0.01 -> " + Host.F(level.damping) + " (springconstant " + Host.F(level.springconstant) + ")");
            Console.WriteLine();
        }

        static void WaveScenes()
        {
            SplineWater water = CreateWater("Wave water", new Vector3(100, -40), false, Level, 5);
            Console.WriteLine("== Waves on the level water (12 columns, heights per column after the steps)");
            water.SimulateWaveAtIndex(5, -0.1f);
            Application.isPlaying = true;
            Steps(water, 1);
            Console.WriteLine("SimulateWaveAtIndex(5, -0.1) in edit mode, then 1 step: " + HeightText(water));
            water.SimulateWaveAtIndex(5, -0.1f);
            Steps(water, 1);
            Console.WriteLine("SimulateWaveAtIndex(5, -0.1), 1 step: " + HeightText(water));
            Console.WriteLine("  line position 5 " + Host.F((Vector2)water.transform.Find("Mesh").GetComponent<LineRenderer>().GetPosition(5)) + ", mesh top 5 " + Host.F((Vector2)water.GetMesh().vertices[5]));
            Steps(water, 9);
            Console.WriteLine("10 steps: " + HeightText(water));
            Steps(water, 400);
            Console.WriteLine("410 steps: " + HeightText(water));

            Wave(water, "SimulateWaveAreaAtIndex(2, -0.3, 3)", w => w.SimulateWaveAreaAtIndex(2, -0.3f, 3));
            Wave(water, "SimulateWaveAreaAtIndex(10, -0.3, 3)", w => w.SimulateWaveAreaAtIndex(10, -0.3f, 3));
            UnityEngine.Random.InitState(7);
            Wave(water, "SimulateWaveAtRandomPos(-0.1), seed 7", w => w.SimulateWaveAtRandomPos(-0.1f));
            UnityEngine.Random.InitState(7);
            Wave(water, "SimulateWaveAtRandomPosArea(-0.3, 3), seed 7", w => w.SimulateWaveAtRandomPosArea(-0.3f, 3));

            water.forceOnEdgesTop = 0;
            water.forceOnEdgesBottom = 0.5f;
            Wave(water, "edges: top 0, bottom 0.5, SimulateWaveAtIndex(1, 0.2)", w => w.SimulateWaveAtIndex(1, 0.2f));
            Wave(water, "edges: top 0, bottom 0.5, SimulateWaveAtIndex(1, -0.2)", w => w.SimulateWaveAtIndex(1, -0.2f));
            water.forceOnEdgesTop = 0.9f;
            water.waveLimitTop = true;
            water.waveLimitDistance = 0.05f;
            Wave(water, "edges: top 0.9, limit 0.05, SimulateWaveAtIndex(0, 0.3)", w => w.SimulateWaveAtIndex(0, 0.3f));

            SplineWater pool = CreateWater("Pool", new Vector3(100, -60), true, Pool, 2);
            Console.WriteLine("== Waves on a looped pool 2 x 1, 2 per unit: " + pool.points.Count + " points, last " + Host.F((Vector2)pool.points[pool.points.Count - 1]));
            Wave(pool, "SimulateWaveAtIndex(0, -0.1)", w => w.SimulateWaveAtIndex(0, -0.1f));
            Wave(pool, "SimulateWaveAreaAtIndex(10, -0.3, 3)", w => w.SimulateWaveAreaAtIndex(10, -0.3f, 3));
            Application.isPlaying = false;
            Console.WriteLine();
        }

        /// <summary>
        /// A wave on a water rebuilt at rest, then one step.
        /// </summary>
        static void Wave(SplineWater water, string title, Action<SplineWater> push)
        {
            Rebuild(water);
            push(water);
            Steps(water, 1);
            Console.WriteLine(title + ", 1 step: " + HeightText(water));
        }

        static void BodyScenes()
        {
            Application.isPlaying = true;
            SplineWater lake = CreateWater("Lake", new Vector3(100, -80), false, Lake, 2);
            WaterTestPanel panel = Watch(lake);
            Transform triggers = lake.transform.Find("Triggers");
            Console.WriteLine("== A stone falls into the lake (4 long, depth 1, " + lake.points.Count + " columns) at x 2, y -0.1, speed 5");
            Rigidbody2D stone = CreateBody("Stone", new Vector3(102, -80.1f), new Vector2(0, -5));
            Enter(lake, stone);
            Console.WriteLine("  " + PanelText(panel) + "; stone velocity " + Host.F(stone.velocity) + ", triggers active " + triggers.gameObject.activeSelf);
            for (int i = 1; i <= 3; i++)
            {
                Steps(lake, 1);
                Console.WriteLine("  step " + i + ": " + HeightText(lake) + "; stone velocity " + Host.F(stone.velocity));
            }
            stone.velocity = new Vector2(0, 4);
            Exit(lake, stone);
            Console.WriteLine("  leaves at speed 4: " + PanelText(panel) + "; stone velocity " + Host.F(stone.velocity) + ", triggers active " + triggers.gameObject.activeSelf);
            Steps(lake, 1);
            Console.WriteLine("  step 4: " + HeightText(lake));

            Rigidbody2D pebble = CreateBody("Pebble", new Vector3(103.9f, -80.1f), new Vector2(0, -5));
            Console.WriteLine("== A pebble falls in at the lake's end, x 3.9");
            Enter(lake, pebble);
            Steps(lake, 1);
            Console.WriteLine("  step: " + HeightText(lake));
            Exit(lake, pebble);

            Rigidbody2D leaf = CreateBody("Leaf", new Vector3(101, -79.9f), new Vector2(1, 0));
            Console.WriteLine("== A leaf drifts in on the surface, x 1, y 0.1, speed 1 (stayOnEdge)");
            Enter(lake, leaf);
            Steps(lake, 2);
            Console.WriteLine("  2 steps: leaf velocity " + Host.F(leaf.velocity));
            Exit(lake, leaf);

            Console.WriteLine("== Force rules: a stone at x 2 enters and leaves at the same speed");
            Rules(new Vector3(100, -100), "threshold 0.1, speed 1", 0.1f, 1000, 1, 1);
            Rules(new Vector3(100, -110), "clamp high 0.2, speed 10", 0, 0.2f, 1, 10);
            Rules(new Vector3(100, -120), "clamp low 0.4, speed 5", 0, 1000, 1, 5, 0.4f);
            Rules(new Vector3(100, -130), "multiplier -1, speed 5", 0, 1000, -1, 5);
            Rules(new Vector3(100, -140), "multiplier 2, speed 5", 0, 1000, 2, 5);

            Console.WriteLine("== Floating on a slope from (0, 0) to (4, 1): a stone at rest 0.3 under the surface at x 2");
            Floating(new Vector3(100, -160), SplineWater.ForceDirection.Gravity);
            Floating(new Vector3(100, -170), SplineWater.ForceDirection.NormalToSpline);
            Application.isPlaying = false;
            Console.WriteLine();
        }

        static void Rules(Vector3 origin, string title, float threshold, float high, float multiplier, float speed, float low = 0)
        {
            SplineWater lake = CreateWater("Lake " + title, origin, false, Lake, 2);
            lake.forceThreshold = threshold;
            lake.forceClampLow = low;
            lake.forceClampHigh = high;
            lake.forceMultiplier = multiplier;
            Console.WriteLine(title + ":");
            WaterTestPanel panel = Watch(lake);
            Rigidbody2D stone = CreateBody("Stone", origin + new Vector3(2, -0.1f), new Vector2(0, -speed));
            Enter(lake, stone);
            Console.WriteLine("  enter: " + PanelText(panel) + "; velocity " + Host.F(stone.velocity));
            Steps(lake, 1);
            Console.WriteLine("  step: " + HeightText(lake));
            stone.velocity = new Vector2(0, speed);
            Exit(lake, stone);
            Console.WriteLine("  exit: " + PanelText(panel) + "; velocity " + Host.F(stone.velocity));
        }

        static void Floating(Vector3 origin, SplineWater.ForceDirection direction)
        {
            SplineWater slope = CreateWater("Slope " + direction, origin, false, Slope, 2);
            slope.forceDirection = direction;
            Vector2 normal = new Vector2(-1, 4).normalized;
            Rigidbody2D stone = CreateBody("Stone", origin + new Vector3(2, 0.5f) - (Vector3)(normal * 0.3f), Vector2.zero);
            slope.onEnter = false;
            Enter(slope, stone);
            Steps(slope, 1);
            Console.WriteLine("  " + direction + ", 1 step: velocity " + Host.F(stone.velocity));
            Steps(slope, 1);
            Console.WriteLine("  " + direction + ", 2 steps: velocity " + Host.F(stone.velocity));
            Exit(slope, stone);
        }

        static void PrintColumns(SplineWater water)
        {
            Vector3[] v = water.GetMesh().vertices;
            Vector2[] uv = water.GetMesh().uv;
            int n = v.Length / 2;
            for (int i = 0; i < n; i++)
                Console.WriteLine("  " + i + ": " + Host.F((Vector2)v[i]) + " " + Host.F((Vector2)v[i + n]) + "  uv " + Host.F(uv[i]) + " " + Host.F(uv[i + n]));
        }

        static string HeightText(SplineWater water)
        {
            List<string> parts = new List<string>();
            foreach (float h in Heights(water))
                parts.Add(Host.F(h));
            return string.Join(" ", parts);
        }

        static string PanelText(WaterTestPanel panel)
        {
            return "panel raw " + Host.F(panel.lastForceRaw) + ", after multiplier " + Host.F(panel.lastForceAfterMultiplier) + ", ignored " + panel.lastForceIgnored + ", after clamp " + Host.F(panel.lastForceAfterClamp) + ", clamped " + panel.lastForceClamped;
        }

        static string Children(Transform t)
        {
            List<string> names = new List<string>();
            for (int i = 0; i < t.childCount; i++)
                names.Add(t.GetChild(i).name);
            return string.Join(", ", names);
        }

        static string Points(Vector2[] points)
        {
            List<string> parts = new List<string>();
            foreach (Vector2 p in points)
                parts.Add(Host.F(p));
            return string.Join(" ", parts);
        }
    }
}
