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

        /// <summary>
        /// Job 1: the 10 x 5 box, exterior.
        /// </summary>
        public static Terrain2D BoxTerrain()
        {
            Terrain2D terrain = CreateTerrain("Box terrain", true, 1, Box, CreateMaterial("Rock"));
            terrain.Refresh(true);
            return terrain;
        }
    }
}
