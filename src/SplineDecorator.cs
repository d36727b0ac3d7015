/*
 * Fills a spline's terrain with sprite or prefab decorations from a DecorationMaterial and
 * rebuilds them under one child node whenever the base class's update callback runs. Redecorate
 * first destroys the earlier output and any tinted material copies, and restarts one randomizer
 * per decoration group. It then handles each enabled group in one of two ways: distributed modes
 * place a fixed count at even fractions of the spline, while contiguous and random modes walk each
 * terrain segment and place decorations one after another. Choice, scale, flip, offset and render
 * order all read and advance either the group's randomizer or the per-terrain-type counters in
 * orderedIndices, so changing the order or number of those reads shifts which value every later
 * decoration gets. Each spawned object gets its tint, material override, sorting order or z depth,
 * and an offset along its rotated up axis, and is then parented under a node for its group.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Tordavan
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Terrain2DArchitecture))]
    public class SplineDecorator : SplineModifierWithCallbacks
    {

        #region Vars

        /// <summary>
        /// Name of the child node that holds everything this component generates; Clear and
        /// RandomizeDecorationGroup look it up by this name.
        /// </summary>
        static string decorationNodeName = "Decorations";
        [SerializeField] public DecorationMaterial decoMat;

        /// <summary>
        /// Overlay colour applied to every decoration when useTint is set; ApplyTint averages it
        /// with a decoration's own tint when both are active.
        /// </summary>
        [ColorUsage(true)] public Color tint = new Color(1, 1, 1, 1);

        // decoration group randomizer
        [SerializeField]
        Dictionary<DecorationGroup, DecorationGroupRandomizer> decorationGroupRandomizers =
            new Dictionary<DecorationGroup, DecorationGroupRandomizer>();

        [HeaderAttribute("Overlay Color")] public bool useTint;
        /// <summary>
        /// Added to every sortingOrder that ApplyOrder writes in LAYERS_2D mode, shifting all of
        /// this spline's decorations together.
        /// </summary>
        public int additiveSortInLayer;
        /// <summary>
        /// When set, replaces the shared material of every spawned renderer before tinting, so
        /// ApplyTint copies this material rather than the prefab's own.
        /// </summary>
        public Material material;
        /// <summary>
        /// Material copies made by ApplyTint for non-sprite renderers; Clear destroys them, so
        /// every copy must be recorded here.
        /// </summary>
        public List<Material> createdMaterials = new List<Material>();
        /// <summary>
        /// Sequential counters per terrain type for SORT groups, which MoveToNextDecoration
        /// increments; ResetOrderedIndices must fill all five keys first or the indexer throws.
        /// </summary>
        public Dictionary<TerrainType, int> orderedIndices = new Dictionary<TerrainType, int>();

        [Serializable]
        public struct SplineDecorationData
        {
            /// <summary>
            /// Null means no decoration fits at this point, and DecorateSegment stops that segment
            /// on it.
            /// </summary>
            public Decoration decoration;
            public float scale;
            /// <summary>
            /// Half the decoration's width expressed as a fraction of the spline length (0 to 1),
            /// not in world units.
            /// </summary>
            public float halfWidth;
            /// <summary>
            /// halfWidth enlarged by the group margin, e.g. halfWidth 0.02 with margin 0.5 gives
            /// 0.03.
            /// </summary>
            public float halfWidthPlusMargin;
            public Vector3 dir;
            public Vector3 pos;
            /// <summary>
            /// Degrees from the +Y axis toward +X, as Atan2(dir.x, dir.y) gives; DecorateSegment
            /// turns it into 90 - angle.
            /// </summary>
            public float angle;
            public TerrainType middleType;
            public TerrainType beginType;
            public bool flipX;

            /// <summary>
            /// Resets to the "nothing placed" state that GetNextDecoration returns; note that flipX
            /// becomes true and scale becomes 1, so callers must check decoration, not these
            /// fields.
            /// </summary>
            public void Clear()
            {
                decoration = null;
                scale = 1f;
                halfWidth = halfWidthPlusMargin = 0f;
                dir = Vector3.zero;
                pos = Vector3.zero;
                angle = 0f;
                middleType = TerrainType.NONE;
                beginType = TerrainType.NONE;
                flipX = true;
            }
        }

        #endregion

        #region Setup and callbacks

        /// <summary>
        /// Clear runs after the base reset so that objects and materials generated for the old
        /// settings do not remain as orphans.
        /// </summary>
        protected override void Reset()
        {
            base.Reset();
            Clear();
        }

        protected override void OnDestroy()
        {
            decoMat = null;
            base.OnDestroy();
        }

        /// <summary>
        /// Base-class callback that lets the decoration material drop its cached data before the
        /// next rebuild.
        /// </summary>
        protected override void ImmediateCallback()
        {
            if (decoMat)
            {
                decoMat.Purge();
            }
        }

        protected override void OnUpdateCallback()
        {
            Redecorate();
        }

        #endregion

        #region Redecorator

        /// <summary>
        /// Full rebuild: the old output is cleared before any guard, so a component that is
        /// disabled or has no material ends up with no decorations rather than stale ones.
        /// </summary>
        public void Redecorate()
        {
            Clear();
            RefreshComponents();
            // Restarting the randomizers before placement makes each group read its value sequence
            // from the start on every rebuild.
            RestartDecorationGroupRandomizers();
            if (spline == null || arch == null || decoMat == null || decoMat.groupHolders == null ||
                decoMat.groupHolders.Count == 0 || !isActiveAndEnabled)
            {
                return;
            }

            spline.RefreshIfMissingData();
            arch.RefreshIfMissingData();
            // Output goes under the spline's transform; groups reuse child nodes named "Group:
            // <name>" beneath it.
            Transform allDecorationsNode = Utils.CreateOrFindChildNode(spline.transform, decorationNodeName);
            
            // PROCESS EACH DECORATION GROUP
            foreach (var h in decoMat.groupHolders)
            {
                // Skips null holders, holders that are not enabled, and groups with nothing to
                // place.
                if (h == null || !h.IsEnabledAndActiveForEveryone() || h.group.IsEmpty())
                {
                    continue;
                }

                // Fills the sorting or depth pool that ApplyOrder draws from, once per group.
                ResetDepthIndexes(h.group);
                // Shared across segments so that maxObjects limits the whole group, not each
                // segment.
                int amountCreated = 0;
                switch (h.group.distributionType)
                {
                    case DecorationGroup.DistributionType.DISTRIBUTED_AND_EDGES:
                    case DecorationGroup.DistributionType.DISTRIBUTED:
                    case DecorationGroup.DistributionType.DISTRIBUTED_FOR_LOOP:
                        DecorateDistributed(h.group, allDecorationsNode);
                        break;
                    case DecorationGroup.DistributionType.CONTIGUOUS:
                    case DecorationGroup.DistributionType.RANDOM:
                        // PROCESS EACH TERRAIN SEGMENT
                        foreach (var s in arch.segmentsInfo)
                        {
                            // A segment is skipped only when the group has nothing for its type
                            // and the segment is either NONE or the group is already at its cap;
                            // DecorateSegment itself returns 0 for NONE segments.
                            if (h.group.IsEmpty(s.type) &&
                                (s.type == TerrainType.NONE || amountCreated >= h.group.maxObjects))
                            {
                                continue;
                            }

                            amountCreated += DecorateSegment(h.group, s, allDecorationsNode, amountCreated);
                        }

                        break;
                }
            }

            // Empties the depth pool so that ApplyOrder calls made outside a rebuild refill it for
            // their own group.
            indexesDepthZ = new List<int>();
        }

        /// <summary>
        /// Places distributedAmount decorations at even fractions of the whole spline, ignoring
        /// segment boundaries, and picks each decoration by the terrain type found at its point.
        /// </summary>
        void DecorateDistributed(DecorationGroup group, Transform allDecorationsNode)
        {
            ResetOrderedIndices();
            int begin = 0;
            int end = 0;
            int divisor = 1;
            switch (group.distributionType)
            {
                // Edges mode includes both ends: amount 5 gives divisor 4, step 0.25, and
                // positions 0, 0.25, 0.5, 0.75, 1.
                case DecorationGroup.DistributionType.DISTRIBUTED_AND_EDGES:
                    begin = 0;
                    end = group.distributedAmount;
                    divisor = group.distributedAmount - 1;
                    break;
                // Ends are excluded: amount 3 gives divisor 4 and positions 0.25, 0.5, 0.75.
                case DecorationGroup.DistributionType.DISTRIBUTED:
                    begin = 1;
                    end = group.distributedAmount + 1;
                    divisor = group.distributedAmount + 1;
                    break;
                // Loop mode skips 0 and includes 1: amount 4 gives divisor 4 and positions 0.25,
                // 0.5, 0.75, 1, so the shared start and end point of a closed spline is used once.
                case DecorationGroup.DistributionType.DISTRIBUTED_FOR_LOOP:
                    begin = 1;
                    end = group.distributedAmount + 1;
                    divisor = group.distributedAmount;
                    break;
            }

            // Edges mode with amount 1 gives divisor 0; forcing 1 avoids a division by zero and
            // yields the single position 0.
            if (divisor == 0)
            {
                divisor = 1;
            }

            float step = 1f / divisor;
            if (group.distributedAmount == 1 && group.distributionType == DecorationGroup.DistributionType.DISTRIBUTED)
            {
                begin = 1;
                end = 2;
                step = 0.5f;
            }

            Transform g = Utils.CreateOrFindChildNode(allDecorationsNode, "Group: " + (group.name));
            // Only the x scale of the spline's transform scales decorations, so non-uniform spline
            // scaling is not reflected.
            float globalScale = spline.transform.localScale.x;
            // The loop index itself is compared with maxObjects, so with begin 1 and maxObjects 3
            // only i = 1 and 2 are placed.
            for (var i = begin; i < end; i++)
            {
                if (i >= group.maxObjects)
                {
                    break;
                }

                float splineV = step * i;

                // The spline position is turned into world space; because the object is unparented
                // when it is positioned, its localPosition equals this world point.
                Vector3 pos = spline.transform.TransformPoint(spline.GetPositionFromLength01(splineV));
                TerrainType type = arch.GetTerrainTypeFromSplineLength01(splineV);
                Decoration deco = GetCurrentDecoration(group, type);
                // Advances the counter for this terrain type and also the group-wide NONE stream,
                // which scale, flip, offset and depth read from.
                MoveToNextDecoration(group, type);
                MoveToNextDecoration(group, TerrainType.NONE);
                // ITERATE TO NEXT DECORATION

                // SPAWN!
                if (deco != null)
                {
                    // Scale is the decoration's random scale times the group's random scale times
                    // the spline's x scale, e.g. 1.2 * 0.5 * 2 = 1.2; defaults force the
                    // decoration factor to 1.
                    float scale = (deco.allDefault || deco.defaultScale)
                        ? 1f
                        : deco.minScale + (deco.maxScale - deco.minScale) * GetCurrentFloat01FromGroup(group, type);
                    float scaleGroup = group.minScale + (group.maxScale - group.minScale) *
                        GetCurrentFloat01FromGroup(group, TerrainType.NONE);
                    float finalScale = scale * scaleGroup * globalScale;
                    // Negative x scale mirrors the object when a coin flip from the NONE stream is
                    // above 0.5.
                    bool flip = deco.randomFlipX && GetCurrentFloat01FromGroup(group, TerrainType.NONE) > 0.5f;

                    Vector3 dir = arch.GetDirectionFromLength01(splineV);
                    // Converts the tangent to a z rotation: dir (1,0) gives Atan2 = 90 and a
                    // standard angle of 0 (no turn), and dir (0,1) gives 0 and a turn of 90.
                    float toDegreeAngle = Mathf.Atan2(dir.x, dir.y) * Mathf.Rad2Deg;
                    float standardDegreeAngle = 90 - toDegreeAngle;

                    // SPRITE
                    if (deco.spr)
                    {
                        GameObject objSprite = new GameObject("(decoration) " + deco.spr.name);

                        SpriteRenderer sr = objSprite.AddComponent<SpriteRenderer>();
                        sr.sprite = deco.spr;

                        objSprite.transform.localPosition = pos;
                        objSprite.transform.localScale = new Vector3((flip) ? -finalScale : finalScale,
                            finalScale,
                            finalScale);

                        // Read after scaling and before rotating, so the height includes the scale
                        // and is not inflated by the rotated bounds.
                        var spriteHeight = sr.bounds.size.y;

                        objSprite.transform.rotation = spline.transform.rotation;
                        objSprite.transform.Rotate(new Vector3(0, 0, standardDegreeAngle));
                        if (group.setGameObjectLayer)
                        {
                            objSprite.layer = group.layer;
                        }

                        // Runs after the rotation so the offset moves the object along its rotated
                        // up axis, away from the surface.
                        ApplyOffset(group, deco, objSprite, spriteHeight);

                        // Parenting after positioning keeps the world position, because assigning
                        // transform.parent preserves world placement.
                        objSprite.transform.parent = g.transform;

                        // material override
                        if (material != null)
                        {
                            sr.sharedMaterial = material;
                        }

                        // The SpriteRenderer overload of ApplyTint is chosen here, so sprites are
                        // tinted through their colour and no material copy is made.
                        ApplyTint(sr, useTint, tint, deco.useTint, deco.tint, deco.allDefault);
                        ApplyOrder(group, objSprite, sr);
                    }

                    if (deco.objToInstantiate)
                    {
                        GameObject objSprite = Instantiate(deco.objToInstantiate);
                        if (group.setGameObjectLayer)
                        {
                            objSprite.layer = group.layer;
                        }

                        // Nested terrain objects inside the prefab rebuild themselves before their
                        // renderers are collected.
                        foreach (var child in objSprite.GetComponentsInChildren<Terrain2D>())
                        {
                            child.Refresh(false);
                        }

                        // apply object to field position
                        objSprite.transform.localPosition = pos;

                        // Color / Material:
                        List<Renderer> renderers = new List<Renderer>();
                        // Collects the root renderer first, then every other renderer below it;
                        // GetComponentsInChildren also returns the root, hence the inequality
                        // check that avoids handling it twice.
                        Renderer fieldRenderer = objSprite.GetComponent<Renderer>();
                        if (fieldRenderer)
                        {
                            renderers.Add(fieldRenderer);
                        }

                        foreach (var rend in objSprite.GetComponentsInChildren<Renderer>())
                        {
                            if (rend != fieldRenderer)
                            {
                                renderers.Add(rend);
                            }
                        }

                        foreach (var rend in renderers)
                        {
                            // material override
                            if (material != null)
                            {
                                rend.sharedMaterial = material;
                            }

                            ApplyTint(rend, useTint, tint, deco.useTint, deco.tint, deco.allDefault);
                            // Called once per renderer, so each renderer takes its own sorting
                            // value from the pool.
                            ApplyOrder(group, objSprite, rend);
                        }

                        var objBounds = deco.GetBounds();

                        objSprite.transform.localScale = new Vector3((flip) ? -finalScale : finalScale, finalScale,
                            finalScale);
                        // The prefab's unscaled bounds height times the scale; a zero height
                        // becomes 1 so that the offset still has a unit to multiply.
                        var spriteHeight = objBounds.size.y * finalScale;
                        if (spriteHeight == 0)
                        {
                            spriteHeight = 1;
                        }

                        objSprite.transform.rotation = spline.transform.rotation;
                        objSprite.transform.Rotate(new Vector3(0, 0, standardDegreeAngle));
                        ApplyOffset(group, deco, objSprite, spriteHeight);
                        objSprite.transform.parent = g.transform;
                    }
                }
            }
        }

        /// <summary>
        /// Places decorations one after another along a single terrain segment and returns how many
        /// it created; amountCreated counts those made earlier in the group so that the total stays
        /// under maxObjects.
        /// </summary>
        int DecorateSegment(DecorationGroup group, SplineSegmentInfo segment, Transform allDecorationsNode,
            int amountCreated)
        {
            if (segment.type == TerrainType.NONE)
            {
                return 0;
            }

            ResetOrderedIndices();
            Transform g = Utils.CreateOrFindChildNode(allDecorationsNode, "Group: " + (group.name));

            // Writes the clamped density back into the group, keeping the later division between
            // 0.001 and 20.
            group.density = Mathf.Clamp(group.density, 0.001f, 20f);
            float contiguousSpace = 0f;

            // Cumulative positions of the spline points as fractions of the length; the segment's
            // begin and end point indices map it to the range of lengths to fill.
            List<float> stepLengths = spline.GetAllStepLenghts01();
            float minLength = stepLengths[segment.begin];
            float maxLength = stepLengths[segment.end];

            int f = amountCreated;
            for (; f < group.maxObjects && minLength < maxLength; f++)
            {
                // Only the first decoration of the group (f == 0) is inset by just its half width
                // instead of its half width plus margin.
                SplineDecorationData r = GetNextDecoration(group, minLength, segment.type, f == 0);
                if (r.decoration == null)
                {
                    // No decoration fits here (end of spline, terrain type change, or nothing
                    // available), so the segment ends early and returns the count made so far.
                    return f - amountCreated;
                }

                MoveToNextDecoration(group, segment.type);

                float addedLength = 0f;
                switch (group.distributionType)
                {
                    case DecorationGroup.DistributionType.CONTIGUOUS:
                    {
                        // Advances past this decoration so the next one sits flush with its
                        // margin. With halfWidth 0.02, margin 0.03 and a start of 0.10: the first
                        // centre is at 0.12, the next start is at 0.15, and the next centre is at
                        // 0.18.
                        addedLength = f == 0
                            ? r.halfWidthPlusMargin + r.halfWidth
                            : r.halfWidthPlusMargin * 2;
                        break;
                    }
                    case DecorationGroup.DistributionType.RANDOM:
                    {
                        // In random mode the step is a random fraction of the width, and a spacing
                        // value builds up until a larger jump is added.
                        float randFloat = GetCurrentFloat01FromGroup(group, r.middleType);
                        float probability = 0.0001f + randFloat;
                        float minProbability = 1f - probability;
                        contiguousSpace += minProbability;
                        // E.g. random 0.2 gives a probability of about 0.2001 and adds 0.7999 to
                        // the spacing; with margin 0.03 and density 1 the step is 0.2001 * 0.03 *
                        // 1.5 = 0.009.
                        addedLength = probability * r.halfWidthPlusMargin * 1.5f / group.density;

                        // When the built-up spacing exceeds the probability, the step is
                        // stretched, more for higher probabilities: in the example 0.7999 >
                        // 0.2001, so the step becomes about 0.009 * 1.2 = 0.0108 and the spacing
                        // resets.
                        if (contiguousSpace > probability)
                        {
                            if (probability < 0.3f)
                            {
                                addedLength *= (1 + probability);
                            }
                            else if (probability < 0.5f)
                            {
                                addedLength *= (6 * probability);
                            }
                            else
                            {
                                addedLength *= (8 * probability);
                            }

                            contiguousSpace = 0;
                        }

                        break;
                    }
                    case DecorationGroup.DistributionType.DISTRIBUTED_AND_EDGES:
                    case DecorationGroup.DistributionType.DISTRIBUTED:
                    case DecorationGroup.DistributionType.DISTRIBUTED_FOR_LOOP:
                    {
                        addedLength = f == 0 ? r.halfWidthPlusMargin + r.halfWidth : r.halfWidthPlusMargin * 2;
                        break;
                    }
                }

                // Converts the tangent angle to a z rotation as in DecorateDistributed, then
                // clamps it unless defaults are used: a maxRotation of 30 turns a 60 degree slope
                // into 30.
                float standardAngle = 90 - r.angle;
                if (!r.decoration.allDefault && !r.decoration.defaultRotation)
                {
                    standardAngle = Mathf.Clamp(standardAngle, -r.decoration.maxRotation, r.decoration.maxRotation);
                }

                if (r.decoration.spr)
                {
                    GameObject objSprite = new GameObject("(decoration) " + r.decoration.spr.name);

                    SpriteRenderer sr = objSprite.AddComponent<SpriteRenderer>();
                    sr.sprite = r.decoration.spr;

                    objSprite.transform.localPosition = r.pos;
                    objSprite.transform.localScale = new Vector3((r.flipX) ? -r.scale : r.scale,
                        r.scale,
                        r.scale);

                    var spriteHeight = sr.bounds.size.y;

                    objSprite.transform.rotation = spline.transform.rotation;
                    objSprite.transform.Rotate(new Vector3(0, 0, standardAngle));
                    if (group.setGameObjectLayer)
                    {
                        objSprite.layer = group.layer;
                    }

                    // In this path the render order is applied before the offset and parenting, so
                    // a z-depth shift is added while the object is still in world space.
                    ApplyOrder(group, objSprite, sr);

                    ApplyOffset(group, r.decoration, objSprite, spriteHeight);

                    objSprite.transform.parent = g.transform;

                    // material override
                    if (material != null)
                    {
                        sr.sharedMaterial = material;
                    }

                    ApplyTint(sr, useTint, tint, r.decoration.useTint, r.decoration.tint, r.decoration.allDefault);
                }

                if (r.decoration.objToInstantiate)
                {
                    GameObject objSprite = Instantiate(r.decoration.objToInstantiate);
                    if (group.setGameObjectLayer)
                    {
                        objSprite.layer = group.layer;
                    }

                    foreach (var child in objSprite.GetComponentsInChildren<Terrain2D>())
                    {
                        child.Refresh(false);
                    }

                    // apply object to field position
                    objSprite.transform.localPosition = r.pos;

                    // Color / Material:
                    List<Renderer> renderers = new List<Renderer>();
                    Renderer fieldRenderer = objSprite.GetComponent<Renderer>();
                    if (fieldRenderer)
                    {
                        renderers.Add(fieldRenderer);
                    }

                    foreach (var rend in objSprite.GetComponentsInChildren<Renderer>())
                    {
                        if (rend != fieldRenderer)
                        {
                            renderers.Add(rend);
                        }
                    }

                    foreach (var rend in renderers)
                    {
                        // material override
                        if (material != null)
                        {
                            rend.sharedMaterial = material;
                        }

                        ApplyTint(rend, useTint, tint, r.decoration.useTint, r.decoration.tint,
                            r.decoration.allDefault);
                        ApplyOrder(group, objSprite, rend);
                    }

                    var objBounds = r.decoration.GetBounds();

                    objSprite.transform.localScale = new Vector3((r.flipX) ? -r.scale : r.scale, r.scale,
                        r.scale);
                    // As in the distributed path, a zero-height prefab uses 1 as its offset unit.
                    var spriteHeight = objBounds.size.y * r.scale;
                    if (spriteHeight == 0)
                    {
                        spriteHeight = 1;
                    }

                    objSprite.transform.rotation = spline.transform.rotation;
                    objSprite.transform.Rotate(new Vector3(0, 0, standardAngle));
                    ApplyOffset(group, r.decoration, objSprite, spriteHeight);
                    objSprite.transform.parent = g.transform;
                }

                // minLength advances after every decoration, and the loop stops once it reaches
                // the segment end.
                minLength += addedLength;
            }

            return f - amountCreated;
        }

        /// <summary>
        /// Measures and positions the next decoration at currLength, reading the group's scale and
        /// flip values; it returns cleared data when no decoration is valid, when it would pass the
        /// spline end, or when it would cross into another terrain type.
        /// </summary>
        public SplineDecorationData GetNextDecoration(DecorationGroup group, float currLength, TerrainType terrtype,
            bool isFirst)
        {
            var globalScale = spline.transform.localScale;
            float splineLength = spline.Length;
            Decoration deco = GetCurrentDecoration(group, terrtype);
            if (deco == null || !deco.IsValid())
            {
                SplineDecorationData empty = new SplineDecorationData();
                empty.Clear();
                return empty;
            }

            // Prefab bounds of zero are given a 0.1 size so that halfWidth is non-zero and the
            // segment loop keeps advancing.
            Bounds decoBounds;
            if (deco.objToInstantiate != null)
            {
                decoBounds = deco.GetBounds();
                if (decoBounds.size == Vector3.zero)
                {
                    decoBounds.size = Vector3.one * 0.1f;
                }
            }
            else
            {
                decoBounds = deco.spr.bounds;
            }

            float scale = (deco.allDefault || deco.defaultScale)
                ? 1f
                : deco.minScale + (deco.maxScale - deco.minScale) * GetCurrentFloat01FromGroup(group, terrtype);
            float scaleGroup = group.minScale + (group.maxScale - group.minScale) *
                GetCurrentFloat01FromGroup(group, TerrainType.NONE);
            // Flip is read after this advance, so it uses a different NONE value than the group
            // scale.
            MoveToNextDecoration(group, TerrainType.NONE);

            float beginScale = Mathf.Abs(scale * scaleGroup * globalScale.x);
            SplineDecorationData r = new SplineDecorationData
            {
                beginType = terrtype,
                decoration = deco,
                scale = scale * scaleGroup * globalScale.x,
                flipX = deco.randomFlipX && GetCurrentFloat01FromGroup(group, TerrainType.NONE) > 0.5f,
                halfWidth = decoBounds.size.x * beginScale * 0.5f / (splineLength * Mathf.Abs(globalScale.x)),
            };
            r.halfWidthPlusMargin = r.halfWidth * (1 + group.margin);
            float addedDirection = isFirst ? r.halfWidth : r.halfWidthPlusMargin;
            // The centre would lie past the end of the spline, so there is no room.
            if (currLength + addedDirection > 1f)
            {
                r.Clear();
                return r;
            }

            r.pos = spline.transform.TransformPoint(spline.GetPositionFromLength01(currLength + addedDirection));
            r.dir = arch.GetDirectionFromLength01(currLength + addedDirection);
            r.angle = Mathf.Atan2(r.dir.x, r.dir.y) * Mathf.Rad2Deg;

            r.middleType = arch.GetTerrainTypeFromSplineLength01(currLength + addedDirection);
            // Samples the terrain type at the start and end of the footprint; if either differs
            // from the requested type, the decoration would straddle a type change and is
            // rejected.
            TerrainType typestart = arch.GetTerrainTypeFromSplineLength01(currLength + r.halfWidthPlusMargin);
            TerrainType typeend =
                arch.GetTerrainTypeFromSplineLength01(currLength + r.halfWidthPlusMargin + r.halfWidth);
            MoveToNextDecoration(group, TerrainType.NONE);

            if (terrtype != typeend || typestart != typeend)
            {
                r.Clear();
                return r;
            }

            return r;
        }

        /// <summary>
        /// Works out the final colour from the group and decoration tints; sprites get it as their
        /// colour, while other renderers get a tracked copy of their shared material with the
        /// colour set on two common property names.
        /// </summary>
        void ApplyTint(Renderer r, bool useTintGroup, Color tintGroup, bool useTintDeco, Color tintDeco,
            bool allDefaultDeco)
        {
            if (r == null)
            {
                return;
            }

            Color finalTint;
            if (useTintGroup)
            {
                if (allDefaultDeco || !useTintDeco)
                {
                    finalTint = tintGroup;
                }
                else
                {
                    // Both tints active gives their average, e.g. red (1,0,0,1) and blue (0,0,1,1)
                    // give (0.5,0,0.5,1).
                    finalTint = tintGroup * 0.5f + tintDeco * 0.5f;
                }
            }
            else
            {
                if (allDefaultDeco || !useTintDeco)
                {
                    finalTint = Color.white;
                }
                else
                {
                    finalTint = tintDeco;
                }
            }

            SpriteRenderer sr = r as SpriteRenderer;
            if (sr)
            {
                sr.color = finalTint;
            }
            else if (r.sharedMaterial != null)
            {
                // A new material per renderer keeps the tint from changing the shared asset; the
                // copy is stored in createdMaterials so that Clear can destroy it.
                Material m = new Material(r.sharedMaterial);
                m.SetColor("_TintColor", finalTint);
                m.SetColor("_Color", finalTint);
                createdMaterials.Add(m);
                r.material = m;
            }
        }

        /// <summary>
        /// Same colour rules as the overload above, for call sites whose argument is already typed
        /// as SpriteRenderer.
        /// </summary>
        void ApplyTint(SpriteRenderer r, bool useTintGroup, Color tintGroup, bool useTintDeco, Color tintDeco,
            bool allDefaultDeco)
        {
            if (r == null)
            {
                return;
            }

            Color finalTint;
            if (useTintGroup)
            {
                if (allDefaultDeco || !useTintDeco)
                {
                    finalTint = tintGroup;
                }
                else
                {
                    finalTint = tintGroup * 0.5f + tintDeco * 0.5f;
                }
            }
            else
            {
                if (allDefaultDeco || !useTintDeco)
                {
                    finalTint = Color.white;
                }
                else
                {
                    finalTint = tintDeco;
                }
            }

            r.color = finalTint;
        }

        #endregion

        #region Decoration Randomization

        /// <summary>
        /// Only discards and recreates the randomizers; a separate rebuild is needed for the change
        /// to show.
        /// </summary>
        public void RandomizeDecorations()
        {
            RestartDecorationGroupRandomizers(true);
        }

        /// <summary>
        /// SORT groups take the decoration at the per-type sequential counter, and all other order
        /// types use the randomizer's current index; groups without a randomizer yield null.
        /// </summary>
        public Decoration GetCurrentDecoration(DecorationGroup group, TerrainType terrainType)
        {
            if (decorationGroupRandomizers.ContainsKey(group))
            {
                switch (group.orderType)
                {
                    case DecorationGroup.OrderType.SORT:
                    {
                        int orderedIndex = orderedIndices[terrainType];
                        return group.GetDecorationByTypeAndIndex(terrainType, orderedIndex);
                    }
                    case DecorationGroup.OrderType.RANDOM:
                    default:
                    {
                        int index = decorationGroupRandomizers[group].GetCurrentIndex(terrainType);
                        return group.GetDecorationByTypeAndIndex(terrainType, index);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Increments the sequential counter even for RANDOM groups, keeping both indexing schemes
        /// moving in step.
        /// </summary>
        public void MoveToNextDecoration(DecorationGroup group, TerrainType terrainType)
        {
            orderedIndices[terrainType]++;
            if (decorationGroupRandomizers.ContainsKey(group))
            {
                decorationGroupRandomizers[group].GetNextIndex(terrainType);
            }
        }

        /// <summary>
        /// Returns -1 only for a non-SORT group that has no randomizer.
        /// </summary>
        public int GetCurrentIndexFromGroup(DecorationGroup group, TerrainType terrainType)
        {
            switch (group.orderType)
            {
                case DecorationGroup.OrderType.SORT:
                {
                    return orderedIndices[terrainType];
                }
                case DecorationGroup.OrderType.RANDOM:
                default:
                    if (decorationGroupRandomizers.ContainsKey(group))
                    {
                        return decorationGroupRandomizers[group].GetCurrentIndex(terrainType);
                    }

                    break;
            }

            return -1;
        }

        /// <summary>
        /// Maps the randomizer's current index onto a fraction by dividing by int.MaxValue, e.g. an
        /// index of int.MaxValue / 2 gives about 0.5; without a randomizer it returns 0.
        /// </summary>
        public float GetCurrentFloat01FromGroup(DecorationGroup group, TerrainType terrainType)
        {
            if (decorationGroupRandomizers.ContainsKey(group))
            {
                int index = decorationGroupRandomizers[group].GetCurrentIndex(terrainType);
                return (float) index / int.MaxValue;
            }

            return 0f;
        }

        /// <summary>
        /// Advances only the randomizer, leaving orderedIndices unchanged; offset and depth use
        /// this so they do not move SORT counters.
        /// </summary>
        public void MoveToNextIndex(DecorationGroup group, TerrainType terrainType)
        {
            if (decorationGroupRandomizers.ContainsKey(group))
            {
                decorationGroupRandomizers[group].GetNextIndex(terrainType);
            }
        }

        /// <summary>
        /// Builds a new map holding only the groups currently in decoMat, so removed groups are
        /// dropped. Existing randomizers are kept and Restart is called on them, while new groups
        /// get a newly created, initialized one; randomize = true empties the map first, so every
        /// group gets a new one.
        /// </summary>
        void RestartDecorationGroupRandomizers(bool randomize = false)
        {
            if (randomize)
            {
                decorationGroupRandomizers = new Dictionary<DecorationGroup, DecorationGroupRandomizer>();
            }

            // Without groups the old map is left untouched.
            if (decoMat != null && decoMat.groupHolders != null && decoMat.groupHolders.Count > 0)
            {
                Dictionary<DecorationGroup, DecorationGroupRandomizer> newDict =
                    new Dictionary<DecorationGroup, DecorationGroupRandomizer>();
                foreach (var h in decoMat.groupHolders)
                {
                    if (h == null || h.group == null)
                    {
                        continue;
                    }

                    DecorationGroupRandomizer rand;
                    if (decorationGroupRandomizers.ContainsKey(h.group))
                    {
                        rand = decorationGroupRandomizers[h.group];
                        rand.Restart();
                        newDict[h.group] = rand;
                    }
                    else
                    {
                        rand = new DecorationGroupRandomizer();
                        rand.Initialize();
                        newDict.Add(h.group, rand);
                    }
                }

                decorationGroupRandomizers = newDict;
            }
        }

        void RestartDecorationGroupRandomizersFromHolder(DecorationMaterial.GroupHolder holder)
        {
        }

        #endregion

        #region Editor Only

        #region Decoration Groups

        /// <summary>
        /// Drops the group's cached data and asks the base class to refresh without an immediate
        /// callback.
        /// </summary>
        public void RefreshDecorationGroup(DecorationGroup g)
        {
            g.Purge();
            Refresh(false);
        }

        public void RefreshDecorationGroupFromHolder(DecorationMaterial.GroupHolder holder)
        {
            holder.group.Purge();
            Refresh(false);
        }

        /// <summary>
        /// Rebuilds a single group with a re-randomized sequence, leaving the other groups' objects
        /// and randomizers alone.
        /// </summary>
        public void RandomizeDecorationGroup(DecorationGroup g)
        {
            g.Purge();
            // Removes the group's node and its "(fill)" node so that the new placement does not
            // pile onto the old one.
            Transform all = Utils.CreateOrFindChildNode(transform, decorationNodeName);
            if (all)
            {
                Transform node = all.transform.Find("Group: " + g.name);
                Transform fillNode = all.transform.Find(g.name + " (fill)");
                if (node)
                {
                    DestroyImmediate(node.gameObject);
                }

                if (fillNode)
                {
                    DestroyImmediate(fillNode.gameObject);
                }
            }

            // randomize it
            if (decorationGroupRandomizers.ContainsKey(g))
            {
                DecorationGroupRandomizer rand = decorationGroupRandomizers[g];
                // Re-randomizes and then restarts, so placement reads the new sequence from its
                // beginning.
                rand.Randomize();
                rand.Restart();
                decorationGroupRandomizers[g] = rand;
            }

            // redecorate it
            if (g != null && !g.IsEmpty() && !g.disabledForEveryone)
            {
                // Distributed groups are placed as Redecorate places them, not segment by segment.
                if (g.distributionType != DecorationGroup.DistributionType.CONTIGUOUS && g.distributionType != DecorationGroup.DistributionType.RANDOM)
                {
                    // Distributed groups use the same whole-spline placement as Redecorate, so
                    // their positions match a full rebuild.
                    DecorateDistributed(g, Utils.CreateOrFindChildNode(spline.transform, decorationNodeName));
                    return;
                }

                // Same segment loop and skip rule as Redecorate, with the count shared across
                // segments for maxObjects.
                int amountCreated = 0;
                foreach (var s in arch.segmentsInfo)
                {
                    if (g.IsEmpty(s.type) && (s.type == TerrainType.NONE || amountCreated >= g.maxObjects))
                    {
                        continue;
                    }

                    amountCreated += DecorateSegment(g, s, Utils.CreateOrFindChildNode(spline.transform, decorationNodeName), amountCreated);
                }
            }
        }

        #endregion

        /// <summary>
        /// Removes all generated output, first the tracked material copies and then every child
        /// named by decorationNodeName.
        /// </summary>
        public void Clear()
        {
            while (createdMaterials.Count > 0)
            {
                DestroyImmediate(createdMaterials[0]);
                createdMaterials.RemoveAt(0);
            }

            Transform t = transform.Find(decorationNodeName);
            // Searches again after each DestroyImmediate, so duplicate nodes with the same name
            // are all removed.
            while (t != null)
            {
                DestroyImmediate(t.gameObject);
                t = transform.Find(decorationNodeName);
            }

            // Puts the sequential counters back to zero so that the next placement starts from the
            // first sorted decoration.
            ResetOrderedIndices();
        }

        public bool ContainsDecorationMaterial(DecorationMaterial d)
        {
            // True only when d is the exact material this component uses.
            return d != null && decoMat != null && d == decoMat;
        }

        public bool ContainsDecorationGroup(DecorationGroup g)
        {
            return decoMat != null && decoMat.ContainsDecorationGroup(g);
        }

        public bool ContainsEnabledDecorationGroup(DecorationGroup g)
        {
            return decoMat != null && decoMat.ContainsEnabledDecorationGroup(g);
        }

        #endregion

        #region OrderType

        /// <summary>
        /// Creates all five terrain-type keys at 0; MoveToNextDecoration and SORT lookups rely on
        /// these keys being present.
        /// </summary>
        void ResetOrderedIndices()
        {
            orderedIndices = new Dictionary<TerrainType, int>();
            orderedIndices.Add(TerrainType.CEILING, 0);
            orderedIndices.Add(TerrainType.FILL, 0);
            orderedIndices.Add(TerrainType.GROUND, 0);
            orderedIndices.Add(TerrainType.NONE, 0);
            orderedIndices.Add(TerrainType.WALL, 0);
        }

        #endregion

        /// <summary>
        /// Moves the object along its local up axis by a distance in multiples of its height:
        /// offsetY 0.5 with a fixed group offset of 0 and height 2 moves it by 1.
        /// </summary>
        public void ApplyOffset(DecorationGroup group, Decoration deco, GameObject obj, float height)
        {
            // Nothing happens when the group offsets are both 0 and the decoration has no offset
            // of its own, so the random stream is left unchanged.
            if (group.offsetMin != 0f || group.offsetMax != 0f || !deco.allDefault && deco.offsetY != 0f)
            {
                float ry = deco.allDefault ? 0f : deco.offsetY;
                float value;
                if (group.offsetMin == group.offsetMax)
                {
                    value = (ry + group.offsetMin) * (height);
                }
                else
                {
                    // With a range, a random fraction from the NONE stream picks a point in it and
                    // the stream advances: min -0.1, max 0.1 and f 0.75 give 0.05.
                    float f = GetCurrentFloat01FromGroup(group, TerrainType.NONE);
                    MoveToNextIndex(group, TerrainType.NONE);
                    float ry2 = group.offsetMin + f * (group.offsetMax - group.offsetMin);
                    value = (ry + ry2) * height;
                }

                obj.transform.Translate(new Vector3(0, value, 0));
            }
        }

        /// <summary>
        /// Sets render order either by 2D sorting layer and order or by a z shift. Ranged values
        /// are drawn from the indexesDepthZ pool without repeats until it empties and refills, so
        /// neighbouring decorations tend to get distinct orders.
        /// </summary>
        public void ApplyOrder(DecorationGroup group, GameObject obj, Renderer renderer)
        {
            switch (group.renderOrderType)
            {
                case DecorationGroup.RenderOrderType.LAYERS_2D:
                {
                    var c = group.sortingLayerOptions;
                    if (c.orderInLayerMin == c.orderInLayerMax)
                    {
                        renderer.sortingOrder = c.orderInLayerMin + additiveSortInLayer;
                        renderer.sortingLayerID = group.sortingLayerOptions.sortingLayerId;
                        return;
                    }
                    else
                    {
                        // This branch reads the NONE value without advancing it, unlike the
                        // z-depth branch.
                        var normalized = GetCurrentFloat01FromGroup(group, TerrainType.NONE);
                        if (indexesDepthZ.Count == 0)
                        {
                            ResetDepthIndexes(group);
                        }

                        // Picks from the remaining pool: with min 0 and max 3 the pool is
                        // {0,1,2,3}, and 0.6 gives index 2, so order 2 is used and removed,
                        // leaving {0,1,3}; a value of 1.0 is clamped to the last entry.
                        int newIndex = (int) (normalized * indexesDepthZ.Count);
                        if (newIndex >= indexesDepthZ.Count)
                        {
                            newIndex = indexesDepthZ.Count - 1;
                        }

                        int depthZ = c.orderInLayerMin + indexesDepthZ[newIndex];
                        indexesDepthZ.RemoveAt(newIndex);
                        renderer.sortingOrder = depthZ + additiveSortInLayer;
                        renderer.sortingLayerID = group.sortingLayerOptions.sortingLayerId;
                    }
                }
                    break;
                case DecorationGroup.RenderOrderType.Z_DEPTH_3D:
                {
                    if (group.renderZDepthMin == group.renderZDepthMax)
                    {
                        obj.transform.localPosition += new Vector3(0, 0, group.renderZDepthMin);
                    }
                    else
                    {
                        var normalized = GetCurrentFloat01FromGroup(group, TerrainType.NONE);
                        MoveToNextIndex(group, TerrainType.NONE);
                        // A positive delta makes depths discrete steps drawn from the pool;
                        // otherwise the depth is a continuous value between the minimum and
                        // maximum.
                        if (group.renderZDepthDelta > 0f)
                        {
                            if (indexesDepthZ.Count == 0)
                            {
                                ResetDepthIndexes(group);
                            }

                            int newIndex = (int) (normalized * indexesDepthZ.Count);
                            if (newIndex >= indexesDepthZ.Count)
                            {
                                newIndex = indexesDepthZ.Count - 1;
                            }

                            // Min 0, delta 0.25 and a pool entry of 3 give a depth of 0.75.
                            float depthZ = group.renderZDepthMin + indexesDepthZ[newIndex] * group.renderZDepthDelta;
                            indexesDepthZ.RemoveAt(newIndex);
                            obj.transform.localPosition += new Vector3(0, 0, depthZ);
                        }
                        else
                        {
                            float depthZ = group.renderZDepthMin + normalized *
                                (group.renderZDepthMax - group.renderZDepthMin);
                            obj.transform.localPosition += new Vector3(0, 0, depthZ);
                        }
                    }
                }
                    break;
            }
        }

        /// <summary>
        /// Pool of unused order or depth steps shared by ApplyOrder calls; it is refilled per group
        /// in Redecorate and whenever it runs empty.
        /// </summary>
        List<int> indexesDepthZ = new List<int>();

        /// <summary>
        /// Refills the pool with step numbers 0..N for the group's range; equal minimum and maximum
        /// leave it empty, because ApplyOrder then uses the fixed value.
        /// </summary>
        void ResetDepthIndexes(DecorationGroup group)
        {
            indexesDepthZ = new List<int>();
            switch (group.renderOrderType)
            {
                case DecorationGroup.RenderOrderType.LAYERS_2D:
                {
                    var c = group.sortingLayerOptions;
                    if (c.orderInLayerMin == c.orderInLayerMax)
                    {
                        break;
                    }

                    // Inclusive range, e.g. orders 2 to 5 give steps 0, 1, 2, 3.
                    int amount = c.orderInLayerMax - c.orderInLayerMin;
                    for (int i = 0; i <= amount; i++)
                    {
                        indexesDepthZ.Add(i);
                    }
                }
                    break;
                case DecorationGroup.RenderOrderType.Z_DEPTH_3D:
                    if (group.renderZDepthMin == group.renderZDepthMax)
                    {
                        break;
                    }

                    if (group.renderZDepthDelta > 0f)
                    {
                        // The cast truncates: a range of 1 with delta 0.3 gives 3, so steps 0 to 3
                        // and depths up to 0.9 rather than reaching the maximum.
                        int amount = (int) ((group.renderZDepthMax - group.renderZDepthMin) / group.renderZDepthDelta);
                        for (int i = 0; i <= amount; i++)
                        {
                            indexesDepthZ.Add(i);
                        }
                    }

                    break;
            }
        }
    }
}
