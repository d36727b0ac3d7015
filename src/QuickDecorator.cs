/*
 * Builds decorations along a spline from a list of sprite or prefab entries and parents them under
 * a child node named decorationNodeName on the spline. Redecorate is the entry point. It destroys
 * the previous result, restarts the random stream, then takes one of two paths.
 * DecorateDistributed places a fixed count at evenly spaced normalized lengths. DecorateSegment
 * walks the spline, stepping by each decoration's scaled width. Both paths use shared state:
 * orderedIndex, groupRandomizer and the indexesDepthZ pool. Every read that advances the
 * randomizer changes the values later reads get, so the order of calls decides the output.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Tordavan
{
    public class QuickDecorator : SplineModifierWithCallbacks
    {
        /// <summary>
        /// When set, replaces sharedMaterial on every renderer this component creates, both sprite
        /// and prefab renderers.
        /// </summary>
        public Material material;
        public float scale = 1.0f;
        [SerializeField]
        public DecorationGroup.SortingLayerOptions sortingLayerOptions = new DecorationGroup.SortingLayerOptions();
        public enum OffsetType { Relative, Units}
        public List<GameObject> objects = new List<GameObject>();
        /// <summary>
        /// Pool of entries to place. Indices into it wrap modulo its count. Null entries are
        /// skipped in distributed mode, and Purge removes null or invalid ones.
        /// </summary>
        [SerializeField]
        public List<Decoration> decorations = new List<Decoration>();

        /// <summary>
        /// Group-wide random scale range. The drawn value is multiplied by the entry's own scale
        /// and by the spline's x scale.
        /// </summary>
        [SerializeField]
        public float scaleMin = 0.5f;
        [SerializeField]
        public float scaleMax = 2f;
        /// <summary>
        /// Vertical offset range, in multiples of the object's height. ApplyOffset uses a fixed
        /// offset when both ends are equal and a random one otherwise.
        /// </summary>
        [SerializeField]
        public float offsetMin = 0;
        [SerializeField]
        public float offsetMax = 0;
        /// <summary>
        /// SORT cycles through decorations by orderedIndex, and RANDOM picks by the randomizer's
        /// current index. Any other value falls back to SORT.
        /// </summary>
        [SerializeField]
        public DecorationGroup.OrderType order;
        [TooltipAttribute("Position on Spline")]
        [SerializeField]
        public DecorationGroup.DistributionType distribution = DecorationGroup.DistributionType.DISTRIBUTED_AND_EDGES;
        /// <summary>
        /// Used only by RANDOM distribution, where a higher value gives shorter steps.
        /// DecorateSegment clamps it to [0.001, 20] and writes the clamped value back.
        /// </summary>
        [SerializeField]
        public float density = 0.5f;
        /// <summary>
        /// Extra spacing as a fraction of half width: halfWidthPlusMargin = halfWidth * (1 +
        /// margin), so margin 0.2 widens each gap by 20%.
        /// </summary>
        [SerializeField]
        public float margin = 0;
        /// <summary>
        /// Number of placement points for the DISTRIBUTED_* modes. Each mode maps it to normalized
        /// lengths differently in DecorateDistributed.
        /// </summary>
        [SerializeField]
        public int distributedAmount = 10;
        [SerializeField]
        public bool distributionPerSegment = true;
        /// <summary>
        /// Selects how ApplyOrder separates overlapping objects. LAYERS_2D uses sortingOrder, and
        /// Z_DEPTH_3D uses a local z shift between renderZDepthMin and renderZDepthMax.
        /// </summary>
        public DecorationGroup.RenderOrderType renderOrderType;
        /// <summary>
        /// When positive, z depths snap to multiples of this step above renderZDepthMin. Otherwise
        /// they are interpolated continuously.
        /// </summary>
        public float renderZDepthDelta = 0;
        public float renderZDepthMin = 0;
        public float renderZDepthMax = 0;
        [TooltipAttribute("Replaces the layers of created objects with this object's layer.\n * does not change layers of children of instantiated objects")]
        public bool setGameObjectLayer = false;
        [TooltipAttribute("Rotates on Y axis. Object's forward matches the spline direcion")]
        public bool facingTowardsSpline = false;
        [ColorUsageAttribute(true)]
        [SerializeField]
        public Color tint = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        [SerializeField]
        public bool useTint = false;
        [SerializeField]
        public UnityEngine.Object[] draggedObjectsFromInspector;
        /// <summary>
        /// Single source of both random decoration indices and random floats; see GetCurrentFloat01
        /// and MoveToNextDecoration.
        /// </summary>
        [SerializeField]
        DecorationGroupRandomizer groupRandomizer = new DecorationGroupRandomizer();
        [SerializeField]
        SeedRandomizer randomizer;
        /// <summary>
        /// Position in decorations for SORT order. It is reset to 0 at the start of each pass and
        /// wrapped by GetDecorationByIndex.
        /// </summary>
        int orderedIndex = 0;

        /// <summary>
        /// Material clones made by ApplyTint for non-sprite renderers. Clear destroys them so
        /// repeated rebuilds don't pile them up.
        /// </summary>
        public List<Material> createdMaterials = new List<Material>();
        [TooltipAttribute("Maximum amount of objects created by this group ")]
        [Range(0, 5000)]
        public int maxCreatedObjects = 1000;
        /// <summary>
        /// Pool of unused order slots. ApplyOrder removes each slot it hands out, so slots don't
        /// repeat until the pool empties and is refilled.
        /// </summary>
        List<int> indexesDepthZ = new List<int>();
        protected override void OnEnable()
        {
            base.OnEnable();
            randomizer.Restart();
        }


        protected override void Reset()
        {
            base.Reset();
            randomizer.Restart();
        }
        private void Awake()
        {
            randomizer.Restart();
        }
        /// <summary>
        /// Drops null or invalid entries from decorations.
        /// </summary>
        protected override void ImmediateCallback()
        {
            Purge();
        }
        /// <summary>
        /// Rebuilds every decoration from scratch whenever the base class signals an update.
        /// </summary>
        protected override void OnUpdateCallback()
        {
            Redecorate();
        }
        static string decorationNodeName = "simple decorations";
        /// <summary>
        /// Clear destroys the cloned materials, then every child of this transform named
        /// decorationNodeName. Transform.Find returns only the first match, so the loop repeats
        /// until none is left. DestroyImmediate removes the object at once, so the next Find cannot
        /// return the same child.
        /// </summary>
        public void Clear()
        {
            while (createdMaterials.Count > 0)
            {
                DestroyImmediate(createdMaterials[0]);
                createdMaterials.RemoveAt(0);
            }
            var trans = transform.Find(decorationNodeName);
            while (trans != null)
            {
                DestroyImmediate(trans.gameObject);
                trans = transform.Find(decorationNodeName);
            }
           ResetOrderedIndices();
        }
        /// <summary>
        /// Clearing and restarting happen before the spline check, so a disabled component or a
        /// missing spline ends with no decorations. Restarting the randomizer each pass makes a
        /// rebuild start reading the stream from the same point.
        /// </summary>
        public void Redecorate()
        {
            Clear();
            RestartgroupRandomizer();
            if (spline == null || !isActiveAndEnabled)
            {
                return;
            }
            spline.RefreshIfMissingData();
            // All objects of this pass are parented under this node on the spline's transform,
            // created if absent.
            Transform allDecorationsNode = Utils.CreateOrFindChildNode(spline.transform, decorationNodeName);
            // Fills the order-slot pool before any object draws from it.
            ResetDepthIndexes();
            if (decorations.Count > 0)
            {
                switch (distribution)
                {
                    case DecorationGroup.DistributionType.DISTRIBUTED_AND_EDGES:
                    case DecorationGroup.DistributionType.DISTRIBUTED:
                    case DecorationGroup.DistributionType.DISTRIBUTED_FOR_LOOP:
                        DecorateDistributed(allDecorationsNode);
                        break;
                    case DecorationGroup.DistributionType.CONTIGUOUS:
                    case DecorationGroup.DistributionType.RANDOM:
                        DecorateSegment(allDecorationsNode);
                        break;
                    default:
                        break;
                }
            }
            // Discards leftover slots. ApplyOrder refills the pool on demand when it finds it
            // empty.
            indexesDepthZ = new List<int>();
        }

        /// <summary>
        /// Places one entry per point at l01 = intervalLenght * i. With distributedAmount 5,
        /// DISTRIBUTED_AND_EDGES gives 0, .25, .5, .75, 1. With 3, DISTRIBUTED gives .25, .5, .75,
        /// leaving out both ends. With 4, DISTRIBUTED_FOR_LOOP gives .25, .5, .75, 1, skipping 0 so
        /// a closed loop gets no doubled item at its seam.
        /// </summary>
        void DecorateDistributed(Transform allDecorationsNode)
        {
            int created = 0;
            int idxVertexBegin = 0;
            int idxVertexEnd = 1;
            int division = 1;
            ResetOrderedIndices();
            float intervalLenght;
            float scaleValue;
            switch (distribution)
            {
                case DecorationGroup.DistributionType.DISTRIBUTED_AND_EDGES:
                    idxVertexBegin = 0;
                    idxVertexEnd = distributedAmount;
                    division = distributedAmount - 1;
                    break;
                case DecorationGroup.DistributionType.DISTRIBUTED:
                    idxVertexBegin = 1;
                    idxVertexEnd = distributedAmount + 1;
                    division = distributedAmount + 1;
                    break;
                case DecorationGroup.DistributionType.DISTRIBUTED_FOR_LOOP:
                    idxVertexBegin = 1;
                    idxVertexEnd = distributedAmount + 1;
                    division = distributedAmount;
                    break;
                default:
                    break;
            }
            // Guards the division: distributedAmount 1 with DISTRIBUTED_AND_EDGES gives division
            // 0, so the result is a single item at l01 = 0.
            if (division == 0) division = 1;
            intervalLenght = 1.0f / division;
            scaleValue = spline.transform.localScale.x;
            // A single DISTRIBUTED item sits at the midpoint, l01 = 0.5.
            if (distributedAmount == 1 && distribution == DecorationGroup.DistributionType.DISTRIBUTED)
            {
                idxVertexBegin = 1;
                idxVertexEnd = 2;
                intervalLenght = 0.5f;
            }
            for (int i = idxVertexBegin; i < idxVertexEnd && created < maxCreatedObjects; ++i)
            {
                float l01 = intervalLenght * i;
                Vector3 pos = spline.transform.TransformPoint(spline.GetPositionFromLength01(l01));
                var d = GetCurrentDecoration();
                
                // Advances before the null check, so a null entry still uses up its slot and the
                // sequence stays aligned.
                MoveToNextDecoration();
                if (d == null)
                {
                    continue;
                }
                // Draws and advances for the entry's own scale. The group scale on the next line
                // reads the current value without advancing.
                float scaleDeco = d.allDefault || d.defaultScale ? 1.0f : d.minScale + (d.maxScale - d.minScale) * GetCurrentFloat01AndMoveNext();
                float rndScale = scaleMin + (scaleMax - scaleMin) * GetCurrentFloat01();
                float finalScale = scaleDeco * rndScale * scaleValue;
                bool flipX = d.randomFlipX && GetCurrentFloat01AndMoveNext() > 0.5f;
                
                var dir = spline.GetDirectionFromLength01(l01);
                // Atan2(x, y) measures the direction's angle from +Y, and 90 - angle turns it into
                // a rotation from +X. Direction (1,0) gives angle 90 and rotation 0; direction
                // (0,1) gives angle 0 and rotation 90.
                float angle = Mathf.Atan2(dir.x, dir.y) * Mathf.Rad2Deg;
                float angleRotation = 90 - angle;
                 GameObject go = null;
                if (d.spr)
                {
                    go = new GameObject("(decoration) " + d.spr.name);
                    var spriteRenderer = go.AddComponent<SpriteRenderer>();
                    spriteRenderer.sprite = d.spr;
                    go.transform.localPosition = pos;
                    go.transform.localScale = new Vector3(flipX ? -finalScale : finalScale, finalScale, finalScale);
                    // SpriteRenderer.bounds is in world space, so this height already includes the
                    // scale just set.
                    float objHeight = spriteRenderer.bounds.size.y;
                    go.transform.rotation = spline.transform.rotation;
                    go.transform.Rotate(new Vector3(0,0, angleRotation));

                    if (setGameObjectLayer)
                    {
                        go.layer = gameObject.layer;
                    }
                    // Translate works in local space, so the offset moves the object along its
                    // rotated up axis, across the spline rather than along it.
                    ApplyOffset(d, go, objHeight);
                    // Parenting keeps the world pose, so position, rotation and offset set above
                    // survive it.
                    go.transform.parent = allDecorationsNode;
                    if (material != null)
                    {
                        spriteRenderer.sharedMaterial = material;
                    }
                    ApplyTint(spriteRenderer, useTint, tint, d.useTint, d.tint, d.allDefault);
                    // Here ApplyOrder runs after parenting, so a Z_DEPTH_3D shift is added in the
                    // decoration node's local space.
                    ApplyOrder(go, spriteRenderer);
                    ++created;
                }
                // An entry with both a sprite and a prefab creates two objects here. go then
                // refers to the prefab instance.
                if (d.objToInstantiate)
                {
                    go = Instantiate(d.objToInstantiate);
                             if (setGameObjectLayer)
                    {
                        go.layer = gameObject.layer;
                    }
                    var tChildren = go.GetComponentsInChildren<Terrain2D>();
                    foreach (var ttt in tChildren)
                    {
                        ttt.Refresh();
                    }

                    go.transform.localPosition = pos;
                    // The root renderer is collected first. GetComponentsInChildren also returns
                    // the root, so the loop below skips it to avoid handling it twice.
                    var rends = new List<Renderer>();
                    var rend = go.GetComponent<Renderer>();
                    if (rend)
                    {
                        rends.Add(rend);
                    }

                    var rendsChild = go.GetComponentsInChildren<Renderer>();
                    foreach (var rendChild in rendsChild)
                    {
                        if (rendChild != rend)
                        {
                            rends.Add(rendChild);
                        }
                    }

                    foreach (var r in rends)
                    {
                        if (material != null)
                        {
                            r.sharedMaterial = material;
                        }
                        // r has static type Renderer, so this call resolves to the Renderer
                        // overload, which clones materials for non-sprite renderers.
                        ApplyTint(r, useTint, tint, d.useTint, d.tint, d.allDefault);

                        ApplyOrder(go, r);
                    }
                    var bounds = d.GetBounds();
                    go.transform.localScale = new Vector3(flipX ? -finalScale : finalScale, finalScale, finalScale);
                    float cachedPrefabScale = d.objToInstantiate.transform.localScale.x;
                    float objScale = go.transform.localScale.y;
                    // Height comes from the entry's stored bounds scaled by finalScale. Zero
                    // becomes 1 so the offset still applies, in plain units.
                    float objHeight = bounds.size.y * finalScale;
                    if (objHeight == 0)
                    {
                        objHeight = 1;
                    }
                    go.transform.rotation = spline.transform.rotation;
                    go.transform.Rotate(new Vector3(0,0, angleRotation));
                    ApplyOffset(d, go, objHeight);
                    go.transform.parent = allDecorationsNode;
                    ++created;
                }
                // LookAt replaces the rotation set above with one whose forward follows the spline
                // direction at this point.
                if (go != null && facingTowardsSpline)
                {
                    go.transform.LookAt(go.transform.position + spline.GetDirectionFromLength01(l01));
                }

            }
        }


        /// <summary>
        /// Walks along the spline in normalized length. Each step places the current entry at
        /// currLength plus its half width, then advances currLength by the step width. The walk
        /// stops at the cap, at the loop's length bound, or when GetNextDecoration returns no
        /// decoration, which happens once the next item would pass the end.
        /// </summary>
        void DecorateSegment(Transform allDecorationsNode)
        {
            var lenghts = spline.GetAllStepLenghts();
            ResetOrderedIndices();
            Transform deco = allDecorationsNode;
            // Clamping keeps the RANDOM width division away from zero; the clamped value is also
            // stored back into density.
            float intrnDensity = density = Mathf.Clamp(density, 0.001f, 20.0f);
            float accumulatedSize = 0;

            float currLength = 0;
            int created = 0;
            float splineLength = lenghts[lenghts.Count - 1];
            while (created < maxCreatedObjects && currLength < splineLength)
            {
                // The first item is offset by halfWidth without margin, so it starts flush with
                // the spline's start.
                var data = GetNextDecoration(currLength, created == 0);
                if (data.decoration == null)
                {
                    // An invalid or missing current entry ends the whole walk, unlike distributed
                    // mode, which skips it.
                    return;
                }

                MoveToNextDecoration();
                float width = 0;
                switch (distribution)
                {
                    case DecorationGroup.DistributionType.CONTIGUOUS:
                        // With halfWidth 0.05 and margin 0.2, halfWidthPlusMargin is 0.06. The
                        // first step then advances 0.11, and later steps advance 0.12.
                        width = created == 0 ? data.halfWidthPlusMargin + data.halfWidth : data.halfWidthPlusMargin * 2;
                        break;
                    case DecorationGroup.DistributionType.DISTRIBUTED_AND_EDGES:
                    case DecorationGroup.DistributionType.DISTRIBUTED:
                    case DecorationGroup.DistributionType.DISTRIBUTED_FOR_LOOP:
                        width = created == 0 ? data.halfWidthPlusMargin + data.halfWidth : data.halfWidthPlusMargin * 2;
                        break;
                    case DecorationGroup.DistributionType.RANDOM:
                        // mult lies in (0.0001, 1.0001]. With density 0.5, halfWidthPlusMargin
                        // 0.02 and pct 0.4, width = 0.4001 * 0.02 * 1.5 / 0.5 ≈ 0.024.
                        // accumulatedSize gains 1 - mult. Once it exceeds mult, the width is
                        // stretched and the sum resets: here 0.5999 > 0.4001 triggers a factor of
                        // 6 * 0.4001, giving ≈ 0.0576.
                        float pct = GetCurrentFloat01AndMoveNext();
                        float mult = 0.0001f + pct;
                        float multInv = 1 - mult;
                        accumulatedSize += multInv;
                        width = mult * data.halfWidthPlusMargin * 1.5f / intrnDensity;
                        if (accumulatedSize > mult)
                        {
                            if (mult < 0.3f)
                            {
                                width *= 1 + mult;
                            }
                            else if (mult < 0.5f)
                            {
                                width *= 6 * mult;
                            }
                            else
                            {
                                width *= 8 * mult;
                            }
                            accumulatedSize = 0;
                        }
                        
                        break;
                    default:
                        break;
                }
                float angleRotation = 90 - data.angle;
                // Unless the entry uses defaults, its rotation is clamped to ±maxRotation, which
                // keeps the sprite near upright on steep curves.
                if (!data.decoration.allDefault && !data.decoration.defaultRotation)
                {
                    angleRotation = Mathf.Clamp(angleRotation, -data.decoration.maxRotation, data.decoration.maxRotation);
                }

                GameObject go = null;
                if (data.decoration.spr)
                {
                    go = new GameObject("(decoration) " + data.decoration.spr.name);
                    var spriteRenderer = go.AddComponent<SpriteRenderer>();
                    spriteRenderer.sprite = data.decoration.spr;
                    
                    go.transform.localPosition = data.pos;
                    go.transform.localScale = new Vector3(data.flipX ? -data.scale : data.scale, data.scale, data.scale);
                    float objHeight = spriteRenderer.bounds.size.y;

                    go.transform.rotation = spline.transform.rotation;
                    go.transform.Rotate(new Vector3(0,0, angleRotation));
                    if (setGameObjectLayer)
                    {
                        go.layer = gameObject.layer;
                    }
                    // Here ApplyOrder runs before the offset and before parenting, so a Z_DEPTH_3D
                    // shift is applied in world space while the object is still unparented.
                    ApplyOrder(go, spriteRenderer);
                    ApplyOffset(data.decoration, go, objHeight);
                    go.transform.parent = deco.transform;
                    if (material != null)
                    {
                        spriteRenderer.sharedMaterial = material;
                    }
                    ApplyTint(spriteRenderer, useTint, tint, data.decoration.useTint, data.decoration.tint, data.decoration.allDefault);
                }
                if (data.decoration.objToInstantiate)
                {
                    go = Instantiate(data.decoration.objToInstantiate);
                    if (setGameObjectLayer)
                    {
                        go.layer = gameObject.layer;
                    }
                    var tChildren = go.GetComponentsInChildren<Terrain2D>();
                    foreach(var ttt in tChildren)
                    {
                        ttt.Refresh();
                    }

                    go.transform.localPosition = data.pos;
                    var rends = new List<Renderer>();
                    var rend = go.GetComponent<Renderer>();
                    if (rend)
                    {
                        rends.Add(rend);
                    }

                    var rendsChild = go.GetComponentsInChildren<Renderer>();
                    foreach (var rendChild in rendsChild)
                    {
                        if (rendChild != rend)
                        {
                            rends.Add(rendChild);
                        }
                    }

                    foreach (var r in rends)
                    {
                        if (material != null)
                        {
                            r.sharedMaterial = material;
                        }
                        ApplyTint(r, useTint, tint, data.decoration.useTint, data.decoration.tint, data.decoration.allDefault);

                        ApplyOrder(go, r);
                    }
                    var bounds = data.decoration.GetBounds();
                    go.transform.localScale = new Vector3(data.flipX ? -data.scale : data.scale,
                                                          data.scale, data.scale);
                    float cachedPrefabScale = data.decoration.objToInstantiate.transform.localScale.x;
                    float objScale = go.transform.localScale.y;
                    float objHeight = bounds.size.y * data.scale;
                    if (objHeight == 0)
                    {
                       objHeight = 1;
                    }
                    go.transform.rotation = spline.transform.rotation;
                   go.transform.Rotate(new Vector3(0, 0, angleRotation));
                    ApplyOffset(data.decoration, go, objHeight);
                    go.transform.parent = deco.transform;
                }

                if (go != null && facingTowardsSpline)
                {
                    // Faces the spline direction sampled at currLength + halfWidth.
                    go.transform.LookAt(go.transform.position + spline.GetDirectionFromLength01(currLength + data.halfWidth));
                }
                // Advances only after the object is placed, so the next GetNextDecoration measures
                // from this item's far edge.
                currLength += width;
                ++created;
            }
        }

        /// <summary>
        /// Computes the next item's scale, flip, normalized half widths, position and direction. It
        /// returns data whose decoration DecorateSegment treats as the stop signal when the entry
        /// is invalid or the item would pass length 1. Each call advances the random stream twice,
        /// for the entry scale and the group scale.
        /// </summary>
        public SplineDecorator.SplineDecorationData GetNextDecoration(float currLength, bool isFirst)
        {
            Vector3 decoScale = spline.transform.localScale;
            float splineLength = spline.Length;
            var deco = GetCurrentDecoration();
            if (deco != null && deco.IsValid())
            {
                Bounds bounds = new Bounds();
                if (deco.objToInstantiate != null)
                {
                    bounds = deco.GetBounds();
                    // A zero size would give zero width; in CONTIGUOUS mode the walk would then
                    // stay in place until maxCreatedObjects is reached.
                    if (bounds.size == Vector3.zero)
                    {
                        bounds.size = Vector3.one * 0.1f;
                    }
                }
                else
                {
                    bounds = deco.spr.bounds;
                }
                float scaleDeco = deco.allDefault || deco.defaultScale ? 1.0f : deco.minScale + (deco.maxScale - deco.minScale) * GetCurrentFloat01AndMoveNext();
                float rndScale = scaleMin + (scaleMax - scaleMin) * GetCurrentFloat01AndMoveNext();

                var data = new SplineDecorator.SplineDecorationData();
                data.beginType = TerrainType.NONE;
                data.decoration = deco;
                data.scale = scaleDeco * rndScale * decoScale.x;
                // Reads the current random value without advancing.
                data.flipX = deco.randomFlipX && GetCurrentFloat01() > 0.5f;
                float scaleFactor = Mathf.Abs(scaleDeco * rndScale * decoScale.x);
                // Converts world width to normalized length. The spline's x scale appears in both
                // the numerator and the denominator, so it cancels: bounds.x 2, entry scale 1 and
                // spline.Length 20 give halfWidth 0.05.
                data.halfWidth = (bounds.size.x * scaleFactor * 0.5f) / (splineLength * Mathf.Abs(decoScale.x));
                data.halfWidthPlusMargin = data.halfWidth * (1 + margin);
                float append = isFirst ? data.halfWidth : data.halfWidthPlusMargin;
                // Items whose centre would fall past the end of the spline are not placed; the
                // method then falls through to the empty result.
                if (currLength + append <= 1)
                {
                    data.pos = spline.transform.TransformPoint(spline.GetPositionFromLength01(currLength + append));
                    data.dir = spline.GetDirectionFromLength01(currLength + append);
                    data.angle = Mathf.Atan2(data.dir.x, data.dir.y) * Mathf.Rad2Deg;  
                    if (deco.objToInstantiate != null)
                    {
                        // Shifts prefab placements by the horizontal gap between the bounds centre
                        // and the prefab root, scaled into normalized length and margin. The
                        // result is then measured from currLength + halfWidthPlusMargin, even for
                        // the first item.
                        float offset = (bounds.center - deco.objToInstantiate.transform.position).x * data.scale * 0.5f/ (splineLength * decoScale.x); 
                        offset = offset * (1 + margin) ;
                        data.pos = spline.transform.TransformPoint(spline.GetPositionFromLength01(currLength + data.halfWidthPlusMargin - offset));
                        var dir = spline.GetDirectionFromLength01(currLength + data.halfWidthPlusMargin - offset); 
                        data.dir = dir;
                        data.angle = Mathf.Atan2(data.dir.x, data.dir.y) * Mathf.Rad2Deg;
                    }

                    return data;
                }
            }
            // Empty result; DecorateSegment stops when the decoration it carries is null.
            var data2 = new SplineDecorator.SplineDecorationData();
            data2.Clear();
            return data2;
        }




        /// <summary>
        /// Wraps a sprite in a new entry named with a "deco - " prefix.
        /// </summary>
        public Decoration CreateDecoration(Sprite s)
        {
            return new Decoration(s, "deco - " + s.name);
        }

        public Decoration CreateDecoration(ref GameObject obj)
        {
            return new Decoration(obj, "deco - " + obj.name);
        }


        /// <summary>
        /// Resets every non-null entry's per-decoration settings and skips null ones.
        /// </summary>
        public void ResetAllDecorationValues()
        {
            foreach (var ttt in decorations)
            {
                if (ttt != null)
                {
                    ttt.ResetValues();
                }
            }
        }

        /// <summary>
        /// Builds a new list of non-null, valid entries and replaces decorations with it, keeping
        /// the original order.
        /// </summary>
        public void Purge()
        {
            List<Decoration> invdDecor = new List<Decoration>();
            foreach (var ttt in decorations)
            {
                if (ttt != null && ttt.IsValid())
                {
                    invdDecor.Add(ttt);
                }
            }
            decorations = invdDecor;
        }

        /// <summary>
        /// Wraps the index modulo the count: with 3 entries, index 7 returns entry 1. An empty list
        /// gives null.
        /// </summary>
        public Decoration GetDecorationByIndex(int index)
        {
            if (decorations.Count > 0)
            {
                index %= decorations.Count;
                return decorations[index];
            }
            return null;
        }


        /// <summary>
        /// Swaps d one position towards the front. An entry already first, or not found (IndexOf
        /// returns -1), stays where it is.
        /// </summary>
        public void MoveLeft(Decoration d)
        {
            int idx = decorations.IndexOf(d);
            if (idx > 0)
            {
                decorations.Remove(d);
                decorations.Insert(idx - 1, d);
            }
        }

        /// <summary>
        /// Moves d one position towards the end; the last entry stays where it is.
        /// </summary>
        public void MoveRight(Decoration d)
        {
            int idx = decorations.IndexOf(d);
            if (idx < decorations.Count - 1)
            {
                decorations.Remove(d);
                decorations.Insert(idx + 1, d);
            }
        }


        public Decoration GetCurrentDecoration()
        {
            switch (order)
            {
                case DecorationGroup.OrderType.SORT:
                    return GetDecorationByIndex(orderedIndex);
                case DecorationGroup.OrderType.RANDOM:
                    return GetDecorationByIndex(GetCurrentIndex());
                default:
                    break;
            }
            return GetDecorationByIndex(orderedIndex);
        }

        /// <summary>
        /// Both counters advance on every call whatever the order setting, so the random stream
        /// moves once per placed entry even in SORT mode.
        /// </summary>
        public void MoveToNextDecoration()
        {
            ++orderedIndex;
            groupRandomizer.GetNextIndex(TerrainType.NONE);
        }

        public int GetCurrentIndex()
        {
            switch (order)
            {
                case DecorationGroup.OrderType.SORT:
                    return orderedIndex;
                case DecorationGroup.OrderType.RANDOM:
                    return groupRandomizer.GetCurrentIndex(TerrainType.NONE);
                default:
                    break;
            }
            return orderedIndex;
        }


        /// <summary>
        /// Maps the randomizer's current index onto [0,1] by dividing by int.MaxValue, without
        /// advancing. Repeated calls return the same value until something advances the stream.
        /// </summary>
        public float GetCurrentFloat01()
        {
            int idx = groupRandomizer.GetCurrentIndex(TerrainType.NONE);
            return idx / 2147483647.0f;
        }

        /// <summary>
        /// Same mapping as GetCurrentFloat01, but advances the stream afterwards, so the next read
        /// gets a new value.
        /// </summary>
        public float GetCurrentFloat01AndMoveNext()
        {
            int idx = groupRandomizer.GetCurrentIndex(TerrainType.NONE);
            groupRandomizer.GetNextIndex(TerrainType.NONE);
            return idx / 2147483647.0f;
        }

        public void MoveToNextIndex()
        {
            groupRandomizer.GetNextIndex(TerrainType.NONE);
        }

        /// <summary>
        /// The offset is measured in object heights and includes the entry's own offsetY unless the
        /// entry uses defaults. With range 0 to 0.5, offsetY 0.1, pct 0.4 and height 2: (0.1 + 0.2)
        /// * 2 = 0.6 units. Equal ends use no randomness.
        /// </summary>
        public void ApplyOffset(Decoration deco, GameObject obj, float height)
        {
            if (offsetMin != 0 || offsetMax != 0 || (!deco.allDefault && deco.offsetY != 0))
            {
                var decoOffset = deco.allDefault ? 0 : deco.offsetY;
                float offset;
                if (offsetMin == offsetMax)
                {
                    offset = (decoOffset + offsetMin) * height;
                }
                else
                {
                    float pct = GetCurrentFloat01();
                    MoveToNextIndex();
                    float lrpOffset = offsetMin + pct * (offsetMax - offsetMin);
                    offset = (decoOffset + lrpOffset) * height;
                }
                obj.transform.Translate(new Vector3(0, offset, 0));
            }
        }

        /// <summary>
        /// Assigns a sorting order or z depth. In ranged modes, slots are drawn from indexesDepthZ
        /// without replacement until the pool is empty.
        /// </summary>
        public void ApplyOrder(GameObject obj, Renderer renderer)
        {
            switch (renderOrderType)
            {
                case DecorationGroup.RenderOrderType.LAYERS_2D:
                    var opt = sortingLayerOptions;
                    // Equal min and max give a fixed order and consume neither a random value nor
                    // a pool slot.
                    if (opt.orderInLayerMin == opt.orderInLayerMax)
                    {
                        renderer.sortingOrder = opt.orderInLayerMin;
                        renderer.sortingLayerID = sortingLayerOptions.sortingLayerId;
                        return;
                    }
                    // Reads without advancing. With orderInLayer range 2 to 5, the pool is
                    // {0,1,2,3}; pct 0.6 picks pool index 2, giving order 4, and removes that
                    // slot.
                    float pctOrder01 = GetCurrentFloat01();
                    if (indexesDepthZ.Count == 0)
                    {
                        ResetDepthIndexes();
                    }
                    int idx = (int)(pctOrder01 * indexesDepthZ.Count);
                    // A pct of exactly 1 would index one past the end, so it is clamped to the
                    // last slot.
                    if (idx >= indexesDepthZ.Count)
                    {
                        idx = indexesDepthZ.Count - 1;
                    }
                    int order = opt.orderInLayerMin + indexesDepthZ[idx];
                    indexesDepthZ.RemoveAt(idx);
                    renderer.sortingOrder = order;
                    renderer.sortingLayerID = sortingLayerOptions.sortingLayerId;

                    break;
                case DecorationGroup.RenderOrderType.Z_DEPTH_3D:
                    if (renderZDepthMin == renderZDepthMax)
                    {
                        obj.transform.localPosition += new Vector3(0, 0, renderZDepthMin);
                        return;
                    }
                    float pctOrderZDepth01 = GetCurrentFloat01();
                    MoveToNextIndex();
                    // With min 0, max 1 and delta 0.25 the slots are 0 to 4, giving z values of 0,
                    // 0.25, 0.5, 0.75 and 1.
                    if (renderZDepthDelta > 0)
                    {
                        if (indexesDepthZ.Count == 0)
                        {
                            ResetDepthIndexes();
                        }
                        int index = (int)(pctOrderZDepth01 * indexesDepthZ.Count);
                        if (index >= indexesDepthZ.Count)
                        {
                            index = indexesDepthZ.Count - 1;
                        }
                        float orderZ = renderZDepthMin + indexesDepthZ[index] * renderZDepthDelta;
                        indexesDepthZ.RemoveAt(index);
                        obj.transform.localPosition += new Vector3(0, 0, orderZ);
                    }
                    else
                    {
                        float lrpOrderDepth = renderZDepthMin + pctOrderZDepth01 * (renderZDepthMax - renderZDepthMin);
                        obj.transform.localPosition += new Vector3(0, 0, lrpOrderDepth);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Group and entry tints are averaged when both are active. Otherwise the one active tint
        /// is used, or white when neither is. Non-sprite renderers get a cloned material with
        /// _TintColor and _Color set; the clone is recorded in createdMaterials so Clear can
        /// destroy it.
        /// </summary>
        void ApplyTint(Renderer r, bool useTintGroup, Color tintGroup, bool useTintDeco, Color tintDeco, bool allDefaultDeco)
        {
            if (r == null)
            {
                return;
            }
            Color tintCalculated;
            if (useTintGroup)
            {
                if (allDefaultDeco || !useTintDeco)
                {
                    tintCalculated = tintGroup;
                }
                else
                {
                    tintCalculated = tintGroup * 0.5f + tintDeco * 0.5f;
                }
            }
            else
            {
                if (allDefaultDeco || !useTintDeco)
                {
                    tintCalculated = Color.white;
                }
                else
                {
                    tintCalculated = tintDeco;
                }
            }
            var sr = r as SpriteRenderer;
            if (sr)
            {
                sr.color = tintCalculated;
            }
            else if (r.sharedMaterial != null)
            {
                Material matCloned = new Material(r.sharedMaterial);
                matCloned.SetColor("_TintColor", tintCalculated);
                matCloned.SetColor("_Color", tintCalculated);
                createdMaterials.Add(matCloned);
                r.material = matCloned;
            }
        }

        /// <summary>
        /// Overload chosen when the argument's static type is SpriteRenderer. It sets the color
        /// directly and creates no material.
        /// </summary>
        void ApplyTint(SpriteRenderer r, bool useTintGroup, Color tintGroup, bool useTintDeco, Color tintDeco, bool allDefaultDeco)
        {
            if (r == null)
            {
                return;
            }
            Color tintCalculated;
            if (useTintGroup)
            {
                if (allDefaultDeco || !useTintDeco)
                {
                    tintCalculated = tintGroup;
                }
                else
                {
                    tintCalculated = tintGroup * 0.5f + tintDeco * 0.5f;
                }
            }
            else
            {
                if (allDefaultDeco || !useTintDeco)
                {
                    tintCalculated = Color.white;
                }
                else
                {
                    tintCalculated = tintDeco;
                }
            }
           
            r.color = tintCalculated;
        }

        /// <summary>
        /// With randomize set, both randomizers are replaced by new instances before restarting.
        /// Otherwise the existing ones are restarted in place.
        /// </summary>
        public void RestartgroupRandomizer(bool randomize = false)
        {

            if (randomize)
            {
                groupRandomizer = new DecorationGroupRandomizer();
                randomizer = new SeedRandomizer();
            }
            groupRandomizer.Restart();
            randomizer.Restart();
        }

        /// <summary>
        /// Fills the pool with consecutive slot numbers from 0. LAYERS_2D gets max - min + 1 slots.
        /// Z_DEPTH_3D gets floor((max - min) / delta) + 1 slots when delta is positive. A
        /// zero-width range or continuous depth leaves the pool empty.
        /// </summary>
        void ResetDepthIndexes()
        {
            indexesDepthZ = new List<int>();
            switch (renderOrderType)
            {
                case DecorationGroup.RenderOrderType.LAYERS_2D:
                    if (sortingLayerOptions.orderInLayerMin != sortingLayerOptions.orderInLayerMax)
                    {
                        for (int i = 0, l = sortingLayerOptions.orderInLayerMax - sortingLayerOptions.orderInLayerMin; i <= l; ++i)
                        {
                            indexesDepthZ.Add(i);
                        }
                    }
                    break;
                case DecorationGroup.RenderOrderType.Z_DEPTH_3D:
                    if (renderZDepthMin != renderZDepthMax)
                    {
                        if (renderZDepthDelta > 0)
                        {
                            int max = (int)((renderZDepthMax - renderZDepthMin) / renderZDepthDelta);
                            for (int i = 0; i <= max; ++i)
                            {
                                indexesDepthZ.Add(i);
                            }
                        }
                    }
                    break;

                default:
                    break;
            }
        }

        void ResetOrderedIndices()
        {
            orderedIndex = 0;
        }
    }
}
