using Tordavan;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Terrain2D scenes, set up as a user does in the inspector.
    /// </summary>
    public static class TerrainScenes
    {
        public static readonly Vector3[] Box = { new Vector3(0, 0), new Vector3(10, 0), new Vector3(10, 5), new Vector3(0, 5) };

        /// <summary>
        /// A terrain material with blank sprites for ground, wall, ceiling and fill, a repeating
        /// fill texture, a Sprites/Default material and edge and polygon colliders.
        /// </summary>
        public static Terrain2DMaterial CreateMaterial(string name)
        {
            Terrain2DMaterial mat = ScriptableObject.CreateInstance<Terrain2DMaterial>();
            mat.name = name;
            mat.infoGround.sprite = Host.BlankSprite("ground", 100, 50);
            mat.infoWall.sprite = Host.BlankSprite("wall", 50, 100);
            mat.infoCeiling.sprite = Host.BlankSprite("ceiling", 100, 50);
            mat.infoFill.sprite = Host.BlankSprite("fill", 100, 100, 100, TextureWrapMode.Repeat);
            mat.fillType = Terrain2DMaterial.FillType.TEXTURE;
            mat.material = new Material(Shader.Find("Sprites/Default"));
            mat.settings.edgeCollider.enabled = true;
            mat.settings.polygonCollider.enabled = true;
            return mat;
        }

        public static Terrain2D CreateTerrain(string name, bool loop, int stepsPerCurve, Vector3[] positions, Terrain2DMaterial mat, Vector3[] handles = null)
        {
            GameObject obj = new GameObject(name);
            Terrain2D terrain = obj.AddComponent<Terrain2D>();
            Host.SetPoints(obj, loop, stepsPerCurve, positions, handles);
            Terrain2D.Terrain2DMaterialHolder holder = new Terrain2D.Terrain2DMaterialHolder();
            holder.terrainMaterial = mat;
            terrain.materialHolders.Add(holder);
            return terrain;
        }

        public static readonly Vector3[] Hill = { new Vector3(0, 0), new Vector3(5, 2), new Vector3(10, 0) };

        public static void Run()
        {
            Terrain2D box = BoxTerrain();
            Program.Scene("Terrain2D on the 10 x 5 box: " + Segments(box.arch), box.gameObject);
            Terrain2D interior = InteriorTerrain();
            Program.Scene("Terrain2D, interior aspect: " + Segments(interior.arch), interior.gameObject);
            Terrain2D open = OpenTerrain();
            Program.Scene("Terrain2D on an open spline, BOTTOM skirt: " + Segments(open.arch), open.gameObject);
            Program.Scene("SplineColliderCreator on the box, no architecture", ColliderCreator().gameObject);
        }

        public static string Segments(Terrain2DArchitecture arch)
        {
            string text = "";
            foreach (SplineSegmentInfo s in arch.GetSegmentsInfoAndMergeEnds())
                text += s.type + " " + s.begin + "-" + s.end + " ";
            return text.TrimEnd();
        }

        /// <summary>
        /// Job 1: the 10 x 5 box, exterior.
        /// </summary>
        public static Terrain2D BoxTerrain()
        {
            Terrain2D terrain = CreateTerrain("Box terrain", true, 1, Box, CreateMaterial("Rock"));
            terrain.Refresh(true);
            return terrain;
        }

        /// <summary>
        /// Job 2: the box as a cave, filled around with a margin of 2.
        /// </summary>
        public static Terrain2D InteriorTerrain()
        {
            Terrain2D terrain = CreateTerrain("Interior terrain", true, 1, Box, CreateMaterial("Cave"));
            terrain.arch.aspect = Terrain2DArchitecture.Aspect.INTERIOR;
            terrain.arch.exteriorMargin = 2;
            terrain.Refresh(true);
            return terrain;
        }

        /// <summary>
        /// Job 3: an open line closed by a BOTTOM skirt.
        /// </summary>
        public static Terrain2D OpenTerrain()
        {
            Terrain2D terrain = CreateTerrain("Open terrain", false, 1, Hill, CreateMaterial("Hill"));
            terrain.skirtType = Terrain2D.SkirtType.BOTTOM;
            terrain.Refresh(true);
            return terrain;
        }

        /// <summary>
        /// Job 5: colliders of a plain spline, built on the Update after the spline's Refresh.
        /// </summary>
        public static SplineColliderCreator ColliderCreator()
        {
            GameObject obj = new GameObject("Collider spline");
            Host.SetPoints(obj, true, 1, Box);
            SplineColliderCreator creator = obj.AddComponent<SplineColliderCreator>();
            creator.physicsSettings.edgeCollider.enabled = true;
            creator.physicsSettings.polygonCollider.enabled = true;
            obj.GetComponent<BezierSpline>().Refresh();
            Host.Update(obj);
            return creator;
        }
    }
}
