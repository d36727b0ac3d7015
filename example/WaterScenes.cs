using System;
using System.Collections.Generic;
using Tordavan;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// A SplineWater scene: the water it builds, then a stone that falls in, in play mode, and
    /// leaves. The water sits far from the other scenes, so its triggers overlap only its stone.
    /// </summary>
    public static class WaterScenes
    {
        public static readonly Vector3[] Lake = { new Vector3(0, 0), new Vector3(4, 0) };

        public static void Run()
        {
            Application.isPlaying = true;
            SplineWater lake = CreateWater("Lake", new Vector3(100, -80), false, Lake, 2);
            Program.Scene("SplineWater on a level line 4 long, 2 per unit, depth 1", lake.gameObject);
            Console.WriteLine(lake.points.Count + " columns (local top, bottom, uv top, uv bottom)");
            PrintColumns(lake);
            Console.WriteLine();

            WaterTestPanel panel = Watch(lake);
            Transform triggers = lake.transform.Find("Triggers");
            Console.WriteLine("== A stone falls into the lake at x 2, y -0.1, speed 5");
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
            Application.isPlaying = false;
            Console.WriteLine();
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
        /// A falling body: a Rigidbody2D with its velocity and a 0.4 x 0.4 PolygonCollider2D, at a
        /// world position.
        /// </summary>
        public static Rigidbody2D CreateBody(string name, Vector3 position, Vector2 velocity)
        {
            GameObject obj = new GameObject(name);
            obj.transform.position = position;
            PolygonCollider2D collider = obj.AddComponent<PolygonCollider2D>();
            collider.points = new[] { new Vector2(-0.2f, -0.2f), new Vector2(0.2f, -0.2f), new Vector2(0.2f, 0.2f), new Vector2(-0.2f, 0.2f) };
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
    }
}
