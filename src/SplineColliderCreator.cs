/*
 * Builds 2D physics colliders from a Bezier spline's step points and keeps them in step with the
 * spline in both edit and play mode. The component adds its Refresh method to the spline's
 * onRefreshCallback. A spline change only sets a flag, and the next Update refreshes the settings
 * and the Terrain2DArchitecture segments, then calls CreateColliders. CreateColliders deletes the
 * "colliders" child node and rebuilds everything under a fresh one. Without an architecture
 * component it makes one edge collider over all points plus an optional closed polygon. With one,
 * it makes an edge collider per segment using per-terrain-type settings, plus a polygon that
 * either follows the outline or frames it from outside.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Tordavan
{
    /// <summary>
    /// RequireComponent ensures a BezierSpline exists for the GetComponent calls below, and
    /// ExecuteInEditMode lets Update rebuild colliders while editing in the editor.
    /// </summary>
    [RequireComponent(typeof(BezierSpline))]
    [DisallowMultipleComponent]
    [ExecuteInEditMode]
    public class SplineColliderCreator : MonoBehaviour
    {
        /// <summary>
        /// Fetched again from this GameObject in OnValidate and OnEnable, so any value set by hand
        /// is overwritten.
        /// </summary>
        [HideInInspector]
        public BezierSpline spline;
        /// <summary>
        /// Optional; when this GameObject has no Terrain2DArchitecture, CreateColliders takes the
        /// single-edge path.
        /// </summary>
        [HideInInspector]
        public Terrain2DArchitecture arch;

        [TooltipAttribute("Copies this GameObject's layer to created colliders.\n")]
        public bool useGameobjectLayer = true;

        /// <summary>
        /// Its Refresh runs before every rebuild, so CreateColliders sees its current
        /// per-terrain-type table.
        /// </summary>
        public SplineColliderSettings physicsSettings = new SplineColliderSettings ();

        /// <summary>
        /// Dirty flag: Refresh and OnValidate only set it, and Update does the rebuild, so several
        /// spline refreshes in one frame cause a single rebuild.
        /// </summary>
        [HideInInspector]
        public bool refreshOnNextUpdate;

        /// <summary>
        /// Name of the child node under the spline that holds every created collider object; Clear
        /// finds and destroys nodes by this name, so nodes made under any other name would not be
        /// removed.
        /// </summary>
        private static string decorationNodeName = "colliders";

        /// <summary>
        /// Stored so that OnValidate, OnDisable and OnDestroy remove the same handler that was
        /// added.
        /// </summary>
        private BezierSpline.OnRefreshCallback refreshCallback;

        void OnDestroy () {

            if (spline && refreshCallback != null) {

                spline.onRefreshCallback -= refreshCallback;

            }

        }

        /// <summary>
        /// Removes the previous subscription before adding a new one, so repeated Inspector edits
        /// do not stack handlers, then marks the colliders for rebuild so changed settings take
        /// effect.
        /// </summary>
        void OnValidate () {

            if (spline && refreshCallback != null) {

                spline.onRefreshCallback -= refreshCallback;

            }

            spline = GetComponent<BezierSpline> ();
            arch = GetComponent<Terrain2DArchitecture> ();

            refreshCallback = new BezierSpline.OnRefreshCallback (Refresh);

            if (spline) {

                spline.onRefreshCallback += refreshCallback;

            }

            refreshOnNextUpdate = true;

        }

        /// <summary>
        /// Re-subscribes like OnValidate but does not set refreshOnNextUpdate, so enabling alone
        /// does not rebuild the colliders.
        /// </summary>
        void OnEnable () {

            if (spline) {

                spline.onRefreshCallback -= refreshCallback;

            }

            spline = GetComponent<BezierSpline> ();
            arch = GetComponent<Terrain2DArchitecture> ();
            refreshCallback = new BezierSpline.OnRefreshCallback (Refresh);

            if (spline) {

                spline.onRefreshCallback += refreshCallback;

            }

        }

        /// <summary>
        /// Stops spline notifications while disabled; Refresh would ignore them anyway, since it
        /// checks isActiveAndEnabled.
        /// </summary>
        void OnDisable () {

            if (spline && refreshCallback != null) {

                spline.onRefreshCallback -= refreshCallback;

            }

        }

        /// <summary>
        /// The flag is cleared before rebuilding, and both settings and segments are refreshed
        /// before CreateColliders reads them; a layer of -1 tells the builders to leave layers
        /// unchanged.
        /// </summary>
        void Update () {

            if (refreshOnNextUpdate) {

                refreshOnNextUpdate = false;

                physicsSettings.Refresh ();
                // The segments are recomputed from the spline as it is now, as
                // SplineModifierWithCallbacks.Refresh does for the other components.
                if (arch)
                    arch.Refresh ();
                CreateColliders (spline, physicsSettings, useGameobjectLayer ? gameObject.layer : -1);

            }

        }

        /// <summary>
        /// Handler called by the spline; it only marks a rebuild when the component is active and
        /// enabled.
        /// </summary>
        public void Refresh () {

            if (isActiveAndEnabled)
                refreshOnNextUpdate = true;
        }

        /// <summary>
        /// Single edge collider through every step point, used when there is no architecture; null
        /// settings become a default PhysicsSettings, and the name records the index range, e.g. 40
        /// points gives "edge collider ( 0 -&gt; 39)".
        /// </summary>
        static void CreateChildrenAndColliderEdges (BezierSpline spline, PhysicsSettings settings = null, int objectLayer = -1) {

            if (settings == null)
                settings = new PhysicsSettings ();

            Vector2[] points = Utils.GetPoints2DFromVector (spline.GetAllStepPoints (), false);

            GameObject obj = new GameObject ("edge collider ( 0 -> " + (points.Length - 1) + ")  [empty Physics]");
            // The local transform is reset so the child adds no offset, rotation or scale of its
            // own to the collider points.
            obj.transform.parent = Utils.CreateOrFindChildNode (spline.transform, decorationNodeName);
            obj.transform.localScale = Vector3.one;
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = Quaternion.identity;

            EdgeCollider2D col = obj.AddComponent<EdgeCollider2D> ();
            col.points = points;
            col.sharedMaterial = settings.material;
            col.isTrigger = settings.isTrigger;
            col.usedByEffector = settings.usedByEffector;
            col.edgeRadius = settings.radius;

            // A negative layer leaves both objects alone; otherwise the collider and the shared
            // colliders node both take the layer.
            if (objectLayer >= 0) {
                obj.layer = objectLayer;
                if (obj.transform.parent.gameObject.layer != objectLayer)
                    obj.transform.parent.gameObject.layer = objectLayer;
            }
        }

        /// <summary>
        /// Builds a polygon only for looped splines. When exterior is true, it uses the step points
        /// in order. Otherwise it builds a frame: five corners of the bounds grown by
        /// exteriorMargin, closing at the top-left, followed by the spline points from the one
        /// nearest that corner, wrapping round to it, so the spline's shape becomes a hole in the
        /// frame.
        /// </summary>
        static void CreateChildrenAndColliderPolygon (BezierSpline spline, PhysicsSettings settings = null, bool exterior = true, float exteriorMargin = 0f, int objectLayer = -1) {

            if (spline == null || !spline.Loop)
                return;

            if (settings == null)
                settings = new PhysicsSettings ();

            List<Vector3> stepPoints = spline.GetAllStepPoints ();

            Vector2[] points;

            if (exterior) {
                points = new Vector2[stepPoints.Count];
                for (int i = 0; i <= points.Length - 1; i++)
                    points [i] = stepPoints [i];
            } else {
                Bounds b = spline.GetBounds ();
                points = new Vector2[stepPoints.Count + 5];
                List<Vector2> interiorPoints = new List<Vector2> (stepPoints.Count + 5);

                interiorPoints.Add (new Vector2 (b.min.x - exteriorMargin, b.max.y + exteriorMargin));
                interiorPoints.Add (new Vector2 (b.max.x + exteriorMargin, b.max.y + exteriorMargin));
                interiorPoints.Add (new Vector2 (b.max.x + exteriorMargin, b.min.y - exteriorMargin));
                interiorPoints.Add (new Vector2 (b.min.x - exteriorMargin, b.min.y - exteriorMargin));
                interiorPoints.Add (new Vector2 (b.min.x - exteriorMargin, b.max.y + exteriorMargin));

                // Worked example: with 10 step points and closestIndex 3, the loops add indices 3
                // to 8 and then 0 to 3, so index 9 is skipped and the polygon has 5 + 10 = 15
                // points.
                int closestIndex = spline.GetClosestIndexFromPos (interiorPoints [0]);

                for (int i = closestIndex; i < stepPoints.Count - 1; i++)
                    interiorPoints.Add (stepPoints [i]);
                for (int i = 0; i <= closestIndex; i++)
                    interiorPoints.Add (stepPoints [i]);

                points = interiorPoints.ToArray ();
            }

            GameObject obj = new GameObject ("polygon collider");
            obj.transform.parent = Utils.CreateOrFindChildNode (spline.transform, decorationNodeName);
            obj.transform.localScale = Vector3.one;
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = Quaternion.identity;

            PolygonCollider2D col = obj.AddComponent<PolygonCollider2D> ();
            col.points = points;
            col.sharedMaterial = settings.material;
            col.isTrigger = settings.isTrigger;
            col.usedByEffector = settings.usedByEffector;

            if (objectLayer >= 0) {
                obj.layer = objectLayer;
                if (obj.transform.parent.gameObject.layer != objectLayer)
                    obj.transform.parent.gameObject.layer = objectLayer;
            }
        }

        /// <summary>
        /// Per-segment edge collider. If the terrain type's entry is enabled, it is used; otherwise
        /// settings.edgeCollider is used, and nothing is built when the chosen settings are
        /// disabled or the type entry is null. Points begin..end are inclusive, e.g. begin 4 and
        /// end 9 give 6 points.
        /// </summary>
        static void CreateChildrenAndColliderEdges (BezierSpline spline, SplineColliderSettings settings, SplineSegmentInfo info, int objectLayer) {

            if (settings != null && settings.physicsSettingsByTerrainType [info.type] != null) {

                PhysicsSettings curPhysSettings = (settings.physicsSettingsByTerrainType [info.type].enabled) ?
                    settings.physicsSettingsByTerrainType [info.type] :
                    settings.edgeCollider;

                if (curPhysSettings.enabled) {

                    List<Vector3> stepPoints = spline.GetAllStepPoints ();

                    Vector2[] points = new Vector2[info.end - info.begin + 1];
                 
                    for (int i = 0; i <= points.Length - 1; i++)
                        points [i] = stepPoints [info.begin + i];

                    GameObject obj = new GameObject ("edge collider (" + info.begin + " -> " + info.end + ")" + info.type);
                    obj.transform.parent = Utils.CreateOrFindChildNode (spline.transform, decorationNodeName);
                    obj.transform.localScale = Vector3.one;
                    obj.transform.localPosition = Vector3.zero;
                    obj.transform.localRotation = Quaternion.identity;

                    EdgeCollider2D col = obj.AddComponent<EdgeCollider2D> ();
                    col.points = points;
                    col.sharedMaterial = curPhysSettings.material;
                    col.isTrigger = curPhysSettings.isTrigger;
                    col.usedByEffector = curPhysSettings.usedByEffector;
                    col.edgeRadius = curPhysSettings.radius;

                    if (objectLayer >= 0) {
                        obj.layer = objectLayer;
                        if (obj.transform.parent.gameObject.layer != objectLayer)
                            obj.transform.parent.gameObject.layer = objectLayer;
                    }
                }
            }
        }

        /// <summary>
        /// Same geometry as the PhysicsSettings overload, but it checks and reads
        /// settings.polygonCollider itself; a polygon collider takes no edge radius.
        /// </summary>
        static void CreateChildrenAndColliderPolygon (BezierSpline spline, SplineColliderSettings settings, bool exterior = true, float exteriorMargin = 0f, int objectLayer = -1) {

            if (settings.polygonCollider == null || !settings.polygonCollider.enabled || spline == null || !spline.Loop)
                return;

            List<Vector3> stepPoints = spline.GetAllStepPoints ();

            Vector2[] points;

            if (exterior) {
                points = new Vector2[stepPoints.Count];
                for (int i = 0; i <= points.Length - 1; i++)
                    points [i] = stepPoints [i];
            } else {
                Bounds b = spline.GetBounds ();
                points = new Vector2[stepPoints.Count + 5];
                List<Vector2> interiorPoints = new List<Vector2> (stepPoints.Count + 5);

                interiorPoints.Add (new Vector2 (b.min.x - exteriorMargin, b.max.y + exteriorMargin));
                interiorPoints.Add (new Vector2 (b.max.x + exteriorMargin, b.max.y + exteriorMargin));
                interiorPoints.Add (new Vector2 (b.max.x + exteriorMargin, b.min.y - exteriorMargin));
                interiorPoints.Add (new Vector2 (b.min.x - exteriorMargin, b.min.y - exteriorMargin));
                interiorPoints.Add (new Vector2 (b.min.x - exteriorMargin, b.max.y + exteriorMargin));

                int closestIndex = spline.GetClosestIndexFromPos (interiorPoints [0]);

                for (int i = closestIndex; i < stepPoints.Count - 1; i++)
                    interiorPoints.Add (stepPoints [i]);
                for (int i = 0; i <= closestIndex; i++)
                    interiorPoints.Add (stepPoints [i]);

                points = interiorPoints.ToArray ();
            }

            GameObject obj = new GameObject ("polygon collider");
            obj.transform.parent = Utils.CreateOrFindChildNode (spline.transform, decorationNodeName);
            obj.transform.localScale = Vector3.one;
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = Quaternion.identity;

            PolygonCollider2D col = obj.AddComponent<PolygonCollider2D> ();
            col.points = points;
            col.sharedMaterial = settings.polygonCollider.material;
            col.isTrigger = settings.polygonCollider.isTrigger;
            col.usedByEffector = settings.polygonCollider.usedByEffector;

            if (objectLayer >= 0) {
                obj.layer = objectLayer;
                if (obj.transform.parent.gameObject.layer != objectLayer)
                    obj.transform.parent.gameObject.layer = objectLayer;
            }

        }

        /// <summary>
        /// Clears first, so each call replaces the colliders rather than adding to them. Without an
        /// architecture it uses edgeCollider and an exterior polygon with no margin. With one, it
        /// does nothing unless at least one of the five collider settings is enabled.
        /// </summary>
        public static void CreateColliders (BezierSpline spline, SplineColliderSettings settings, int objectLayer = -1) {

            if (spline == null)
                return;

            Clear (spline.gameObject);
            Terrain2DArchitecture arch = spline.GetComponent<Terrain2DArchitecture> ();

            if (arch == null) {

                if (settings.edgeCollider != null && settings.edgeCollider.enabled)
                    CreateChildrenAndColliderEdges (spline, settings.edgeCollider, objectLayer);

                if (settings.polygonCollider != null && settings.polygonCollider.enabled)
                    CreateChildrenAndColliderPolygon (spline, settings.polygonCollider, true, 0f, objectLayer);

            } else if ((settings.polygonCollider != null && settings.polygonCollider.enabled) ||
                (settings.edgeCollider != null && settings.edgeCollider.enabled) ||
                (settings.groundCollider != null && settings.groundCollider.enabled) ||
                (settings.wallCollider != null && settings.wallCollider.enabled) ||
                (settings.ceilingCollider != null && settings.ceilingCollider.enabled)) {

                // Segments and the per-type table are computed on demand when empty, because the
                // loop below indexes into both.
                if (arch.segmentsInfo == null || arch.segmentsInfo.Count == 0)
                    arch.Refresh ();

                if (settings.physicsSettingsByTerrainType.Count == 0)
                    settings.Refresh ();

                foreach (SplineSegmentInfo item in arch.segmentsInfo) {
                    CreateChildrenAndColliderEdges (spline, settings, item, objectLayer);
                }

                // AUTO is treated like EXTERIOR; any other aspect gets the framed polygon using
                // the architecture's exteriorMargin.
                bool exterior = (arch.aspect == Terrain2DArchitecture.Aspect.EXTERIOR || arch.aspect == Terrain2DArchitecture.Aspect.AUTO) ? true : false;
                CreateChildrenAndColliderPolygon (spline, settings, exterior, arch.exteriorMargin, objectLayer);
            }

        }

        /// <summary>
        /// Destroys every child node with the decoration name, including duplicates.
        /// DestroyImmediate detaches the child at once so the next Find moves on; a deferred
        /// Destroy would leave the same child to be found again.
        /// </summary>
        public static void Clear (GameObject obj) {
            Transform child = obj.transform.Find (decorationNodeName);
            while (child != null) {
                DestroyImmediate (child.gameObject);
                child = obj.transform.Find (decorationNodeName);
            }
        }
    }
}
