/*
 * Regenerates the visual objects of a 2D spline terrain. Refresh first removes everything it built
 * before, then goes through each enabled material holder that has a terrain material. For each one
 * it fills a closed spline with a triangulated polygon, or an open spline with a skirt polygon,
 * then builds one stretched mesh strip per path segment and places corner sprites where segments
 * meet. All generated objects go under a "Terrain2D Sprites" child of the spline and then under a
 * child for each material. Every mesh and material copy it creates is recorded in serialized lists
 * so that ClearAll can destroy them. distancePerPoint holds a random widening factor for each step
 * point and is kept between rebuilds while the step point count stays the same.
 */
using UnityEngine;
using System.Collections.Generic;
using Poly2Tri;

namespace Tordavan
{

    /// <summary>
    /// Keeps references copied from the Terrain2D it serves and regenerates that terrain's child
    /// objects whenever Refresh is called.
    /// </summary>
    [ExecuteInEditMode]
    public class SplineTerrain2DCreator
    {
        /// <summary>
        /// Step points, loop flag, winding and transform scale are read from this spline, and all
        /// generated objects are parented below its transform.
        /// </summary>
        public BezierSpline spline;
        /// <summary>
        /// Supplies the segment split, the raw and smoothed step point normals, the aspect and
        /// manualFlip; together these decide which side of the path the strips and corners are
        /// built on.
        /// </summary>
        public Terrain2DArchitecture arch;
        /// <summary>
        /// Refresh processes these holders in list order and skips any that are disabled or have no
        /// terrain material.
        /// </summary>
        public List<Terrain2D.Terrain2DMaterialHolder> materialHolders;
        /// <summary>
        /// Refresh reads spline, arch and materialHolders again from this terrain on every call, so
        /// changes made on the terrain are picked up.
        /// </summary>
        public Terrain2D terrain;

        /// <summary>
        /// ClearAll destroys every child of the spline that has this name, and the builders create
        /// or reuse a node with this name as their common parent.
        /// </summary>
        [HideInInspector]
        private const string decorationNodeName = "Terrain2D Sprites";

        /// <summary>
        /// Random distortion factor per step point
        /// </summary>
        public float[] distancePerPoint;

        #region initialization

        /// <summary>
        /// Only copies references, the same way the constructor does; nothing is rebuilt until
        /// Refresh is called.
        /// </summary>
        public void SetTerrain(Terrain2D _terrain)
        {
            terrain = _terrain;
            arch = terrain.arch;
            spline = terrain.spline;
            materialHolders = terrain.materialHolders;
        }

        /// <summary>
        /// Every mesh built by the segment, fill and skirt builders is added here so ClearAll can
        /// destroy it with DestroyImmediate; SerializeField keeps the references in the serialized
        /// data.
        /// </summary>
        [SerializeField]
        List<Mesh> createdMeshes = new List<Mesh>();
        /// <summary>
        /// Holds the material copies made by CreateMaterial, so ClearAll can destroy them as well.
        /// </summary>
        [SerializeField]
        List<Material> createdMaterials = new List<Material>();

        /// <summary>
        /// The terrain is dereferenced right away, so it must not be null.
        /// </summary>
        public SplineTerrain2DCreator(Terrain2D _terrain)
        {
            terrain = _terrain;
            arch = terrain.arch;
            spline = terrain.spline;
            materialHolders = terrain.materialHolders;
        }

        /// <summary>
        /// ClearAll runs first so that repeated calls replace the generated objects instead of
        /// stacking duplicates; when terrain is missing, the call only clears.
        /// </summary>
        public void Refresh()
        {
            ClearAll();
            if (terrain)
            {
                spline = terrain.spline;
                materialHolders = terrain.materialHolders;
                arch = terrain.arch;

                // Makes sure the spline has its data before any step points or lengths are read
                // from it.
                spline.RefreshIfMissingData();

                //only really update if the material is assigned
                foreach (Terrain2D.Terrain2DMaterialHolder holder in materialHolders)
                {
                    // Holders that are disabled or have no terrain material produce nothing.
                    // Because everything was already cleared, their old objects are gone after a
                    // refresh.
                    if (holder.terrainMaterial && holder.enabled)
                    {
                        holder.terrainMaterial.RefreshIfMissingData();
                        FillPolygon_Poly2Tri(holder);
                        FillPolygonSkirt(holder);
                        CreateTerrainSegments(holder);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Sprite version method of the bakings  
        /// </summary>
        public void CreateTerrainSegments(Terrain2D.Terrain2DMaterialHolder holder)
        {
            // Builds one strip mesh per segment through MorphSpriteToSegment, then, when the
            // material uses corners, one corner sprite at each junction between consecutive
            // segments.
            Terrain2DMaterial mat = holder.terrainMaterial;
            // Both nodes are found or created by name, so the fill, skirt, segments and corners of
            // one material share a parent; two holders whose materials share a name also share a
            // node.
            Transform decorationNode = Utils.CreateOrFindChildNode(spline.transform, decorationNodeName);
            Transform materialNode = Utils.CreateOrFindChildNode(decorationNode, "Material: " + mat.name);
            decorationNode.gameObject.layer = mat.objectLayer;
            materialNode.gameObject.layer = mat.objectLayer;

            // The clamp is written back into the material, so scale is never below 0.01; strip
            // widths and corner sizes therefore never collapse to zero or turn negative.
            mat.scale = Mathf.Clamp(mat.scale, 0.01f, float.MaxValue);

            //iterate through segments to and apply the sprites
            List<SplineSegmentInfo> segments = arch.GetSegmentsInfoAndMergeEnds();
            // The smoothed normals are copied into an array so that each corner can take its
            // segment's range with Array.Copy.
            List<Vector2> points2d = arch.stepPointNormalsSmooth;
            Vector2[] _normals2d = new Vector2[points2d.Count];
            for (int i = 0; i < points2d.Count; i++)
            {
                _normals2d[i] = points2d[i];
            }
            // Each merged segment becomes its own GameObject, named after its type and begin
            // index.
            foreach (SplineSegmentInfo segment in segments)
            {
                MorphSpriteToSegment(holder, segment, materialNode);
            }

            //if not using TERRAIN TYPE, just return
            if (!mat.useCorners) { return; }

            // Interior aspect, inverted by manualFlip, is combined with the spline winding below
            // to choose the corner side.
            bool isInterior = arch.aspect == Terrain2DArchitecture.Aspect.INTERIOR;
            if (arch.manualFlip)
                isInterior = !isInterior;

            // On a loop the last step point repeats the first. For example, with 21 points
            // (0..20), a segment ending at 20 takes its following point from index 1, as the wrap
            // below does.
            List<Vector3> points = spline.GetAllStepPoints();

            //get corners and add corner sprites on corners
            for (int i = 0; i < arch.segmentsInfo.Count; i++)
            {
                SplineSegmentInfo seg = arch.segmentsInfo[i];

                //skip last if not looping and no vertex from alst to first, else, just skip this loop
                if (i == arch.segmentsInfo.Count - 1 && (!spline.Loop || arch.segmentsInfo[0].type == seg.type))
                    return;

                // indexNext wraps to 1, not 0, because index 0 and the last index hold the same
                // point on a loop.
                int index = points.Count - 1;
                int indexNext = seg.end + 1 <= index ? seg.end + 1 : 1;

                // The corner sits at the segment's end point, with the points before and after it;
                // seg.end must be at least 1.
                Vector3 corner1 = points[seg.end - 1];
                Vector3 corner2 = points[seg.end];
                Vector3 corner3 = points[indexNext];

                // The corner type depends on the three points, the segment type and the winding;
                // the material decides which type applies.
                Terrain2DMaterial.CornerType cornerType = mat.GetCornerType(corner1, corner2, corner3, seg.type, spline.isClockwise);

                // A positive angle ABC starts as Exterior and any other value starts as Interior.
                Terrain2DMaterial.CornerSide cornerSide = Utils.GetAngleABC(corner1, corner2, corner3) > 0 ? Terrain2DMaterial.CornerSide.Exterior : Terrain2DMaterial.CornerSide.Interior;

                // The side is swapped when the winding equals the interior flag. This is the same
                // test MorphSpriteToSegment uses to negate its normals, so corners stay on the
                // same side as the strips.
                if (spline.isClockwise == isInterior)
                    cornerSide = cornerSide == Terrain2DMaterial.CornerSide.Exterior ? Terrain2DMaterial.CornerSide.Interior : Terrain2DMaterial.CornerSide.Exterior;

                // When the material has no sprite for this type and side, no corner object is
                // created.
                Sprite cornerSprite = mat.GetCornerSprite(cornerType, cornerSide);

                if (cornerSprite)
                {
                    // len counts the segment's step points including both ends; for begin 4 and
                    // end 9 it copies the 6 normals at indices 4..9.
                    int len = 1 + seg.end - seg.begin;
                    //take only normals from the arch
                    Vector2[] normals = new Vector2[len];
                    System.Array.Copy(_normals2d, seg.begin, normals, 0, len);

                    // The order is before, corner, after; AddCornerTo places the sprite on index 1
                    // and measures edges from these three points.
                    Vector3[] cornerPoints = new Vector3[] { corner1, corner2, corner3 };

                    AddCornerTo(materialNode, holder, cornerSprite, cornerPoints, cornerType, cornerSide, normals, spline.isClockwise, isInterior);
                }
            }
        }

        /// <summary>
        /// Maps a 0..1 position along a strip to a UV on its top or bottom edge for each rotation
        /// mode. For example, val 0.25 with RIGHT gives (1, 0.75) on top and (0, 0.75) on the
        /// bottom, and the default mode gives (val, 1) and (val, 0).
        /// </summary>
        private Vector2 GetUV(MaterialTextureInfo.RotationMode rot, float val, bool isTop)
        {
            if (isTop)
            {
                switch (rot)
                {
                    default:
                        return new Vector2(val, 1f);
                    case MaterialTextureInfo.RotationMode.LEFT:
                        return new Vector2(0f, val);
                    case MaterialTextureInfo.RotationMode.RIGHT:
                        return new Vector2(1f, 1f - val);
                    case MaterialTextureInfo.RotationMode._180:
                        return new Vector2(1f - val, 0f);
                    case MaterialTextureInfo.RotationMode.FLIP_HORIZONTAL:
                        return new Vector2(1f - val, 1f);
                    case MaterialTextureInfo.RotationMode.FLIP_LEFT:
                        return new Vector2(1f, val);
                    case MaterialTextureInfo.RotationMode.FLIP_RIGHT:
                        return new Vector2(0f, 1f - val);
                    case MaterialTextureInfo.RotationMode.FLIP_180:
                        return new Vector2(val, 0f);
                }
            }
            else
            {
                switch (rot)
                {
                    default:
                        return new Vector2(val, 0f);
                    case MaterialTextureInfo.RotationMode.LEFT:
                        return new Vector2(1f, val);
                    case MaterialTextureInfo.RotationMode.RIGHT:
                        return new Vector2(0f, 1f - val);
                    case MaterialTextureInfo.RotationMode._180:
                        return new Vector2(1f - val, 1f);
                    case MaterialTextureInfo.RotationMode.FLIP_HORIZONTAL:
                        return new Vector2(1f - val, 0f);
                    case MaterialTextureInfo.RotationMode.FLIP_LEFT:
                        return new Vector2(0f, val);
                    case MaterialTextureInfo.RotationMode.FLIP_RIGHT:
                        return new Vector2(1f, 1f - val);
                    case MaterialTextureInfo.RotationMode.FLIP_180:
                        return new Vector2(val, 1f);
                }
            }
        }

        /// <summary>
        /// Builds one strip mesh: for each step point in the segment it places two vertices on
        /// either side of the path along the normal. It sets UVs from the length fraction along the
        /// segment, joins consecutive point pairs with two triangles, and puts the result on a new
        /// object under materialNode with its own material copy.
        /// </summary>
        public void MorphSpriteToSegment(Terrain2D.Terrain2DMaterialHolder holder, SplineSegmentInfo segment, Transform materialNode)
        {
            // The method returns with nothing created when there is no material or no sprite for
            // this segment type.
            if (holder.terrainMaterial == null) { return; }
            Terrain2DMaterial mat = holder.terrainMaterial;
            Sprite spr = mat.GetSpriteFromTerrainType(segment.type);

            if (spr == null) { return; }
            var textureInfo = mat.textureInfoByType[segment.type];
            var rotation = textureInfo.rotation;
            // True for the quarter-turn modes, where the sprite's width and height swap roles
            // along the strip.
            bool isMirrorHorizontal = rotation == MaterialTextureInfo.RotationMode.LEFT ||
            rotation == MaterialTextureInfo.RotationMode.RIGHT ||
             rotation == MaterialTextureInfo.RotationMode.FLIP_LEFT ||
             rotation == MaterialTextureInfo.RotationMode.FLIP_RIGHT;

            bool isWall = segment.type == TerrainType.WALL;

            // XOR: a wall with a quarter turn is treated like a horizontal strip, and ground with
            // a quarter turn like a wall. For example, WALL with LEFT gives false and the strip
            // width comes from size.y; GROUND with RIGHT gives true and it comes from size.x.
            isWall = isWall ^ isMirrorHorizontal;

            List<Vector3> points = spline.GetAllStepPoints();
            List<float> lenghts01 = spline.GetAllStepLenghts01();
            // On a loop whose segment end index runs past the list, count drops by one so that
            // modulo skips the repeated closing point. With 21 points count is 20, so index 20
            // maps to 0 and index 21 maps to 1.
            int loopDiff = spline.Loop && segment.end >= points.Count ? -1 : 0;
            int count = points.Count + loopDiff;

            // New random factors, each between 0 and terrain.distortion, are drawn only when the
            // array is missing or its length no longer matches; otherwise the same widening is
            // reused, so a refresh does not reshuffle the terrain.
            if (distancePerPoint == null || distancePerPoint.Length != points.Count)
            {
                distancePerPoint = new float[points.Count];
                for (int x = 0; x < points.Count; x++)
                {
                    distancePerPoint[x] = Random.Range(0, terrain.distortion);
                }
            }
            // The closing point of a loop equals the first point, so it gets the same factor and
            // the strip has no seam there.
            if (spline.Loop)
            {
                distancePerPoint[distancePerPoint.Length - 1] = distancePerPoint[0];
            }

            //previous meshfilter stuff
            {
                //calculate UVS
                Vector2[] uvs = new Vector2[segment.end - segment.begin + 1];
                Vector3[] vert3d = new Vector3[uvs.Length];

                // uvs receives the x and y of each step point in range, and vert3d keeps the full
                // point so that its z can be restored on the vertices.
                for (int i = 0, c = uvs.Length; i < c; i++)
                {
                    // Indices past the end wrap through count, as set above.
                    int p = (segment.begin + i) % count;
                    uvs[i] = points[p];
                    vert3d[i] = points[p];
                }

                bool clockwise = spline.isClockwise;
                bool invert = arch.aspect == Terrain2DArchitecture.Aspect.INTERIOR;
                if (arch.manualFlip)
                    invert = !invert;

                // With splitPaths each segment ends on its raw end normals and gets no slope
                // padding. This is turned off on a loop where one segment covers every point,
                // since that strip has no cut ends.
                bool useFilterCut = mat.splitPaths;
                if (spline.Loop)
                    if (segment.end - segment.begin == points.Count - 1)
                        useFilterCut = false;

                // Strip width in world units: for example, a ground sprite 1 wide and 0.5 tall at
                // scale 2 gives 1.0.
                float dist = mat.scale * (isWall ? spr.bounds.size.x : spr.bounds.size.y);

                // allNorm are the raw step point normals, used only on cut ends; normals are the
                // smoothed ones used everywhere else.
                List<Vector2> allNorm = arch.stepPointNormals;
                List<Vector2> normals = arch.stepPointNormalsSmooth;
                // The first uvs.Length entries form one edge of the strip and the next uvs.Length
                // the other; vertex i pairs with vertex i + uvs.Length.
                Vector3[] vertices = new Vector3[uvs.Length * 2];

                for (int i = 0; i < uvs.Length; i++)
                {
                    Vector2 norm;

                    if (useFilterCut)
                    {
                        //use arch normals
                        if (i == 0)
                        {
                            // The first vertex of a cut segment uses the raw normal at its begin
                            // index.
                            norm = allNorm[segment.begin];
                        }
                        else if (i == uvs.Length - 1)
                        {
                            // The last vertex uses the raw normal one index before the end point.
                            norm = allNorm[(segment.begin + i - 1) % count];
                        }
                        else
                        {
                            //smooth everything else
                            norm = normals[(segment.begin + i) % count];
                        }
                    }
                    else
                    {
                        //smooth everything
                        norm = normals[(segment.begin + i) % count];
                    }

                    //opposite direction
                    if (clockwise == invert)
                    {
                        // Negating the normal swaps which edge lies on which side of the path. The
                        // UV rotation and triangle winding below make up for this with the same
                        // clockwise == invert test.
                        norm = -norm;
                    }

                    //calculate point and slope extra distance
                    float extraDistance = 0;
                    // Slope padding applies only without cuts and never at the first or last point
                    // of an open spline.
                    if (!useFilterCut)
                    {
                        if (!(spline.Loop == false && (i == 0 && segment.begin == 0 ||
                            i == uvs.Length - 1 && segment.end == points.Count - 1)))
                        {
                            float stepAngle = Mathf.Abs(spline.GetStepPointAngle((segment.begin + i) % count));
                            // Sharper turns widen the strip. For example, with dist 1 a 90 degree
                            // step angle adds 0.38, and a 40 degree angle adds (140/180)*0.76 =
                            // 0.59, then times 1.3 gives 0.77.
                            extraDistance = (180f - stepAngle) / 180f * dist * 0.76f;

                            if (stepAngle < 50)
                                extraDistance *= 1.3f;
                        }
                    }

                    // Half of the total width along the normal, scaled by 1 + this point's random
                    // factor. For example, a unit normal, dist 1, no padding and factor 0.2 give a
                    // length of 0.6.
                    Vector2 norm2 = (dist + extraDistance) * norm * 0.5f;
                    norm2 = norm2 * (1 + distancePerPoint[(segment.begin + i) % count]);

                    // offset moves both edges by 2*offset*norm2. At offset 0 the strip is centred
                    // on the path; at 0.5 ext1 becomes 2*norm2 and ext2 becomes zero, so the strip
                    // lies entirely on one side.
                    Vector2 ext1 = norm2 + norm2 * mat.offset * 2;
                    Vector2 ext2 = -norm2 + norm2 * mat.offset * 2;
                    Vector2 p1 = uvs[i] + ext1;
                    Vector2 p2 = uvs[i] + ext2;

                    // Each vertex keeps the z of its step point.
                    vertices[i] = new Vector3(p1.x, p1.y, vert3d[i].z);
                    vertices[i + uvs.Length] = new Vector3(p2.x, p2.y, vert3d[i].z);
                }

                //UVS are for sprite work
                var textureRotation = rotation;

                // The texture is mirrored together with the negated normals so the sprite's top
                // stays on the outer edge.
                if (clockwise == invert)
                {
                    textureRotation = MaterialTextureInfo.MirrorHorizontal(textureRotation);
                }

                // Walls get a quarter turn whose direction depends on whether the path rises from
                // the segment's first point to its last, plus a further 180 degrees and a mirror
                // when normals were negated. Ceilings turn 180 degrees, and other types keep their
                // rotation.
                switch (segment.type)
                {
                    case TerrainType.WALL:
                        {
                            if (uvs[0].y < uvs[uvs.Length - 1].y)
                            {
                                textureRotation = MaterialTextureInfo.MirrorHorizontal(textureRotation);
                                textureRotation = MaterialTextureInfo.RotateRight(textureRotation);
                            }
                            else
                            {
                                textureRotation = MaterialTextureInfo.RotateLeft(textureRotation);
                            }

                            if (invert == clockwise)
                            {
                                textureRotation = MaterialTextureInfo.Rotate180(textureRotation);
                                textureRotation = MaterialTextureInfo.MirrorHorizontal(textureRotation);
                            }
                            break;
                        }
                    case TerrainType.CEILING:
                        {
                            textureRotation = MaterialTextureInfo.Rotate180(textureRotation);
                            break;
                        }
                }
                // lenghts01 holds each step point's position as a fraction of the spline length;
                // segmentLen * spline.Length below converts the segment fraction back to a length.
                float lenSegBegin = lenghts01[segment.begin];
                // When a looped segment wraps past the list, its end continues above 1. For
                // example, begin 0.9 and a wrapped end at 0.1 give 1.1, so segmentLen is 0.2.
                float lenSegEnd = segment.end < points.Count ? lenghts01[segment.end] : 1 + lenghts01[segment.end % count];
                float segmentLen = lenSegEnd - lenSegBegin;

                Vector2[] UVs = new Vector2[vertices.Length];
                // t walks the first edge and b the second, offset by uvs.Length.
                for (int i = 0, t = 0, b = uvs.Length; i < uvs.Length; i++, t++, b++)
                {

                    int index = segment.begin + i;
                    float lenSegment = index < points.Count ? lenghts01[index] : 1 + lenghts01[index % count];
                    // This is 0 at the segment's first point and 1 at its last; a point at 0.95
                    // inside 0.9..1.1 gives 0.25.
                    float uvSegmentLen = (lenSegment - lenSegBegin) / segmentLen;

                    // Each rotation mode maps the along-strip fraction onto one texture axis and
                    // the two edges onto 0 and 1 of the other. Repetition along the strip comes
                    // from mainTextureScale, set later.
                    switch (textureRotation)
                    {
                        default:
                            {
                                UVs[t] = new Vector2(uvSegmentLen, 1);
                                UVs[b] = new Vector2(uvSegmentLen, 0);
                                break;
                            }
                        case MaterialTextureInfo.RotationMode.LEFT:
                            {
                                UVs[t] = new Vector2(1, 1 - uvSegmentLen);
                                UVs[b] = new Vector2(0, 1 - uvSegmentLen);
                                break;
                            }
                        case MaterialTextureInfo.RotationMode.RIGHT:
                            {
                                UVs[t] = new Vector2(0, uvSegmentLen);
                                UVs[b] = new Vector2(1, uvSegmentLen);
                                break;
                            }
                        case MaterialTextureInfo.RotationMode._180:
                            {
                                UVs[t] = new Vector2(1 - uvSegmentLen, 0);
                                UVs[b] = new Vector2(1 - uvSegmentLen, 1);
                                break;
                            }
                        case MaterialTextureInfo.RotationMode.FLIP_HORIZONTAL:
                            {
                                UVs[t] = new Vector2(1 - uvSegmentLen, 1);
                                UVs[b] = new Vector2(1 - uvSegmentLen, 0);
                                break;
                            }
                        case MaterialTextureInfo.RotationMode.FLIP_LEFT:
                            {
                                UVs[t] = new Vector2(0, 1 - uvSegmentLen);
                                UVs[b] = new Vector2(1, 1 - uvSegmentLen);
                                break;
                            }
                        case MaterialTextureInfo.RotationMode.FLIP_RIGHT:
                            {
                                UVs[t] = new Vector2(1, uvSegmentLen);
                                UVs[b] = new Vector2(0, uvSegmentLen);
                                break;
                            }
                        case MaterialTextureInfo.RotationMode.FLIP_180:
                            {
                                UVs[t] = new Vector2(uvSegmentLen, 0);
                                UVs[b] = new Vector2(uvSegmentLen, 1);
                                break;
                            }
                    }
                }

                // There are two triangles, so six indices, for each gap between consecutive
                // points; 5 points give 4 quads and 24 indices.
                int[] trianglesP = new int[(uvs.Length - 1) * 2 * 3];

                // Quad i uses first-edge vertices i and i+1 and second-edge vertices i+1+n and
                // i+n. The second branch writes the same indices in reverse, flipping the winding
                // when the edges were swapped by the negated normal.
                if (clockwise != invert)
                {
                    for (int i = 0, x = 0; i < uvs.Length - 1; i++, x += 6)
                    {
                        trianglesP[x] = i;
                        trianglesP[x + 1] = i + 1;
                        trianglesP[x + 2] = i + 1 + uvs.Length;
                        trianglesP[x + 3] = i + 1 + uvs.Length;
                        trianglesP[x + 4] = i + uvs.Length;
                        trianglesP[x + 5] = i;
                    }
                }
                else
                {
                    for (int i = 0, x = 0; i < uvs.Length - 1; i++, x += 6)
                    {
                        trianglesP[x + 5] = i;
                        trianglesP[x + 4] = i + 1;
                        trianglesP[x + 3] = i + 1 + uvs.Length;
                        trianglesP[x + 2] = i + 1 + uvs.Length;
                        trianglesP[x + 1] = i + uvs.Length;
                        trianglesP[x] = i;
                    }
                }

                //create the object
                GameObject obj = new GameObject(segment.type.ToString() + " " + segment.begin);
                // Setting the parent keeps the world pose, so local scale, position and rotation
                // are reset afterwards to make the vertices line up with the step points in the
                // parent's space.
                obj.transform.parent = materialNode;
                obj.transform.localScale = Vector3.one;
                obj.transform.localPosition = Vector3.zero;
                obj.transform.localRotation = Quaternion.identity;

                obj.layer = mat.objectLayer;
                // A new GameObject has neither component, so both are added here.
                MeshFilter filter = obj.GetComponent<MeshFilter>();
                MeshRenderer renderer = obj.GetComponent<MeshRenderer>();

                if (filter == null)
                {
                    filter = obj.AddComponent<MeshFilter>();
                }

                if (renderer == null)
                {
                    renderer = obj.AddComponent<MeshRenderer>();
                }

                // Every mesh is tracked so that ClearAll can destroy it with DestroyImmediate.
                Mesh msh = new Mesh();

                //keep a list for removing it later without deleting at play mode
                createdMeshes.Add(msh);

                // Vertices are assigned before triangles because Unity checks triangle indices
                // against the current vertex count.
                msh.vertices = vertices;
                msh.triangles = trianglesP;
                msh.uv = UVs;
                filter.mesh = msh;

                // Normals, bounds and tangents are recalculated from the final vertices and
                // triangles.
                msh.RecalculateNormals();
                msh.RecalculateBounds();
                msh.RecalculateTangents();

                // The segment's fraction times the spline length gives a length used for tiling,
                // and isWall picks which sprite dimension one repeat covers.
                ApplyMaterialSegment(holder, textureInfo, segmentLen * spline.Length, isWall, renderer);
                // Called after parenting, because in Z depth mode ApplyOrder adds to the local
                // position.
                ApplyOrder(obj, renderer, mat, segment.type);
            }
        }

        /// <summary>
        /// Creates one SpriteRenderer object at the middle corner point. It gives the object
        /// sorting and a shared material, rotates it to an edge or normal direction, and shifts it
        /// along its rotated axes by the strip offset plus the material's corner offset; finally it
        /// scales the object by mat.scale.
        /// </summary>
        public void AddCornerTo(Transform parent, Terrain2D.Terrain2DMaterialHolder holder, Sprite spr, Vector3[] cornerPoints, Terrain2DMaterial.CornerType cornerType, Terrain2DMaterial.CornerSide side, Vector2[] normals2d, bool isClockwise, bool inverted)
        {

            Terrain2DMaterial mat = holder.terrainMaterial;
            GameObject cornerObj = new GameObject("corner  " + side.ToString() + "-" + cornerType.ToString());
            cornerObj.transform.parent = parent;

            cornerObj.transform.localScale = Vector3.one;
            // The corner point is given in the parent's local space, the same space as the strip
            // vertices.
            cornerObj.transform.localPosition = cornerPoints[1];
            cornerObj.transform.localRotation = Quaternion.identity;
            cornerObj.layer = mat.objectLayer;

            SpriteRenderer rend = cornerObj.AddComponent<SpriteRenderer>();

            rend.sprite = spr;
            // The tint goes on the SpriteRenderer colour, since corners use a shared material and
            // not a copy.
            if (holder.useTint)
                rend.color = holder.tint;

            // With isCorner true, ApplyOrder uses the corner layer, order and z values, so the
            // NONE type passed here is not consulted.
            ApplyOrder(cornerObj, rend, mat, TerrainType.NONE, true);

            // Same priority as CreateMaterial: the holder's material first, then the terrain
            // material's; here it is shared, not copied, so nothing is added to createdMaterials.
            if (holder.material)
                rend.sharedMaterial = holder.material;
            else if (holder.terrainMaterial.material)
                rend.sharedMaterial = holder.terrainMaterial.material;

            //calculate positioning
            Vector2 cornerOffset = mat.GetCornerOffset(cornerType, side);

            // Each of these eight flags is true for exactly one pairing of cornerType and side,
            // covering all four types on both sides.
            bool bl_InteriorTR_TL = cornerType == Terrain2DMaterial.CornerType.BottomLeft && side == Terrain2DMaterial.CornerSide.Interior;
            bool tr_InteriorBL_BR = cornerType == Terrain2DMaterial.CornerType.TopRight && side == Terrain2DMaterial.CornerSide.Interior;
            bool br_InteriorTR_TL = cornerType == Terrain2DMaterial.CornerType.BottomRight && side == Terrain2DMaterial.CornerSide.Interior;
            bool bl_InteriorBR_TR = cornerType == Terrain2DMaterial.CornerType.TopLeft && side == Terrain2DMaterial.CornerSide.Interior;

            bool bl_ExteriorBL_BR = cornerType == Terrain2DMaterial.CornerType.BottomLeft && side == Terrain2DMaterial.CornerSide.Exterior;
            bool tr_ExteriorTL_TR = cornerType == Terrain2DMaterial.CornerType.TopRight && side == Terrain2DMaterial.CornerSide.Exterior;
            bool br_ExteriorTR_BR = cornerType == Terrain2DMaterial.CornerType.BottomRight && side == Terrain2DMaterial.CornerSide.Exterior;
            bool tl_ExteriorBL_TL = cornerType == Terrain2DMaterial.CornerType.TopLeft && side == Terrain2DMaterial.CornerSide.Exterior;

            // Each of mlt and mht is the sign of one component of the strip offset: +1 for the
            // four pairings listed in its flag, -1 for all others.
            bool bl_tr_el_er = tr_ExteriorTL_TR || br_ExteriorTR_BR || bl_InteriorBR_TR || bl_InteriorTR_TL;
            bool bl_tl_er_er = tl_ExteriorBL_TL || tr_ExteriorTL_TR || br_InteriorTR_TL || bl_InteriorTR_TL;

            float mlt = bl_tr_el_er ? 1f : -1f;
            float mht = bl_tl_er_er ? 1f : -1f;

            // The horizontal strip sprite is ground when bl_tl_er_er is true and ceiling
            // otherwise; its width sets the vertical part of the offset.
            Sprite sprH = bl_tl_er_er ? mat.infoGround.sprite : mat.infoCeiling.sprite;

            bool hasSprH = sprH != null;
            // isWall here only means the material has a wall sprite.
            bool isWall = mat.infoWall.sprite != null;
            Vector3 sizeH = hasSprH ? sprH.bounds.size : Vector3.zero;
            Vector3 sizeW = isWall ? (Vector3)mat.infoWall.sprite.bounds.size : Vector3.zero;

            // After these swaps, sizeH.y and sizeW.y equal the unscaled strip widths
            // MorphSpriteToSegment uses. Ground with a quarter turn uses size.x, and a wall
            // without a quarter turn also uses size.x, hence the swap only in the non-rotated wall
            // case.
            if (hasSprH)
            {
                var rotation = bl_tl_er_er ? mat.infoGround.rotation : mat.infoCeiling.rotation;
                if (rotation == MaterialTextureInfo.RotationMode.LEFT ||
                    rotation == MaterialTextureInfo.RotationMode.RIGHT ||
                    rotation == MaterialTextureInfo.RotationMode.FLIP_LEFT ||
                    rotation == MaterialTextureInfo.RotationMode.FLIP_RIGHT
                    )
                {
                    sizeH = new Vector3(sizeH.y, sizeH.x, sizeH.z);
                }
            }
            if (isWall)
            {
                var rotation = mat.infoWall.rotation;
                if (rotation == MaterialTextureInfo.RotationMode.LEFT ||
                    rotation == MaterialTextureInfo.RotationMode.RIGHT ||
                    rotation == MaterialTextureInfo.RotationMode.FLIP_LEFT ||
                    rotation == MaterialTextureInfo.RotationMode.FLIP_RIGHT
                    )
                {
                }
                else
                {
                    sizeW = new Vector3(sizeW.y, sizeW.x, sizeW.z);
                }
            }

            // Offsets the corner the same way mat.offset shifts the strips. For example, offset
            // 0.25, scale 1, wall width 0.5, unit spline scale and mlt -1 give an x of -0.125.
            Vector2 criticalOffset = new Vector2(mlt * mat.offset * mat.scale * sizeW.y * spline.transform.localScale.x, mht * mat.offset * mat.scale * sizeH.y * spline.transform.localScale.y);

            // The material's corner offset is measured in units of the corner sprite's own scaled
            // size.
            Vector2 posCorner = new Vector2(cornerOffset.x * mat.scale * spr.bounds.size.x * spline.transform.localScale.x, cornerOffset.y * mat.scale * spr.bounds.size.y * spline.transform.localScale.y);

            Vector2 extraTotal = criticalOffset + posCorner;

            float pAngle;
            // Following the path, the angle comes from the last normal of the preceding segment
            // turned 90 degrees into a tangent (-y, x). With a tangent of (1,0), Atan2 gives 90
            // and pAngle becomes -180.
            if (mat.cornersFollowsPath)
            {
                //use last normal
                Vector3 diff = normals2d[normals2d.Length - 1];
                diff = new Vector3(-diff.y, diff.x, 0);
                if (isClockwise == inverted)
                    diff = -diff;
                float nAngle = Mathf.Atan2(diff.x, diff.y) * Mathf.Rad2Deg;
                pAngle = -90 - nAngle;
            }
            else
            {
                Vector3 diff;
                if (isClockwise == inverted)
                {
                    // Without path following, the angle comes from one of the two edges meeting at
                    // the corner, chosen by the corner flags and reversed when the winding equals
                    // the inverted flag.
                    diff = (tl_ExteriorBL_TL || bl_InteriorTR_TL || tr_InteriorBL_BR || br_ExteriorTR_BR) ? (cornerPoints[1] - cornerPoints[0]) : (cornerPoints[2] - cornerPoints[1]);
                    diff = -diff;
                }
                else
                {
                    diff = (tl_ExteriorBL_TL || bl_InteriorTR_TL || tr_InteriorBL_BR || br_ExteriorTR_BR) ? (cornerPoints[2] - cornerPoints[1]) : (cornerPoints[1] - cornerPoints[0]);
                }
                diff.Normalize();

                // Atan2(x, y) measures from +Y toward +X; an edge pointing along (1,0) gives 90
                // and pAngle 0, leaving the sprite unrotated.
                float nAngle = Mathf.Atan2(diff.x, diff.y) * Mathf.Rad2Deg;
                pAngle = 90 - nAngle;
            }
            // These four pairings get an extra half turn.
            if (bl_InteriorBR_TR || tr_InteriorBL_BR || bl_ExteriorBL_BR || br_ExteriorTR_BR)
            {
                pAngle += 180;
            }

            // The material's extra rotation, in degrees, is added on top.
            int cornerExtraRotation = mat.GetCornerExtraRotation(cornerType, side);

            // Rotate and Translate both work in local space by default, so the offset is applied
            // along the already rotated axes.
            cornerObj.transform.Rotate(new Vector3(0, 0, pAngle + cornerExtraRotation));
            cornerObj.transform.Translate(extraTotal);

            //reescale object
            cornerObj.transform.localScale = Vector3.one * mat.scale;
        }

        /// <summary>
        /// Destroys every decoration child of the spline, then every tracked mesh and material
        /// copy. When the spline is missing, only the tracked assets are destroyed.
        /// </summary>
        public void ClearAll()
        {
            if (spline)
            {
                //find spline renderer
                MeshRenderer rend = spline.GetComponent<MeshRenderer>();
                if (rend)
                {
                    new MeshRenderer();
                }


                Transform found = spline.transform.Find(decorationNodeName);
                // Find returns one match at a time and DestroyImmediate removes it at once, so the
                // loop ends when no child with the name is left.
                while (found != null)
                {
                    GameObject.DestroyImmediate(found.gameObject);
                    found = spline.transform.Find(decorationNodeName);
                }
            }
            // The list is emptied from the front, so both lists are empty when ClearAll returns.
            while (createdMeshes.Count > 0)
            {
                GameObject.DestroyImmediate(createdMeshes[0]);
                createdMeshes.RemoveAt(0);
            }
            while (createdMaterials.Count > 0)
            {
                GameObject.DestroyImmediate(createdMaterials[0]);
                createdMaterials.RemoveAt(0);
            }
        }

        #region POLY2TRI_BAKING
        /// <summary>
        /// Fills closed splines only. A texture fill also needs a sprite whose texture uses Repeat
        /// wrap mode, because the fill tiles it through mainTextureScale; with one step per curve
        /// and at most two points there is nothing to triangulate.
        /// </summary>
        public void FillPolygon_Poly2Tri(Terrain2D.Terrain2DMaterialHolder materialHolder)
        {
            Terrain2DMaterial mat = materialHolder.terrainMaterial;

            if (mat == null ||
                spline.Loop == false ||
                (spline.stepsPerCurve == 1 && spline.PointCount <= 2)
                || mat.fillType == Terrain2DMaterial.FillType.NONE ||
                //dont create one if repeat sprite is missing
                (mat.fillType == Terrain2DMaterial.FillType.TEXTURE &&
                    (mat.infoFill.sprite == null || mat.infoFill.sprite.texture == null))
               )
            {
                return;
            }

            //if repeat is not checked, dont create the mesh
            if (mat.fillType == Terrain2DMaterial.FillType.TEXTURE && mat.infoFill.sprite.texture.wrapMode != TextureWrapMode.Repeat)
            {
                return;
            }

            // The margin used around an interior fill is at least 1.
            float extM = arch != null ? arch.exteriorMargin : 100;
            extM = Mathf.Clamp(extM, 1, float.MaxValue);

            // EXTERIOR and AUTO fill the shape itself, while INTERIOR fills a surrounding
            // rectangle with the shape cut out as a hole.
            bool ext = arch.aspect == Terrain2DArchitecture.Aspect.EXTERIOR || arch.aspect == Terrain2DArchitecture.Aspect.AUTO;
            GameObject polyObj = CreatePolygonMeshFromSpline(materialHolder, ext, extM);

            Transform decorationNode = Utils.CreateOrFindChildNode(spline.transform, decorationNodeName);
            Transform materialNode = Utils.CreateOrFindChildNode(decorationNode, "Material: " + mat.name);
            decorationNode.gameObject.layer = mat.objectLayer;
            materialNode.gameObject.layer = mat.objectLayer;

            // The polygon is parented, then its local pose and scale are reset so it overlaps the
            // spline in local space.
            polyObj.transform.parent = materialNode;
            polyObj.transform.localPosition = Vector3.zero;
            polyObj.transform.localRotation = Quaternion.identity;
            //fix 3d colliders from propagation
            polyObj.transform.localScale = Vector3.one;

            // The Renderer that Poly2Mesh creates is used for sorting or z offset as a FILL piece.
            Renderer rend = polyObj.GetComponent<Renderer>();
            ApplyOrder(polyObj, rend, mat, TerrainType.FILL);
        }

        /// <summary>
        /// Fills open splines only: the path is closed into a polygon by two extra points chosen by
        /// terrain.skirtType, with the same texture and wrap mode checks as the closed fill.
        /// </summary>
        public void FillPolygonSkirt(Terrain2D.Terrain2DMaterialHolder materialHolder)
        {
            Terrain2DMaterial mat = materialHolder.terrainMaterial;

            if (spline.Loop ||
                mat == null || terrain.skirtType == Terrain2D.SkirtType.NONE ||
                mat.fillType == Terrain2DMaterial.FillType.NONE ||
                //dont create one if repeat sprite is missing
                (mat.fillType == Terrain2DMaterial.FillType.TEXTURE &&
                    (mat.infoFill.sprite == null || mat.infoFill.sprite.texture == null))
               )
            {
                return;
            }

            //if repeat is not checked, dont create the mesh
            if (mat.fillType == Terrain2DMaterial.FillType.TEXTURE && mat.infoFill.sprite.texture.wrapMode != TextureWrapMode.Repeat)
            {
                return;
            }

            float extM = arch != null ? arch.exteriorMargin : 100;
            extM = Mathf.Clamp(extM, 1, float.MaxValue);

            bool ext = arch.aspect == Terrain2DArchitecture.Aspect.EXTERIOR || arch.aspect == Terrain2DArchitecture.Aspect.AUTO;
            GameObject polyObj = CreatePolygonMeshFromSplineSkirt(materialHolder, ext, extM);

            Transform decorationNode = Utils.CreateOrFindChildNode(spline.transform, decorationNodeName);
            Transform materialNode = Utils.CreateOrFindChildNode(decorationNode, "Material: " + mat.name);
            decorationNode.gameObject.layer = mat.objectLayer;
            materialNode.gameObject.layer = mat.objectLayer;

            polyObj.transform.parent = materialNode;
            polyObj.transform.localPosition = Vector3.zero;
            polyObj.transform.localRotation = Quaternion.identity;

            Renderer rend = polyObj.GetComponent<Renderer>();
            ApplyOrder(polyObj, rend, mat, TerrainType.FILL);
        }

        /// <summary>
        /// Builds the skirt polygon from at least two step points and returns null when the guards
        /// fail. Points are first multiplied by the spline's local scale; bounds and UVs are taken
        /// from these scaled points, and ApplyMaterialFill later divides the tiling by the same
        /// scale.
        /// </summary>
        public GameObject CreatePolygonMeshFromSplineSkirt(Terrain2D.Terrain2DMaterialHolder holder, bool exterior = true, float exteriorMargin = 100)
        {
            Terrain2DMaterial mat = holder.terrainMaterial;

            if (spline.GetAllStepPoints().Count < 2 || mat == null ||
                //dont create one if repeat sprite is missing
                (mat.fillType == Terrain2DMaterial.FillType.TEXTURE &&
                    (mat.infoFill.sprite == null || mat.infoFill.sprite.texture == null || mat.infoFill.sprite.texture.wrapMode != TextureWrapMode.Repeat))
               )
            {
                return null;
            }

            Poly2Mesh.Polygon poly = new Poly2Mesh.Polygon();

            List<Vector3> points = new List<Vector3>(spline.GetAllStepPoints());


            Vector3 localScale = spline.transform.localScale;

            //fix distortion with scale != 1 on the global gameobject.
            for (int i = 0; i < points.Count; i++)
            {
                Vector3 point = points[i];
                points[i] = new Vector3(point.x * localScale.x, point.y * localScale.y, point.z * localScale.z);
            }

            // Each case appends two points, the end's projection first and then the start's, so
            // the outline runs start, path, end, end projection, start projection and back to the
            // start.
            switch (terrain.skirtType)
            {
                case Terrain2D.SkirtType.FIRST_LAST_POINT:
                    // The offset points at skirtOffsetAngle degrees from +X. For example, 270
                    // degrees with magnitude 5 gives about (0, -5) below both ends.
                    float angle = terrain.skirtOffsetAngle * Mathf.Deg2Rad;
                    Vector3 skirtToTestDirection = terrain.skirtOffsetMagnitude * new Vector3(Mathf.Cos(angle), Mathf.Sin(angle));

                    Vector3 firstToTest = points[0] + skirtToTestDirection;
                    Vector3 lastToTest = points[points.Count - 1] + skirtToTestDirection;

                    points.Add(lastToTest);
                    points.Add(firstToTest);
                    break;
                case Terrain2D.SkirtType.BOTTOM:
                    // Both ends drop to a horizontal line skirtBottomOffsetMagnitude below the
                    // spline's lowest point; TOP, LEFT and RIGHT do the same toward their own
                    // extremes.
                    Vector3 lowestPosInSpline = spline.FindLowestPoint();
                    Vector3 skirtToTestLocalPos = new Vector3(0, lowestPosInSpline.y - terrain.skirtBottomOffsetMagnitude);

                    Vector3 firstToTestBottom = new Vector3(points[0].x, skirtToTestLocalPos.y);
                    Vector3 lastToTestBottom = new Vector3(points[points.Count - 1].x, skirtToTestLocalPos.y);

                    points.Add(lastToTestBottom);
                    points.Add(firstToTestBottom);
                    break;
                case Terrain2D.SkirtType.TOP:
                    Vector3 highestPosInSpline = spline.FindHighestPoint();
                    Vector3 skirtToTestLocalPosTop = new Vector3(0, highestPosInSpline.y + terrain.skirtTopOffsetMagnitude);

                    Vector3 firstToTestTop = new Vector3(points[0].x, skirtToTestLocalPosTop.y);
                    Vector3 lastToTestTop = new Vector3(points[points.Count - 1].x, skirtToTestLocalPosTop.y);

                    points.Add(lastToTestTop);
                    points.Add(firstToTestTop);
                    break;
                case Terrain2D.SkirtType.LEFT:
                    Vector3 leftMostPosInSpline = spline.FindMostLeftPoint();
                    Vector3 skirtToTestLocalPosLeft = new Vector3(leftMostPosInSpline.x - terrain.skirtLeftOffsetMagnitude, 0);

                    Vector3 firstToTestLeft = new Vector3(skirtToTestLocalPosLeft.x, points[0].y);
                    Vector3 lastToTestLeft = new Vector3(skirtToTestLocalPosLeft.x, points[points.Count - 1].y);

                    points.Add(lastToTestLeft);
                    points.Add(firstToTestLeft);
                    break;
                case Terrain2D.SkirtType.RIGHT:
                    Vector3 rightMostPosInSpline = spline.FindMostRightPoint();
                    Vector3 skirtToTestLocalPosRight = new Vector3(rightMostPosInSpline.x + terrain.skirtRightOffsetMagnitude, 0);

                    Vector3 firstToTestRight = new Vector3(skirtToTestLocalPosRight.x, points[0].y);
                    Vector3 lastToTestRight = new Vector3(skirtToTestLocalPosRight.x, points[points.Count - 1].y);

                    points.Add(lastToTestRight);
                    points.Add(firstToTestRight);
                    break;
                    
                case Terrain2D.SkirtType.Y_GLOBAL_POSITION:
                    // The global Y is turned into the spline's local space before both ends are
                    // projected onto it; the X case below works the same way on the other axis.
                    Vector3 skirtToTestLocalPosYGlobal = spline.transform.InverseTransformPoint(0, terrain.skirtPosY, 0);
                    Vector3 firstToTestBottomYGlobal = new Vector3(points[0].x, skirtToTestLocalPosYGlobal.y);
                    Vector3 lastToTestBottomYGlobal = new Vector3(points[points.Count - 1].x, skirtToTestLocalPosYGlobal.y);
                    points.Add(lastToTestBottomYGlobal);
                    points.Add(firstToTestBottomYGlobal);
                    break;
                case Terrain2D.SkirtType.X_GLOBAL_POSITION:
                    Vector3 skirtToTestLocalPosXGlobal = spline.transform.InverseTransformPoint(terrain.skirtPosX, 0, 0);
                    Vector3 firstToTestBottomXGlobal = new Vector3(skirtToTestLocalPosXGlobal.x, points[0].y);
                    Vector3 lastToTestBottomXGlobal = new Vector3(skirtToTestLocalPosXGlobal.x, points[points.Count - 1].y);
                    points.Add(lastToTestBottomXGlobal);
                    points.Add(firstToTestBottomXGlobal);
                    break;
                // Any other skirt type adds no points, so the open path is triangulated as it
                // stands.
                default:
                    break;
            }

            // The bounds include the skirt points, so the UVs and fill tiling cover the whole
            // skirt.
            Bounds bounds = Utils.GetBoundsFromPoints(points);

            // The outline is put in clockwise order before it is used as the outer boundary.
            if (!Utils.ArePointsClockwise(points))
                points.Reverse();

            poly.outside = points;

            //create the uvs by point-relation to bounds
            poly.outsideUVs = Utils.GetUVsFromPointsAndBounds(poly.outside, bounds);

            //pass to mesh
            GameObject polyObj = Poly2Mesh.CreateGameObject(poly, "Polygon");
            // The polygon object takes the material's layer like the other generated objects.
            polyObj.layer = mat.objectLayer;

            //save mesh to destroy afterwards
            Mesh mesh = polyObj.GetComponent<MeshFilter>().sharedMesh;
            // The mesh is subdivided in place and then tracked for ClearAll.
            ApplySubdivision(ref mesh);
            createdMeshes.Add(mesh);

            // A TEXTURE fill gets a tiled copy of the material, a COLOR fill a white texture with
            // a colour; other fill types get no material from here.
            switch (mat.fillType)
            {
                case Terrain2DMaterial.FillType.TEXTURE:
                    ApplyMaterialFill(holder, polyObj, bounds);
                    break;
                case Terrain2DMaterial.FillType.COLOR:
                    ApplyColorFill(holder, polyObj);
                    break;
            }

            return polyObj;
        }

        /// <summary>
        /// Builds the closed fill and returns null when the guards fail. The exterior mode uses the
        /// outline itself in clockwise order; the interior mode puts the outline in as a hole
        /// inside a rectangle grown by exteriorMargin around the outline's bounds.
        /// </summary>
        public GameObject CreatePolygonMeshFromSpline(Terrain2D.Terrain2DMaterialHolder holder, bool exterior = true, float exteriorMargin = 100)
        {
            Terrain2DMaterial mat = holder.terrainMaterial;

            if (spline.GetAllStepPoints().Count < 2 || mat == null ||
                //dont create one if repeat sprite is missing
                (mat.fillType == Terrain2DMaterial.FillType.TEXTURE &&
                    (mat.infoFill.sprite == null || mat.infoFill.sprite.texture == null || mat.infoFill.sprite.texture.wrapMode != TextureWrapMode.Repeat))
               )
            {
                return null;
            }

            Poly2Mesh.Polygon poly = new Poly2Mesh.Polygon();

            List<Vector3> points = new List<Vector3>(spline.GetAllStepPoints());
            //skip last duplicated from bezier curves
            points.RemoveAt(points.Count - 1);

            Vector3 localScale = spline.transform.localScale;

            //fix distortion with scale != 1 on the global gameobject.
            for (int i = 0; i < points.Count; i++)
            {
                // Scaled the same way as the skirt, so the tiling in ApplyMaterialFill can divide
                // by the spline scale.
                Vector3 point = points[i];
                points[i] = new Vector3(point.x * localScale.x, point.y * localScale.y, point.z * localScale.z);
            }

            Bounds bounds = Utils.GetBoundsFromPoints(points);

            // The bounds are measured on the spline points alone, before any outer rectangle
            // exists, so its UVs reach beyond 0..1.
            if (exterior)
            {
                if (!spline.isClockwise)
                    points.Reverse();

                poly.outside = points;

                //create the uvs by point-relation to bounds
                poly.outsideUVs = Utils.GetUVsFromPointsAndBounds(poly.outside, bounds);
            }
            else
            {

                poly.holes.Add(points);
                // For bounds (0,0)..(10,5) and margin 2, the corners are (-2,7), (12,7), (12,-3)
                // and (-2,-3), listed top left, top right, bottom right, bottom left.
                poly.outside = new List<Vector3>
                {
                        new Vector3(bounds.min.x-exteriorMargin, bounds.max.y+exteriorMargin),
                        new Vector3(bounds.max.x+exteriorMargin, bounds.max.y+exteriorMargin),
                        new Vector3(bounds.max.x+exteriorMargin, bounds.min.y-exteriorMargin),
                        new Vector3(bounds.min.x-exteriorMargin, bounds.min.y-exteriorMargin)
                };

                poly.outsideUVs = Utils.GetUVsFromPointsAndBounds(poly.outside, bounds);
                // Each hole gets UVs measured against the same bounds as the outer boundary, so
                // the texture lines up across both.
                poly.holesUVs = new List<List<Vector2>>();

                foreach (List<Vector3> holes in poly.holes)
                {
                    poly.holesUVs.Add(Utils.GetUVsFromPointsAndBounds(holes, bounds));
                }
            }

            //pass to mesh
            GameObject polyObj = Poly2Mesh.CreateGameObject(poly, "Polygon");
            polyObj.layer = mat.objectLayer;

            //save mesh to destroy afterwards
            Mesh mesh = polyObj.GetComponent<MeshFilter>().sharedMesh;
            ApplySubdivision(ref mesh);
            // The mesh is tracked so ClearAll destroys it.
            createdMeshes.Add(mesh);

            switch (mat.fillType)
            {
                case Terrain2DMaterial.FillType.TEXTURE:
                    ApplyMaterialFill(holder, polyObj, bounds);
                    break;
                case Terrain2DMaterial.FillType.COLOR:
                    ApplyColorFill(holder, polyObj);
                    break;
            }

            return polyObj;
        }
        #endregion

        /// <summary>
        /// Assigns a default sprite material when none is set
        /// </summary>
        /// <param name="terrMat"></param>
        public static void SetDefaultMaterial(ref Terrain2DMaterial terrMat)
        {
            // Acts only when the terrain material has no material. The new Material is stored on
            // the Terrain2DMaterial itself and is not added to createdMaterials, so ClearAll
            // leaves it in place.
            if (terrMat.material == null)
            {
                Shader shader = Shader.Find("Custom/Sprite/Diffuse-Layers");
                if (!shader)
                {
                    // If neither shader is found, material stays null and CreateMaterial can then
                    // only copy the holder's own material.
                    shader = Shader.Find("Sprites/Diffuse");
                }

                if (shader)
                {
                    terrMat.material = new Material(shader);
                }
            }
        }

        #region MathHelpers
        /// <summary>
        /// A plain pair of left and right 2D vectors.
        /// </summary>
        public struct CornerHelpers
        {
            public Vector2 left;
            public Vector2 right;

            public CornerHelpers(Vector2 l, Vector2 r)
            {
                left = l;
                right = r;
            }
        }
        #endregion

        #region helpers

        /// <summary>
        /// returns slope percentage (0 -> 1) where 0 is to 0 degree to 45 degree. more than that returns more than 100%;
        /// </summary>
        /// <param name="degree"></param>
        /// <returns></returns>
        private float GetSlopePercent01Degree(float degree)
        {
            // Tangent clamped to 0..3: 30 degrees gives 0.58, 45 gives 1, 80 gives 5.67 clamped to
            // 3, and negative angles give 0.
            return Mathf.Clamp(Mathf.Tan(Mathf.Deg2Rad * degree), 0, 3);
        }

        private float GetSlopePercent01Radian(float rad)
        {
            // Same clamp on a radian input; pi/4 gives 1.
            return Mathf.Clamp(Mathf.Tan(rad), 0, 3);
        }

        public void RandomizeDistortions()
        {
            // Draws new factors for the current step count, so the length check in
            // MorphSpriteToSegment keeps them on the next Refresh; meshes change only when Refresh
            // runs.
            distancePerPoint = new float[spline.GetAllStepPoints().Count];
            for (int x = 0; x < distancePerPoint.Length; x++)
            {
                distancePerPoint[x] = Random.Range(0, terrain.distortion);
            }
        }

        /// <summary>
        /// Snaps terrain.meshSubdivision and writes it back: below 1 becomes 1, 3, 5, 7 and 10 drop
        /// by one, 11 becomes 9 and above 12 becomes 12, so the level used is always 1, 2, 4, 6, 8,
        /// 9 or 12. The mesh is then subdivided at that level.
        /// </summary>
        private void ApplySubdivision(ref Mesh mesh)
        {
            //sanity control, minimum is 1
            if (terrain.meshSubdivision < 1)
                terrain.meshSubdivision = 1;
            //else fix the subdivision
            else if (terrain.meshSubdivision == 3 || terrain.meshSubdivision == 5 || terrain.meshSubdivision == 7 || terrain.meshSubdivision == 10)
                terrain.meshSubdivision -= 1;
            else if (terrain.meshSubdivision == 11)
                terrain.meshSubdivision = 9;
            else if (terrain.meshSubdivision > 12)
                terrain.meshSubdivision = 12;

            //convert mesh to a subdivided one
            Utils.MeshHelper2.Subdivide(mesh, terrain.meshSubdivision);

            //recalculate all
            mesh.RecalculateBounds();
            // Normals and tangents are recalculated for the subdivided vertex set.
            mesh.RecalculateNormals();
            mesh.RecalculateTangents();
        }

        /// <summary>
        /// Returns the texture tiling for a strip. One repeat covers the sprite's scaled size along
        /// the strip, size.y when flip90 and size.x otherwise, and only the along-strip axis of the
        /// result differs from 1.
        /// </summary>
        public static Vector2 GetScaleAfterStretch(MaterialTextureInfo info, float segmentLen, float scale, bool flip90)
        {
            Vector2 scl = Vector2.one;

            float spriteDist = scale * (flip90 ? info.sprite.bounds.size.y : info.sprite.bounds.size.x);
            switch (info.stretchType)
            {
                default:
                // Unknown stretch types fall through to this case.
                case MaterialTextureInfo.SpriteStretchType.ADAPTATIVE:
                    // Whole repeats, rounded up only when the leftover exceeds stretchValue. For
                    // segmentLen 5.3 and spriteDist 2 the ratio is 2.65; stretchValue 0.5 gives 3
                    // repeats, and 0.7 gives 2.
                    float unitsWide = segmentLen / spriteDist;
                    float ceilFloor = unitsWide % 1;

                    unitsWide = (int)unitsWide;
                    //div for 0 crash assertion
                    float wide = ceilFloor <= info.stretchValue ? unitsWide : unitsWide + 1;
                    // A segment shorter than one repeat whose leftover does not round up would
                    // give 0, so at least one repeat is used.
                    if (wide <= 0) wide = 1;
                    scl = flip90 ? new Vector2(1, wide) : new Vector2(wide, 1);
                    break;
                case MaterialTextureInfo.SpriteStretchType.CONTINUOUS:
                    // Continuous tiling keeps the fraction, so 2.65 stays 2.65 and the sprite is
                    // cut at the end.
                    float wide2 = segmentLen / spriteDist;
                    scl = flip90 ? new Vector2(1, wide2) : new Vector2(wide2, 1);
                    break;
            }

            return scl;
        }

        /// <summary>
        /// Two-layer mode sets the sorting layer and an order offset by
        /// terrain.additiveSortInLayer. Z depth mode adds its z to the local position, so calling
        /// it twice would add the offset twice. Other modes change nothing.
        /// </summary>
        public void ApplyOrder(GameObject obj, Renderer renderer, Terrain2DMaterial terrMat, TerrainType segmentType, bool isCorner = false)
        {
            switch (terrMat.renderOrderType)
            {
                case Terrain2DMaterial.RenderOrderType.LAYERS_2D:
                    renderer.sortingLayerID = isCorner ? terrMat.layersAndSorting.cornersLayer : terrMat.GetSortingLayer(segmentType);
                    renderer.sortingOrder = terrain.additiveSortInLayer + (isCorner ? terrMat.layersAndSorting.cornerOrder : terrMat.GetOrderInLayer(segmentType));
                    break;
                case Terrain2DMaterial.RenderOrderType.Z_DEPTH_3D:
                    float zDepth = isCorner ? terrMat.z_depthSorting.cornerZ : terrMat.GetZDepth(segmentType);
                    obj.transform.localPosition = obj.transform.localPosition + new Vector3(0, 0, zDepth);
                    break;
            }
        }
        #endregion

        #region appliers
        /// <summary>
        /// Copies the holder's material if set, otherwise the terrain material's, and tracks the
        /// copy; returns null when neither exists.
        /// </summary>
        public Material CreateMaterial(Terrain2D.Terrain2DMaterialHolder holder)
        {
            if (holder.material)
            {
                Material mat = new Material(holder.material);
                createdMaterials.Add(mat);
                return mat;
            }
            else if (holder.terrainMaterial.material)
            {
                Material mat = new Material(holder.terrainMaterial.material);
                createdMaterials.Add(mat);
                return mat;
            }
            return null;
        }

        private void ApplyMaterialCorner(Terrain2D.Terrain2DMaterialHolder holder, Renderer renderer, Sprite spr)
        {
            Terrain2DMaterial mat = holder.terrainMaterial;
            // Gives the terrain material a default material when it has none, so CreateMaterial
            // has something to copy.
            SetDefaultMaterial(ref mat);

            //create a custom material unique to this gameobject
            Material copy = CreateMaterial(holder);
            if (copy)
            {
                if (copy.HasProperty("_MainTex"))
                {
                    // A corner shows the sprite's texture once, with no tiling.
                    copy.SetTexture("_MainTex", spr.texture);
                    copy.mainTextureScale = Vector2.one;
                }

                if (holder.useTint)
                {
                    copy.SetColor("_TintColor", holder.tint);
                    copy.SetColor("_Color", holder.tint);
                }
                renderer.material = copy;
            }
        }

        private void ApplyMaterialSegment(Terrain2D.Terrain2DMaterialHolder holder, MaterialTextureInfo textureInfo, float segmentLen, bool isFlip90, Renderer renderer)
        {
            Terrain2DMaterial mat = holder.terrainMaterial;
            // As for corners, this gives CreateMaterial a source when the holder has no material
            // of its own.
            SetDefaultMaterial(ref mat);

            //create a custom material unique to this gameobject
            Material copy = CreateMaterial(holder);
            if (copy)
            {
                if (copy.HasProperty("_MainTex"))
                {
                    copy.SetTexture("_MainTex", textureInfo.sprite.texture);
                    // Sets the texture repeats along the strip from the segment length and stretch
                    // type; isFlip90 picks the sprite axis measured.
                    copy.mainTextureScale = GetScaleAfterStretch(textureInfo, segmentLen, mat.scale, isFlip90);
                }

                if (holder.useTint)
                {
                    copy.SetColor("_TintColor", holder.tint);
                    copy.SetColor("_Color", holder.tint);
                }
                renderer.material = copy;
            }
        }

        private void ApplyMaterialFill(Terrain2D.Terrain2DMaterialHolder holder, GameObject obj, Bounds boundsSpline)
        {
            Terrain2DMaterial mat = holder.terrainMaterial;
            SetDefaultMaterial(ref mat);

            //create a custom material unique to this gameobject
            Material copy = CreateMaterial(holder);
            if (copy)
            {
                if (copy.HasProperty("_MainTex"))
                {

                    // Each fill scale axis is kept at 0.0001 or more and written back, so the
                    // divisions below never divide by zero.
                    mat.infoFill.scale = new Vector2
                        (Mathf.Clamp(mat.infoFill.scale.x, 0.0001f, float.MaxValue),
                         Mathf.Clamp(mat.infoFill.scale.y, 0.0001f, float.MaxValue));

                    Vector2 spriteSize = mat.infoFill.sprite.textureRect.size;
                    Vector2 mainTextureScale = Vector2.zero;

                    // Sets repeats from the bounds size divided by the sprite size in units
                    // (pixels divided by pixels per unit) and by the fill scale. For example, a 10
                    // wide shape at spline scale 2 has bounds 20; a 128 px sprite at 64 ppu is 2
                    // units, so 20/2 = 10, and dividing by the scale below gives 5.
                    mainTextureScale.x = boundsSpline.size.x / spriteSize.x / mat.infoFill.scale.x * mat.infoFill.sprite.pixelsPerUnit;
                    mainTextureScale.y = boundsSpline.size.y / spriteSize.y / mat.infoFill.scale.y * mat.infoFill.sprite.pixelsPerUnit;

                    //UPDATE: DIVIDE BY THE PARENT SCALE
                    mainTextureScale.x /= spline.transform.localScale.x;
                    mainTextureScale.y /= spline.transform.localScale.y;

                    copy.mainTextureScale = mainTextureScale;
                    copy.SetTexture("_MainTex", mat.infoFill.sprite.texture);
                    // The fill offset moves the tiled texture within the polygon.
                    copy.SetTextureOffset("_MainTex", mat.infoFill.offset);
                }

                MeshRenderer renderer = obj.GetComponent<MeshRenderer>();
                if (holder.useTint)
                {
                    // Each colour property is set only if the shader has it.
                    if (copy.HasProperty("_TintColor"))
                    {
                        copy.SetColor("_TintColor", holder.tint);
                    }
                    if (copy.HasProperty("_Color"))
                    {
                        copy.SetColor("_Color", holder.tint);
                    }
                }
                renderer.material = copy;
            }
        }

        private void ApplyColorFill(Terrain2D.Terrain2DMaterialHolder holder, GameObject obj)
        {
            Terrain2DMaterial mat = holder.terrainMaterial;

            //create a custom material unique to this gameobject
            Material copy = CreateMaterial(holder);
            if (copy)
            {
                if (copy.HasProperty("_MainTex"))
                {
                    // A white texture lets the colour alone decide the fill's appearance.
                    copy.SetTexture("_MainTex", Texture2D.whiteTexture);
                }

                //if material AND color
                if (holder.useTint)
                {
                    // RGB is averaged and alpha multiplied. For example, tint (1,0,0,1) with fill
                    // (0,0,1,0.5) gives (0.5,0,0.5,0.5).
                    Color mix = new Color((holder.tint.r + mat.ColorFill.r) / 2f, (holder.tint.g + mat.ColorFill.g) / 2f, (holder.tint.b + mat.ColorFill.b) / 2f, (holder.tint.a * mat.ColorFill.a));
                    copy.SetColor("_TintColor", mix);
                    copy.SetColor("_Color", mix);
                }
                else
                {
                    copy.SetColor("_TintColor", mat.ColorFill);
                    copy.SetColor("_Color", mat.ColorFill);
                }

                MeshRenderer renderer = obj.GetComponent<MeshRenderer>();
                // The copy is set on the polygon's own MeshRenderer.
                renderer.material = copy;
            }
        }
        #endregion
    }

}
