/*
 * Defines a ScriptableObject asset that holds the rendering settings for spline-based 2D terrain.
 * It stores texture info for each terrain type, corner sprites with their offsets and extra
 * rotations, and sorting-layer and z-depth values. Each public Get accessor on Terrain2DMaterial
 * first calls RefreshIfMissingData, which rebuilds the textureInfoByType dictionary from the four
 * info fields and the static infoEmpty whenever it holds fewer than five entries. Lookups by
 * TerrainType, or by corner type and side, are switches in nested serializable classes that fall
 * back to a fixed value when nothing matches. GetCornerType labels a path vertex as one of four
 * corners by comparing its coordinates with those of its neighbours, and MaterialAssetInfo bundles
 * a sprite or GameObject with placement and sorting values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace Tordavan
{

    /// <summary>
    /// Marker attribute with no data, usable only on fields; because it derives from
    /// PropertyAttribute, Unity can match it to a property drawer, and objectLayer below carries
    /// it.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Field, Inherited = true)]
    public class LayerAttribute : PropertyAttribute
    {
        public LayerAttribute()
        {

        }
    }
    public class Terrain2DMaterial : ScriptableObject
    {
        public float offset;
        /// <summary>
        /// Unity editor message; it rebuilds the lookup dictionary so a newly created or reset
        /// asset has all five entries.
        /// </summary>
        void Reset()
        {
            Refresh();
        }
        /// <summary>
        /// Static, so every Terrain2DMaterial shares it; Refresh stores it under the NONE key, and
        /// NONE lookups see null until something assigns it.
        /// </summary>
        public static MaterialTextureInfo infoEmpty = null;
        public enum RenderOrderType
        {
            LAYERS_2D,
            Z_DEPTH_3D,
        }
        [Header("Scale & Position")]
        public float scale = 1f;
        public bool cornersFollowsPath = false;
        public bool rotateTextures = false;

        [Header("Sprites Base")]
        [SerializeField] public Dictionary<TerrainType, MaterialTextureInfo> textureInfoByType = new Dictionary<TerrainType, MaterialTextureInfo> { };
        /// <summary>
        /// Built with the bool overload here, then reset again in the constructor before any
        /// accessor runs.
        /// </summary>
        [SerializeField] public MaterialTextureInfo infoGround = new MaterialTextureInfo(true);
        [SerializeField] public MaterialTextureInfo infoWall = new MaterialTextureInfo(true);
        [SerializeField] public MaterialTextureInfo infoCeiling = new MaterialTextureInfo(true);
        [SerializeField] public MaterialTextureInfo infoFill = new MaterialTextureInfo(true);

        [SerializeField] public Material material;

        //Corners

        [Header("Corners")]
        public bool useCorners = true;
        /// <summary>
        /// Holds a sprite, an offset and an extra rotation for each of the four corners on both the
        /// interior and exterior side; the three getters share the same side-then-corner switch.
        /// </summary>
        [System.Serializable]
        public class CornerSprites2
        {
            public enum CornerDisplayType
            {
                MESH_WITH_SHADER,
                SPRITE,
            }
            /// <summary>
            /// Refresh sets this back to SPRITE whenever it holds any other value, so
            /// MESH_WITH_SHADER stays only until the next Refresh.
            /// </summary>
            public CornerDisplayType cornerDisplayType = CornerDisplayType.SPRITE;
            [Header("Interior")]
            public Sprite interiorTopLeft;
            public Vector2 offsetITL = Vector2.zero;
            public int rotationITL;

            public Sprite interiorTopRight;
            public Vector2 offsetITR = Vector2.zero;
            public int rotationITR;

            public Sprite interiorBotLeft;
            public Vector2 offsetIBL = Vector2.zero;
            public int rotationIBL;

            public Sprite interiorBotRight;
            public Vector2 offsetIBR = Vector2.zero;
            public int rotationIBR;


            [Header("Exterior")]
            public Sprite exteriorTopLeft;
            public Vector2 offsetETL = Vector2.zero;
            public int rotationETL;

            public Sprite exteriorTopRight;
            public Vector2 offsetETR = Vector2.zero;
            public int rotationETR;

            public Sprite exteriorBotLeft;
            public Vector2 offsetEBL = Vector2.zero;
            public Sprite exteriorBotRight;
            public int rotationEBL;
            public Vector2 offsetEBR = Vector2.zero;
            public int rotationEBR;


            /// <summary>
            /// A side of None skips both inner switches, and a corner of None matches no inner case
            /// and breaks out; either way the result is null. Example: (TopRight, Exterior) gives
            /// exteriorTopRight.
            /// </summary>
            public Sprite GetCornerSprite(CornerType c, CornerSide side)
            {

                switch (side)
                {
                    case CornerSide.Interior:
                        switch (c)
                        {
                            case CornerType.TopLeft: return interiorTopLeft;
                            case CornerType.TopRight: return interiorTopRight;
                            case CornerType.BottomLeft: return interiorBotLeft;
                            case CornerType.BottomRight: return interiorBotRight;
                        }
                        break;
                    case CornerSide.Exterior:
                        switch (c)
                        {
                            case CornerType.TopLeft: return exteriorTopLeft;
                            case CornerType.TopRight: return exteriorTopRight;
                            case CornerType.BottomLeft: return exteriorBotLeft;
                            case CornerType.BottomRight: return exteriorBotRight;
                        }
                        break;
                }

                return null;
            }

            /// <summary>
            /// Same lookup as GetCornerSprite, but any unmatched side or corner gives Vector2.zero,
            /// so no offset is applied.
            /// </summary>
            public Vector2 GetCornerOffset(CornerType c, CornerSide side)
            {
                switch (side)
                {
                    case CornerSide.Interior:
                        switch (c)
                        {
                            case CornerType.TopLeft: return offsetITL;
                            case CornerType.TopRight: return offsetITR;
                            case CornerType.BottomLeft: return offsetIBL;
                            case CornerType.BottomRight: return offsetIBR;
                        }
                        break;
                    case CornerSide.Exterior:
                        switch (c)
                        {
                            case CornerType.TopLeft: return offsetETL;
                            case CornerType.TopRight: return offsetETR;
                            case CornerType.BottomLeft: return offsetEBL;
                            case CornerType.BottomRight: return offsetEBR;
                        }
                        break;
                }

                return Vector2.zero;
            }

            /// <summary>
            /// Same lookup again; an unmatched side or corner gives 0.
            /// </summary>
            public int GetCornerExtraRotation(CornerType c, CornerSide side)
            {
                switch (side)
                {
                    case CornerSide.Interior:
                        switch (c)
                        {
                            case CornerType.TopLeft: return rotationITL;
                            case CornerType.TopRight: return rotationITR;
                            case CornerType.BottomLeft: return rotationIBL;
                            case CornerType.BottomRight: return rotationIBR;
                        }
                        break;
                    case CornerSide.Exterior:
                        switch (c)
                        {
                            case CornerType.TopLeft: return rotationETL;
                            case CornerType.TopRight: return rotationETR;
                            case CornerType.BottomLeft: return rotationEBL;
                            case CornerType.BottomRight: return rotationEBR;
                        }
                        break;
                }

                return 0;
            }
        }
        public CornerSprites2 cornerSprites = new CornerSprites2();

        [Tooltip("The Layer of GameObjects created with this material")]
        [Layer]
        public int objectLayer = 0;

        /// <summary>
        /// Sorting layer and order in layer for each terrain type; the default orders put ceiling
        /// at 1, wall at 2, ground at 3 and corners at 4, with fill at 0.
        /// </summary>
        [System.Serializable]
        public class SortingLayerOptions2
        {
            [Header("Base Order")]
            public int groundLayer = 0;
            public int wallLayer = 0;
            public int ceilingLayer = 0;


            [Header("Fill Order")]
            public int fillLayer = 0;
            public int fillOrder = 0;

            [Header("Corners Order")]
            public int cornersLayer = 0;


            public int groundOrder = 3;
            public int wallOrder = 2;
            public int ceilingOrder = 1;
            public int cornerOrder = 4;

            /// <summary>
            /// NONE, and any type not listed, gives -1, a value distinct from the default layer 0
            /// that the four listed types start with.
            /// </summary>
            public int GetSortingLayer(TerrainType e)
            {
                switch (e)
                {
                    case TerrainType.GROUND: return groundLayer;
                    case TerrainType.WALL: return wallLayer;
                    case TerrainType.CEILING: return ceilingLayer;
                    case TerrainType.FILL: return fillLayer;
                    default: break;
                }

                return -1;
            }
            /// <summary>
            /// Unlike GetSortingLayer, an unmatched type gives 0 here, the same as fill's default
            /// order.
            /// </summary>
            public int GetOrderInLayer(TerrainType e)
            {
                switch (e)
                {
                    case TerrainType.GROUND: return groundOrder;
                    case TerrainType.WALL: return wallOrder;
                    case TerrainType.CEILING: return ceilingOrder;
                    case TerrainType.FILL: return fillOrder;
                    default: break;
                }

                return 0;
            }
        }
        [Header("Others")]
        public SortingLayerOptions2 layersAndSorting = new SortingLayerOptions2();


        public bool splitPaths = true;

        /// <summary>
        /// Z values per terrain type; the defaults put fill at 0.1, ground and ceiling at 0, wall
        /// at -0.1 and corners at -0.2.
        /// </summary>
        [System.Serializable]
        public class SortingZ_3D_Options
        {
            [Header("Base Order")]
            public float groundZ = 0;
            public float wallZ = -0.1f;
            public float ceilingZ = 0;

            [Header("Fill Order")]
            public float fillZ = 0.1f;
            [Header("Corners Order")]
            public float cornerZ = -0.2f;

            /// <summary>
            /// NONE and any other unmatched type give 0, which matches the ground and ceiling
            /// defaults.
            /// </summary>
            public float GetZDepth(TerrainType e)
            {
                switch (e)
                {
                    case TerrainType.GROUND: return groundZ;
                    case TerrainType.WALL: return wallZ;
                    case TerrainType.CEILING: return ceilingZ;
                    case TerrainType.FILL: return fillZ;
                    default: break;
                }
                return 0;
            }
        }
        public SortingZ_3D_Options z_depthSorting = new SortingZ_3D_Options();

        [Header("Physics Colliders")]
        [SerializeField] public SplineColliderSettings settings;

        public Color ColorFill = Color.gray;
        public enum FillType
        {
            TEXTURE,
            COLOR,
            NONE,

        }
        public FillType fillType = FillType.NONE;

        public RenderOrderType renderOrderType;

        /// <summary>
        /// Field initializers run before this body, so the four info values already exist when
        /// Reset is called on them. Because infoEmpty is static, each new instance also resets the
        /// shared value whenever it has been assigned.
        /// </summary>
        private Terrain2DMaterial()
        {
            infoGround.Reset();
            infoWall.Reset();
            infoCeiling.Reset();
            infoFill.Reset();
            if (infoEmpty != null)
                infoEmpty.Reset();
        }
        /// <summary>
        /// The threshold of five matches the number of keys Refresh writes, so a dictionary that is
        /// complete is left alone.
        /// </summary>
        public void RefreshIfMissingData()
        {
            if (textureInfoByType == null || textureInfoByType.Count < 5)
            {
                Refresh();
            }
        }
        /// <summary>
        /// Uses the indexer rather than Add, so calling it again replaces existing keys instead of
        /// throwing on duplicates.
        /// </summary>
        public void Refresh()
        {
            textureInfoByType[TerrainType.GROUND] = infoGround;
            textureInfoByType[TerrainType.WALL] = infoWall;
            textureInfoByType[TerrainType.CEILING] = infoCeiling;
            textureInfoByType[TerrainType.FILL] = infoFill;
            textureInfoByType[TerrainType.NONE] = infoEmpty;
            if (cornerSprites.cornerDisplayType != Terrain2DMaterial.CornerSprites2.CornerDisplayType.SPRITE)
                cornerSprites.cornerDisplayType = Terrain2DMaterial.CornerSprites2.CornerDisplayType.SPRITE;

        }

        /// <summary>
        /// Refreshes first like every accessor; the value itself comes from layersAndSorting, so
        /// NONE gives -1.
        /// </summary>
        public int GetSortingLayer(TerrainType e)
        {
            RefreshIfMissingData();
            return layersAndSorting.GetSortingLayer(e);

        }
        public int GetOrderInLayer(TerrainType e)
        {
            RefreshIfMissingData();
            return layersAndSorting.GetOrderInLayer(e);
        }
        /// <summary>
        /// Reads z_depthSorting rather than layersAndSorting.
        /// </summary>
        public float GetZDepth(TerrainType e)
        {
            RefreshIfMissingData();
            return z_depthSorting.GetZDepth(e);
        }

        public Sprite GetCornerSprite(CornerType c, CornerSide side)
        {
            RefreshIfMissingData();
            return cornerSprites.GetCornerSprite(c, side);
        }


        public Vector2 GetCornerOffset(CornerType c, CornerSide side)
        {
            RefreshIfMissingData();
            return cornerSprites.GetCornerOffset(c, side);
        }

        public int GetCornerExtraRotation(CornerType c, CornerSide side)
        {
            RefreshIfMissingData();
            return cornerSprites.GetCornerExtraRotation(c, side);
        }

        /// <summary>
        /// The NONE key holds infoEmpty, so this reads the sprite of whatever infoEmpty is at that
        /// time, and gives null while infoEmpty is null.
        /// </summary>
        public Sprite GetSpriteFromTerrainType(TerrainType terrainType)
        {
            RefreshIfMissingData();
            // After the refresh all five keys written by Refresh are present; looking up a key
            // Refresh did not write would throw KeyNotFoundException from the Dictionary indexer.
            return textureInfoByType[terrainType]?.sprite;
        }

        // Corner related methods
        public enum CornerSide
        {
            Interior,
            Exterior,
            None
        }

        public enum CornerType
        {
            TopLeft,
            TopRight,
            BottomLeft,
            BottomRight,
            None
        }



        // Curr type is the type of the the P2 vector
        // Prev is the P1
        // Next is the P3

        public CornerType GetCornerType(Vector3 p1, Vector3 p2, Vector3 p3, TerrainType currType, bool isClockwise = true, bool manualFlip = false)
        {
            RefreshIfMissingData();
            if (manualFlip)
            {
                switch (currType)
                {
                    // Ground rule: p2 below the next point gives a bottom corner, otherwise a top
                    // corner; p2 left of the previous point gives a left corner, otherwise a right
                    // one. Equal y counts as top and equal x as right. Example: p1=(2,0),
                    // p2=(0,0), p3=(0,1) gives 0<1, so bottom, and 0<2, so left, which is
                    // BottomLeft.
                    case TerrainType.GROUND:
                        if (p2.y < p3.y)
                        {
                            if (p2.x < p1.x) return CornerType.BottomLeft;
                            return CornerType.BottomRight;
                        }
                        else
                        {
                            if (p2.x < p1.x) return CornerType.TopLeft;
                            return CornerType.TopRight;
                        }

                    // Ceiling uses exactly the ground comparisons: y against the next point and x
                    // against the previous one.
                    case TerrainType.CEILING:

                        if (p2.y < p3.y)
                        {
                            if (p2.x < p1.x) return CornerType.BottomLeft;
                            return CornerType.BottomRight;
                        }
                        else
                        {
                            if (p2.x < p1.x) return CornerType.TopLeft;
                            return CornerType.TopRight;
                        }

                    // Wall swaps the neighbours: y is compared with the previous point and x with
                    // the next. Example: p1=(0,2), p2=(0,0), p3=(3,0) gives 0<2, so bottom, and
                    // 0<3, so left, which is BottomLeft.
                    case TerrainType.WALL:
                        if (p2.y < p1.y)
                        {
                            if (p2.x < p3.x) return CornerType.BottomLeft;
                            else return CornerType.BottomRight;
                        }
                        else
                        {
                            if (p2.x < p3.x) return CornerType.TopLeft;
                            else return CornerType.TopRight;
                        }
                    // FILL, NONE and any other type leave the switch and reach CornerType.None.
                    default: break;
                }
            }
            else switch (currType)
                {
                    // Applies the same per-type comparisons as the manualFlip branch above.
                    case TerrainType.GROUND:
                        if (p2.y < p3.y)
                        {
                            if (p2.x < p1.x) return CornerType.BottomLeft;
                            return CornerType.BottomRight;
                        }
                        else
                        {
                            if (p2.x < p1.x) return CornerType.TopLeft;
                            return CornerType.TopRight;
                        }

                    case TerrainType.CEILING:

                        if (p2.y < p3.y)
                        {
                            if (p2.x < p1.x) return CornerType.BottomLeft;
                            return CornerType.BottomRight;
                        }
                        else
                        {
                            if (p2.x < p1.x) return CornerType.TopLeft;
                            return CornerType.TopRight;
                        }

                    // As above, wall compares y with p1 and x with p3; ties fall to top and right.
                    case TerrainType.WALL:
                        if (p2.y < p1.y)
                        {
                            if (p2.x < p3.x) return CornerType.BottomLeft;
                            else return CornerType.BottomRight;
                        }
                        else
                        {
                            if (p2.x < p3.x) return CornerType.TopLeft;
                            else return CornerType.TopRight;
                        }
                    default: break;
                }

            // Reached only by types with no case, meaning no corner sprite should be picked.
            return CornerType.None;
        }
    }

    /// <summary>
    /// Bundles either a sprite or a GameObject with scale, offset, rotation and 2D sorting values;
    /// the Range attribute keeps the inspector rotation between 0 and 360.
    /// </summary>
    [System.Serializable]
    public struct MaterialAssetInfo
    {
        [SerializeField] public Sprite sprite;
        [SerializeField] public GameObject gameObj;
        [SerializeField] public Vector3 scale;
        [SerializeField]
        public Vector3 offset;
        [SerializeField]
        [Range(0, 360)]
        public float rotationAngle;
        [SerializeField] public int orderInLayer;
        [SerializeField] public int layer2D;

        /// <summary>
        /// Leaves orderInLayer and layer2D unchanged, so sorting values survive a reset.
        /// </summary>
        public void Reset()
        {
            gameObj = null;
            sprite = null;
            scale = Vector3.one;
            offset = Vector3.zero;
            rotationAngle = 0;
        }
        /// <summary>
        /// The bool value is never read; it only selects this overload, which sets every field
        /// explicitly. Scale becomes Vector3.one here, whereas default(MaterialAssetInfo) would
        /// have a zero scale.
        /// </summary>
        public MaterialAssetInfo(bool initialized)
        {
            gameObj = null;
            sprite = null;
            scale = Vector3.one;
            offset = Vector3.zero;
            rotationAngle = 0;
            orderInLayer = 0;
            layer2D = 0;
        }
        /// <summary>
        /// Only gameObj and sprite are taken from the arguments; every other field gets the same
        /// defaults as the bool overload.
        /// </summary>
        public MaterialAssetInfo(GameObject gameObj, Sprite sprite, MaterialTextureInfo.RotationMode rot = MaterialTextureInfo.RotationMode.NONE, MaterialTextureInfo.SpriteStretchType stretchType = MaterialTextureInfo.SpriteStretchType.ADAPTATIVE, float stretch = 0.5f)
        {
            this.gameObj = gameObj;
            this.sprite = sprite;
            scale = Vector3.one;
            offset = Vector3.zero;
            rotationAngle = 0;
            orderInLayer = 0;
            layer2D = 0;
        }
    }
}
