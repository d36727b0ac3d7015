using System;
using Tordavan;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// SplineTexture scenes, set up as a user does in the inspector: a straight two-point line
    /// drawn as one tiled sprite and a curve drawn as a mesh strip, each with begin and end
    /// sprites. Each prints what was made: names, positions, rotations, scales, sizes and meshes.
    /// </summary>
    public static class TextureScenes
    {
        /// <summary>
        /// Along (0.6, 0.8), 10 units long, its middle at (3, 4).
        /// </summary>
        public static readonly Vector3[] Straight = { new Vector3(0, 0), new Vector3(6, 8) };

        /// <summary>
        /// A hill from (0, 0) over (4, 2) to (8, 0), its handles level at the top.
        /// </summary>
        public static readonly Vector3[] Hill = { new Vector3(0, 0), new Vector3(4, 2), new Vector3(8, 0) };
        public static readonly Vector3[] HillHandles =
        {
            Vector3.zero, new Vector3(1, 1), new Vector3(-2, 0), new Vector3(2, 0), new Vector3(-1, 1), Vector3.zero,
        };

        public static void Run()
        {
            Print("SplineTexture on a straight line, HORIZONTAL, NONE, scale 2, SIMPLE ends", StraightLine());
            Print("SplineTexture on a hill, 4 steps a curve, HORIZONTAL, NONE, ADVANCED ends, tint, layer 8", Curve());
        }

        /// <summary>
        /// A SplineTexture added to a new object, its spline set as the spline editor does, which
        /// refreshes the spline; the next Update rebuilds the texture.
        /// </summary>
        public static SplineTexture Create(string name, int stepsPerCurve, Vector3[] positions, Vector3[] handles, Action<SplineTexture> setUp)
        {
            GameObject obj = new GameObject(name);
            SplineTexture texture = obj.AddComponent<SplineTexture>();
            texture.material = new Material(Shader.Find("Sprites/Default"));
            texture.material.name = "Rail material";
            setUp(texture);
            Host.SetPoints(obj, false, stepsPerCurve, positions, handles).Refresh();
            Host.Update(obj);
            return texture;
        }

        /// <summary>
        /// Job 8, the sprite path: a 1 x 0.5 rail at scale 2 on the straight line, 0.5 x 0.5
        /// caps pushed half their size out of each end, SIMPLE control, its own sorting layers.
        /// </summary>
        public static SplineTexture StraightLine()
        {
            return Create("Straight rail", 1, Straight, null, t =>
            {
                t.scale = 2;
                t.textureBase.sprite = Host.BlankSprite("rail", 100, 50);
                t.textureBase.stretchValue = 0.3f;
                t.assetBegin.sprite = Host.BlankSprite("begin cap", 50, 50);
                t.assetBegin.offset = new Vector3(-0.5f, 0, 0);
                t.assetBegin.rotationAngle = 30;
                t.assetEnd.sprite = Host.BlankSprite("end cap", 50, 50);
                t.assetEnd.offset = new Vector3(0.5f, 0, 0);
                t.sortingLayerIDSpline = SortingLayer.NameToID("Rails");
                t.sortingLayerIDBegin = SortingLayer.NameToID("Caps");
                t.sortingLayerIDEnd = SortingLayer.NameToID("Caps");
                t.orderInLayerSpline = 3;
                t.additionalOrderInLayer = 10;
            });
        }

        /// <summary>
        /// Job 8, the mesh path: a 1 x 0.5 rail on the hill, a 1 x 1 begin sprite at scale 0.5
        /// turned by 90 and an end sprite at scale (1, 2) lifted by half its height, ADVANCED
        /// control, a tint and the object's layer 8.
        /// </summary>
        public static SplineTexture Curve()
        {
            return Create("Hill rail", 4, Hill, HillHandles, t =>
            {
                t.gameObject.layer = 8;
                t.controlMode = SplineTexture.ControlMode.ADVANCED;
                t.textureBase.sprite = Host.BlankSprite("rail", 100, 50, 100, TextureWrapMode.Repeat);
                t.assetBegin.sprite = Host.BlankSprite("begin post", 100, 100);
                t.assetBegin.scale = new Vector3(0.5f, 0.5f, 1);
                t.assetBegin.rotationAngle = 90;
                t.assetEnd.sprite = Host.BlankSprite("end post", 100, 100);
                t.assetEnd.scale = new Vector3(1, 2, 1);
                t.assetEnd.offset = new Vector3(0, 0.5f, 0);
                t.useTint = true;
                t.tint = new Color(1, 0.5f, 0.5f, 1);
            });
        }

        public static void Print(string title, SplineTexture texture)
        {
            GameObject root = texture.gameObject;
            Console.WriteLine("== " + title);
            Console.WriteLine("spline: " + texture.spline.GetAllStepPoints().Count + " step points, length " + Host.F(texture.spline.Length) + ", material " + texture.material.name);
            Host.Print(root);
            for (int i = 0; i < root.transform.childCount; i++)
                Console.Write(Describe(root.transform.GetChild(i).gameObject));
            Console.WriteLine();
        }

        /// <summary>
        /// Where a created piece stands and how it is drawn.
        /// </summary>
        public static string Describe(GameObject obj)
        {
            Transform t = obj.transform;
            string text = "  " + obj.name + ": position " + Host.F(t.position) + ", rotation " + Host.F(t.eulerAngles.z) + ", scale " + Host.F(t.localScale) + ", layer " + obj.layer;
            Renderer r = obj.GetComponent<Renderer>();
            if (r != null)
                text += ", sorting " + SortingLayer.IDToName(r.sortingLayerID) + " " + r.sortingOrder;
            SpriteRenderer sr = r as SpriteRenderer;
            if (sr != null)
                text += ", " + sr.drawMode + " " + sr.tileMode + " size " + Host.F(sr.size) + ", color " + sr.color;
            text += "\n";
            MeshFilter mf = obj.GetComponent<MeshFilter>();
            if (mf != null)
            {
                Vector3[] vertices = mf.sharedMesh.vertices;
                Vector2[] uv = mf.sharedMesh.uv;
                Material m = r.sharedMaterial;
                text += "    " + vertices.Length + " vertices, " + mf.sharedMesh.triangles.Length / 3 + " triangles, material " + m.name + " texture scale " + Host.F(m.mainTextureScale) + " color " + m.GetColor("_Color") + "\n";
                int n = vertices.Length / 2;
                for (int i = 0; i < n; i++)
                    text += "    " + i + ": " + Host.F(vertices[i]) + " uv " + Host.F(uv[i]) + "   " + (i + n) + ": " + Host.F(vertices[i + n]) + " uv " + Host.F(uv[i + n]) + "   width " + Host.F((vertices[i] - vertices[i + n]).magnitude) + "\n";
            }
            return text;
        }
    }
}
