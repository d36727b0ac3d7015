/*
 * Provides a base component that reacts to spline refreshes, together with a serializable
 * description of one decoration item. SplineModifierWithCallbacks subscribes to the spline's
 * onRefreshCallback. Each notification runs ImmediateCallback at once and sets a flag. The next
 * Update then calls Refresh, which re-fetches components, refreshes the architecture segments and
 * runs OnUpdateCallback, so subclasses add behaviour by overriding those two hooks. Decoration
 * holds a sprite or a prefab plus per-item rotation, scale, offset, tint and flip settings, with
 * an allDefault switch and a way to measure a prefab's bounds.
 */
using System;
using UnityEngine;

namespace Tordavan {
    /// <summary>
    /// ExecuteInEditMode lets the deferred Update refresh run while editing, not only in play mode.
    /// </summary>
    [ExecuteInEditMode]
    [RequireComponent (typeof (BezierSpline))]
    public class SplineModifierWithCallbacks : MonoBehaviour {
        [HideInInspector]
        public BezierSpline spline;
        [HideInInspector]
        public Terrain2DArchitecture arch;
        [HideInInspector]
        public bool refreshOnNextUpdate;

        private BezierSpline.OnRefreshCallback refreshCallback;

        /// <summary>
        /// Subclass hooks: ImmediateCallback runs inside the spline's refresh notification, and
        /// OnUpdateCallback runs in the following Update after the architecture is refreshed; both
        /// do nothing here.
        /// </summary>
        protected virtual void ImmediateCallback () { }
        protected virtual void OnUpdateCallback () { }

        /// <summary>
        /// Called when the component is added or reset in the editor, so the spline subscription
        /// exists even before OnEnable.
        /// </summary>
        protected virtual void Reset () {

            RefreshComponents ();

        }

        protected virtual void OnDestroy () {

            if (spline) {

                spline.onRefreshCallback -= refreshCallback;

            }

        }

        protected virtual void OnEnable () {

            RefreshComponents ();

        }

        protected virtual void OnDisable () {

            if (spline) {

                spline.onRefreshCallback -= refreshCallback;

            }

        }

        /// <summary>
        /// Passes false so the spline itself is not refreshed again, since this refresh runs in
        /// response to the spline's own notification.
        /// </summary>
        protected virtual void Update () {

            if (refreshOnNextUpdate) {

                refreshOnNextUpdate = false;

                Refresh (false);

            }

        }

        /// <summary>
        /// Handler given to the spline; inactive components ignore it completely, neither running
        /// the hook nor scheduling an update.
        /// </summary>
        public void RefreshCallback () {

            if (isActiveAndEnabled) {
                ImmediateCallback ();

                refreshOnNextUpdate = true;
            }

        }

        /// <summary>
        /// Unsubscribes from the previously stored spline and from the freshly fetched one before
        /// adding a new handler, so the repeated calls from Reset, OnEnable and every Refresh do
        /// not pile up subscriptions.
        /// </summary>
        public void RefreshComponents () {

            if (spline) {

                spline.onRefreshCallback -= refreshCallback;

            }

            spline = GetComponent<BezierSpline> ();

            if (refreshCallback != null) {

                spline.onRefreshCallback -= refreshCallback;

            }

            refreshCallback = new BezierSpline.OnRefreshCallback (RefreshCallback);
            spline.onRefreshCallback += refreshCallback;

            arch = GetComponent<Terrain2DArchitecture> ();

            // A spline whose LastIndex is below 1 is passed through ConvertBezierSplineInto2018
            // before use.
            if (spline.LastIndex < 1) {

                spline.ConvertBezierSplineInto2018 ();

            }

        }

        /// <summary>
        /// Re-fetches components on every call. When active, it optionally refreshes the spline,
        /// then the architecture, and only then runs OnUpdateCallback, so the hook sees up-to-date
        /// segments.
        /// </summary>
        public void Refresh (bool refreshSpline = false) {
            RefreshComponents ();

            if (isActiveAndEnabled) {
                if (refreshSpline)
                    spline.Refresh ();

                if (arch != null)
                    arch.Refresh ();

                OnUpdateCallback ();

            }
        }
    }

    /// <summary>
    /// One decoration entry: either a sprite or an object to instantiate, plus tuning values that
    /// apply only when not left at their defaults.
    /// </summary>
    [Serializable]
    public class Decoration {
        [SerializeField]
        public Sprite spr;
        [SerializeField]
        public GameObject objToInstantiate;
        [ColorUsage (true)]
        [SerializeField]
        public Color tint = new Color (1f, 1f, 1f, 1f);
        [SerializeField]
        public bool useTint;
        [SerializeField]
        public string name = "empty";
        [SerializeField]
        public bool allDefault = true;
        [SerializeField]
        public bool defaultRotation = true;
        [SerializeField]
        public float maxRotation = DEFAULT_MAX_ROTATION;
        [SerializeField]
        public bool defaultScale = true;
        [SerializeField]
        public float minScale = DEFAULT_MIN_SCALE;
        [SerializeField]
        public float maxScale = DEFAULT_MAX_SCALE;
        [SerializeField]
        public float offsetY = DEFAULT_OFFSET_Y;
        [SerializeField]
        public bool randomFlipX = true;

        /// <summary>
        /// Restores every tuning value and sets allDefault, but keeps the sprite, the object and
        /// the name.
        /// </summary>
        public void ResetValues () {
            defaultRotation = true;
            maxRotation = DEFAULT_MAX_ROTATION;
            defaultScale = true;
            minScale = DEFAULT_MIN_SCALE;
            maxScale = DEFAULT_MAX_SCALE;
            offsetY = DEFAULT_OFFSET_Y;
            randomFlipX = true;
            tint = new Color (1f, 1f, 1f, 1f);
            useTint = false;
            allDefault = true;
        }

        /// <summary>
        /// While allDefault is set, the item reports unmodified whatever its fields hold. Otherwise
        /// any departure from the defaults counts, e.g. minScale 0.5 or useTint true.
        /// </summary>
        public bool IsModified () {
            if (allDefault)
                return false;

            if (!defaultRotation || maxRotation != DEFAULT_MAX_ROTATION ||
                !defaultScale || minScale != DEFAULT_MIN_SCALE || maxScale != DEFAULT_MAX_SCALE ||
                offsetY != DEFAULT_OFFSET_Y || !randomFlipX ||
                tint != new Color (1f, 1f, 1f, 1f) || useTint)
                return true;

            return false;
        }

        /// <summary>
        /// Valid when at least one of the sprite or the object is set.
        /// </summary>
        public bool IsValid () {

            return spr != null || objToInstantiate != null;

        }

        /// <summary>
        /// Shared defaults used by the field initializers, the constructors, ResetValues and
        /// IsModified.
        /// </summary>
        private static readonly float DEFAULT_MIN_SCALE = 0.7f;
        private static readonly float DEFAULT_MAX_SCALE = 1.3f;
        private static readonly float DEFAULT_MAX_ROTATION = 0f;
        private static readonly float DEFAULT_OFFSET_Y = 0f;

        /// <summary>
        /// When decorationName is null, the name is taken from the sprite.
        /// </summary>
        public Decoration (Sprite sprite, string decorationName = null) {
            spr = sprite;
            name = (decorationName == null) ? sprite.name : decorationName;
        }

        public Decoration (GameObject objectToInstantiate, string decorationName = null) {
            this.objToInstantiate = objectToInstantiate;
            name = (decorationName == null) ? objectToInstantiate.name : decorationName;
        }

        /// <summary>
        /// The parameterless constructor sets every field to its default explicitly, matching
        /// ResetValues with no sprite or object.
        /// </summary>
        public Decoration () {

            name = "empty";
            allDefault = true;
            spr = null;
            objToInstantiate = null;
            tint = new Color (1f, 1f, 1f, 1f);
            useTint = false;
            defaultRotation = true;
            maxRotation = DEFAULT_MAX_ROTATION;
            defaultScale = true;
            minScale = DEFAULT_MIN_SCALE;
            maxScale = DEFAULT_MAX_SCALE;
            offsetY = DEFAULT_OFFSET_Y;
            randomFlipX = true;

        }

        /// <summary>
        /// Prefers the object's name over the sprite's, and uses "empty" when both are null.
        /// </summary>
        public void UpdateName () {

            if(objToInstantiate != null)
                name = objToInstantiate.name;
            else if (spr != null)
                name = spr.name;
            else
                name = "empty";

        }

        /// <summary>
        /// Expects objToInstantiate to be set. If the root has a renderer, the result starts as a
        /// zero-size box at the root position and grows to cover every renderer in the hierarchy.
        /// Otherwise it starts from the first child BezierSpline's bounds, or the root position
        /// when there are none, then adds the other splines and any renderers.
        /// </summary>
        public Bounds GetBounds () {
            Renderer rend = objToInstantiate.GetComponent<Renderer>();

            if (rend) {
                // Object has a renderer, possibly has child renderer(s)
                Bounds bounds = new Bounds (objToInstantiate.transform.position, Vector3.zero);
                bounds.Encapsulate (rend.bounds);

                foreach (Renderer item in objToInstantiate.GetComponentsInChildren<Renderer>())
                    bounds.Encapsulate (item.bounds);

                return bounds;
            } else {
                // Object has no renderer, grab child(ren) spline's bounds
                BezierSpline[] splines = objToInstantiate.GetComponentsInChildren<BezierSpline>();

                Bounds bounds = (splines.Length > 0)? splines[0].GetBounds() : new Bounds (objToInstantiate.transform.position, Vector3.zero);

                if (splines != null && splines.Length > 1)
                    for (int i = 1; i < splines.Length; i++)
                        bounds.Encapsulate (splines [i].GetBounds ());

                foreach (Renderer item in objToInstantiate.GetComponentsInChildren<Renderer>())
                    bounds.Encapsulate (item.bounds);

                return bounds;
            }
        }
    }
}
