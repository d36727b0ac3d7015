using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Tordavan;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The host's part that the editor and the engine play in Unity: blank placeholder art, spline
    /// set-up, the update loop and a printout of what the components made.
    /// </summary>
    public static class Host
    {
        /// <summary>
        /// Missing art is a blank placeholder: a texture of the given size and a sprite over all
        /// of it, its pivot at the centre.
        /// </summary>
        public static Sprite BlankSprite(string name, int width = 100, int height = 100, float pixelsPerUnit = 100, TextureWrapMode wrapMode = TextureWrapMode.Clamp)
        {
            Texture2D texture = new Texture2D(width, height);
            texture.name = name;
            texture.wrapMode = wrapMode;
            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f), pixelsPerUnit);
            sprite.name = name;
            return sprite;
        }

        /// <summary>
        /// Sets the control points the way the inspector does, handles given in pairs (in, out)
        /// relative to each point; no handles gives straight lines.
        /// </summary>
        public static BezierSpline SetPoints(GameObject obj, bool loop, int stepsPerCurve, Vector3[] positions, Vector3[] handles = null)
        {
            BezierSpline spline = obj.GetComponent<BezierSpline>();
            if (spline == null)
                spline = obj.AddComponent<BezierSpline>();

            spline.loop = loop;
            spline.stepsPerCurve = stepsPerCurve;
            spline.points = new List<BezierPoint>();
            for (int i = 0; i < positions.Length; i++)
            {
                BezierPoint p = new BezierPoint();
                p.position = positions[i];
                if (handles != null)
                {
                    p.handleIn = handles[i * 2];
                    p.handleOut = handles[i * 2 + 1];
                }
                spline.points.Add(p);
            }
            return spline;
        }

        /// <summary>
        /// One frame of the engine: Update on every behaviour of the object and its children.
        /// </summary>
        public static void Update(GameObject root)
        {
            foreach (Transform t in root.GetComponentsInChildren<Transform>())
                t.gameObject.SendMessage("Update");
        }

        /// <summary>
        /// Numbers as the scenes print them: at most three decimals.
        /// </summary>
        public static string F(float f)
        {
            return f.ToString("0.###", CultureInfo.InvariantCulture);
        }

        public static string F(Vector2 v)
        {
            return "(" + F(v.x) + ", " + F(v.y) + ")";
        }

        public static string F(Vector3 v)
        {
            return "(" + F(v.x) + ", " + F(v.y) + ", " + F(v.z) + ")";
        }

        public static void Print(GameObject obj)
        {
            Console.Write(Describe(obj));
        }

        public static string Describe(GameObject obj)
        {
            StringBuilder sb = new StringBuilder();
            Describe(obj.transform, 0, sb);
            return sb.ToString();
        }

        static void Describe(Transform t, int depth, StringBuilder sb)
        {
            sb.Append(new string(' ', depth * 2)).Append(t.name);
            List<string> parts = new List<string>();
            foreach (Component c in t.GetComponents<Component>())
            {
                if (c is Transform)
                    continue;
                string part = c.GetType().Name;
                MeshFilter filter = c as MeshFilter;
                if (filter != null && filter.sharedMesh != null)
                    part += " " + filter.sharedMesh.vertices.Length + " vertices " + filter.sharedMesh.triangles.Length / 3 + " triangles";
                EdgeCollider2D edge = c as EdgeCollider2D;
                if (edge != null)
                    part += " " + edge.points.Length + " points";
                PolygonCollider2D poly = c as PolygonCollider2D;
                if (poly != null)
                    part += " " + poly.points.Length + " points";
                parts.Add(part);
            }
            if (parts.Count > 0)
                sb.Append(" [").Append(string.Join(", ", parts)).Append(']');
            sb.Append('\n');
            for (int i = 0; i < t.childCount; i++)
                Describe(t.GetChild(i), depth + 1, sb);
        }
    }
}
