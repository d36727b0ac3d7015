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
            Program.Scene("Terrain2D on the 10 x 5 box", BoxTerrain().gameObject);
            Terrain2D curved = CurvedTerrain();
            Program.Scene("Terrain2D on a curved loop with corners: " + Segments(curved.arch), curved.gameObject);
            Terrain2D interior = InteriorTerrain();
            Program.Scene("Terrain2D, interior aspect: " + Segments(interior.arch), interior.gameObject);
            Terrain2D open = OpenTerrain(Terrain2D.SkirtType.BOTTOM);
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

        public static void SetCornerSprites(Terrain2DMaterial mat)
        {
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
        /// Job 1: the 10 x 5 box, exterior.
        /// </summary>
        public static Terrain2D BoxTerrain()
        {
            Terrain2D terrain = CreateTerrain("Box terrain", true, 1, Box, CreateMaterial("Rock"));
            terrain.Refresh(true);
            return terrain;
        }

        /// <summary>
        /// Job 1: a rounded 10 x 6 loop, eight steps a curve, with the eight corner sprites and
        /// some distortion.
        /// </summary>
        public static Terrain2D CurvedTerrain()
        {
            Vector3[] positions = { new Vector3(0, 0), new Vector3(10, 0), new Vector3(10, 6), new Vector3(0, 6) };
            Vector3[] handles =
            {
                new Vector3(-2, 0), new Vector3(2, 0), new Vector3(0, -2), new Vector3(0, 2),
                new Vector3(2, 0), new Vector3(-2, 0), new Vector3(0, 2), new Vector3(0, -2),
            };
            Terrain2DMaterial mat = CreateMaterial("Grass");
            SetCornerSprites(mat);
            Terrain2D terrain = CreateTerrain("Curved terrain", true, 8, positions, mat, handles);
            terrain.distortion = 0.3f;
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
        /// Job 3: an open line closed by a skirt.
        /// </summary>
        public static Terrain2D OpenTerrain(Terrain2D.SkirtType skirt, Vector3[] positions = null)
        {
            Terrain2D terrain = CreateTerrain("Open terrain", false, 1, positions ?? Hill, CreateMaterial("Hill"));
            terrain.skirtType = skirt;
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
