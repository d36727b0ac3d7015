using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Tordavan {

    /// <summary>
    /// 2d water simulation
    /// </summary>
	[System.Serializable, ExecuteInEditMode]
	public class SplineWater : SplineModifierWithCallbacks {


        /// <summary>
        /// Concrete subclass so the Unity inspector can show and serialize the float event.
        /// </summary>
        [System.Serializable]
        public class WaterEvent : UnityEvent<float> { }

        /// <summary>
        /// Choice between angled edges or smooth (spline normals) edges
        /// </summary>
		public enum MeshSegmentType { Vertical, Curve }; 

        /// <summary>
        /// Direction that the colliding object will follow in order to stay inside the water.
        /// </summary>
        public enum ForceDirection { Gravity, NormalToSpline };

        /// <summary>
        /// Straight-up normal used by Vertical segments.
        /// </summary>
        private static readonly Vector2 flatNormal = new Vector2(0, 1);

        /// <summary>
        /// Depth of the spline (pushes down its own calculated normals)
        /// </summary>
        public float depth = 1;

		public MaterialTextureInfo textureInfo = new MaterialTextureInfo( true );

        /// <summary>
        /// 40% speed reduction on enter (if OnEnter enabled) 
        /// 10% speed reduction on exit (if OnExit enabled)
        /// </summary>
		[TooltipAttribute("40% speed reduction on enter (if OnEnter enabled) \n10% speed reduction on exit (if OnExit enabled)")]
        public bool slowdownOnEnterOrLeave = true;

		[TooltipAttribute ("Simulates waves when collider enters")]
		public bool onEnter=true;

		[TooltipAttribute ("Simulates waves when collider leaves")]
		public bool onExit=true;

        /// <summary>
        /// Callback when object enters water. No need to enable OnEnter event, you can manually add the event from another script.
        /// </summary>
        [SerializeField]
        public WaterEvent onEnterEvent;

        /// <summary>
        /// Callback when object exits water.No need to enable OnExit event, you can manually add the event from another script.
        /// </summary>
        public WaterEvent onExitEvent;

        /// <summary>
        /// Makes the simulated object light or heavy
        /// </summary>
        [Header("Appeareance")]
		public float mass=1;

        /// <summary>
        /// Determines the spread of the wave
        /// </summary>
		public float spread = 0.05f;

        /// <summary>
        /// How elastic the wave is.
        /// </summary>
		public float springconstant = 0.02f;


        /// <summary>
        /// The lower the value, the more waves will be generated and calculated. Could increase CPU usage is several collisions are active at once.
        /// </summary>
		public float damping = 0.04f;

        [Header("Limit Forces")]
        /// <summary>
        /// Multiplier to the force applied to objects in enter and exit.
        /// </summary>
        [TooltipAttribute("Increase or decrease the 'force' of objects.\nSuggestion: 0 to 1.\nThe force is determined by the velocity and mass of colliding body * this value")]
		public float forceMultiplier = 1f;

		 /// <summary>
         /// The minimum force necessary to create wave splash.
         ///  * evaluated after multiplier
         /// </summary>
        [TooltipAttribute("The minimum force necessary to create wave splash.\n  * evaluated after multiplier")]
        public float forceThreshold = 0;

		/// <summary>
		///  if the force is SMALLER than this value, will be converted into this value.
		///  * after threshold
		///  </summary>
		[TooltipAttribute("if the force is SMALLER than this value, will be converted into this value.\n  * after threshold")] 
		public float forceClampLow=0;

		/// <summary>
		/// if the force is BIGGER than this value, will be converted into this value.
		///  *  after threshold
		/// </summary>
        [TooltipAttribute("if the force is BIGGER than this value, will be converted into this value.\n  *  after threshold")]  
		public float forceClampHigh=1000;

        /// <summary>
        /// Ignored if "waveLimitTop" is false
        /// If the wave height overpass this distance, it will be cut until this height
        /// </summary>
        [TooltipAttribute("Maximum distance avobe the initial level")]
        public float waveLimitDistance = 1f;
        /// <summary>
        /// If true, the wave height above the initial level is limited by "waveLimitDistance"
        /// </summary>
		[HeaderAttribute ("Limit Wave height")]
        [TooltipAttribute("(Distance avobe the initial level)\nIf the wave height overpass this distance, it will be cut until this height")]
        public bool waveLimitTop = false;

        /// <summary>
        /// Decrease wave stregth progresively towards the INITIAL and LAST point of the spline.
        /// 0 = Edges doesn't move ABOVE the default level.
        /// 1 = normal displacement.
        /// TL;DR: try it at 0 and see
        /// </summary>
        [Range(0, 1)]
        [TooltipAttribute("Decrease wave stregth progresively towards the initial and last point of the spline.\n0 = Edges doesn't move ABOVE the default level.\n1 = normal displacement.\nTL;DR: try it at 0 and see")]
		public float forceOnEdgesTop = 1;

        /// <summary>
        /// Decrease wave stregth progresively towards the INITIAL and LAST point of the spline.
        /// 0 = Edges doesn't move UNDER the default levell.
        /// 1 = normal displacement.
        /// TL;DR: try it at 0 and see
        /// </summary>
        [Range(0, 1)]
		[TooltipAttribute("Decrease wave stregth progresively towards the initial and last point of the spline.\n0 = Edges doesn't move UNDER the default levell.\n1 = normal displacement.\nTL;DR: try it at 0 and see")]
		public float forceOnEdgesBottom = 1;

		/// <summary>
		/// Number of edges to soften towards edges.
		/// If 0, edges will be abrupt and edge-like.
		/// </summary>
		public int edgeSize = 5;



        [SerializeField]
        int edgecount; //edge
        [SerializeField]
        int nodecount; //vertex
        [SerializeField]
        float[] x;
        [SerializeField]
        float[] y;
        [SerializeField]
        float[] velocities;
        [SerializeField]
        float[] accelerations;
        [SerializeField]
        Vector3[] baseVertices;
        [SerializeField]
        Vector3[] meshVertices;
        [SerializeField]
        Vector2[] normals;


        [SerializeField]
		Mesh mesh;

		/// <summary>
		/// MeshFilter storing the 2d water mesh for editor run-time.
		/// </summary>
		[SerializeField]
		MeshFilter filter;

		/// <summary>
		/// GameObject housing the mesh for improved sorting layering and disposal.
		/// </summary>
        [SerializeField]
        GameObject meshObject;

		/// <summary>
		/// Contains the mesh renderer for the "Mesh" in the water object.
		/// </summary>
        [SerializeField]
        MeshRenderer meshRenderer;
        /// <summary>
        /// Collider around water mesh for floating objects. Should be a trigger.
        /// </summary>
        [SerializeField]
        PolygonCollider2D polygonCollider;

        /// <summary>
        /// Material that should be used to give the water its appearance.
        /// </summary>
        public Material material;

        /// <summary>
        /// Determines if the water should remain stable or not when there's collision.
        /// </summary>
		[TooltipAttribute ("Stabilizes the center object to edge to simulate floating buoyance.")]
		public bool stayOnEdge = true;

        /// <summary>
        /// Object for color reset and garbage collection.
        /// </summary>
        [SerializeField]
        Material copyMaterial;

        /// <summary>
        /// The order in the layer.
        /// </summary>
        public int orderInLayer;
		/// <summary>
		/// Passed as a sorting layer ID, not an index.
		/// </summary>
		public int sortingLayer;

		[Header("Edge Line")]
		public Material edgeMaterial;

		/// <summary>
		/// The LineRenderer used for the edging.
		/// </summary>
        [SerializeField]
        LineRenderer line;

		public ForceDirection forceDirection = ForceDirection.NormalToSpline;

		/// <summary>
		/// The magnitude of the floating for the objects on the water, which is likely inhibited by the limiters.
		/// </summary>
		public float forceMagnitude=1f;

		/// <summary>
		/// The distance at which floating is reduced.
		/// </summary>
		public float floatThreshold = 50f;

		/// <summary>
		/// The object density of the water.
		/// </summary>
		public float waterDensity = 0.125f;

		/// <summary>
		/// Determines if the floating force should be determined by distance or not.
		/// </summary>
		[TooltipAttribute ("the force is proportional to the distance to the edge.\nDisabled: the force depends on the depth")]
		public bool forceDependsOnDistance = true;

        /// <summary>
		/// Determines if the floating force should be proportional to the objects mass or not.
		/// </summary>
		[TooltipAttribute ("If enabled: force = force * rigidbody mass. Constant otherwise")]
		public bool forceProportionalToMass =true;

		/// <summary>
		/// If false, objects inside the water receive no floating force.
		/// </summary>
		public bool physicsEnabled =true;

		/// <summary>
		/// Contains collision data for colliders inside water
		/// </summary>
        [SerializeField]
        Dictionary<Collider2D, List<int>> touchingColliders = new Dictionary<Collider2D, List<int>>();

		/// <summary>
		/// Number of touching objects
		/// </summary>
        [SerializeField]
        int touchingObjects = 0;

		/// <summary>
		/// GameObject that contains all inner colliders.
		/// </summary>
		[SpaceAttribute]
        [SerializeField]
        GameObject collidersObject;
		/// <summary>
		/// Array of triggers for each water segment
		/// </summary>
        [SerializeField]
        PolygonCollider2D[] innerColliders;
		/// <summary>
		/// Array of all trigger game objects
		/// </summary>
        [SerializeField]
        GameObject[] innerGOs;
        private float delta;

		/// <summary>
		/// Accuracy of generated spline points (actually how many points per unit)
		/// </summary>
		[RangeAttribute(1,10)]
		public int pointsPerUnit=5;

		/// <summary>
		/// Lengths of all points in the spline (for texture environment)
		/// </summary>
		public List<float> lengths = new List<float>();

		/// <summary>
		/// Points of the generated mesh
		/// </summary>
		public List<Vector3> points = new List<Vector3>();

		public MeshSegmentType meshSegmentType = MeshSegmentType.Curve;
		/// <summary>
		/// The rest limit for summed speed.
		/// </summary>
		private const float epsilon = 0.0003f;

        WaterTestPanel testPanel;

        public void SetTestPanel(WaterTestPanel testPanel) {
            this.testPanel = testPanel;
        }

        void Awake()
        {
			RefreshComponents ();
			spline.Refresh ();
			CreateWaterMesh ();


		}


		protected override void OnDestroy()
		{
			if(copyMaterial) 
			{
				// copyMaterial was created by this component, so it is destroyed with it.
				DestroyImmediate (copyMaterial);
			}
			if(mesh != null)
			{
				DestroyImmediate (mesh);
			}

			base.OnDestroy ();
            
		}

		/// <summary>
		/// Every spline change rebuilds mesh, collider and triggers, and resets touch records.
		/// </summary>
		protected override void OnUpdateCallback()
        {
            CreateWaterMesh();
        }

        void ClearAll()
        {
            //Limpiando referencias
            if (mesh != null)
            {
                DestroyImmediate(mesh);
            }


            if (collidersObject)
            {
                DestroyImmediate(collidersObject);
            }

            if (meshObject)
            {
                DestroyImmediate(meshObject);
            }

            // Lookup by name also removes children whose serialized references were lost.
            var entireMesh = gameObject.transform.Find("Mesh");
            if (entireMesh != null)
            {
                DestroyImmediate(entireMesh.gameObject);
            }

            var triggers = gameObject.transform.Find("Triggers");
            if (triggers != null)
            {
                DestroyImmediate(triggers.gameObject);
            }

            if (line != null)
            {
                DestroyImmediate(line);
            }

            if (copyMaterial != null)
            {
                DestroyImmediate(copyMaterial);
            }

            meshObject = null;
            mesh = null;
            meshRenderer = null;
            polygonCollider = null;
            baseVertices = null;
            meshVertices = null;
            // Touch records start empty after every rebuild.
            touchingColliders = new Dictionary<Collider2D, List<int>>();

            //Limpiando triggers
            innerGOs = null;
            innerColliders = null;
            collidersObject = null;

            line = null;
            normals = null;
        }

        /// <summary>
        /// Creates the spline mesh.
        /// </summary>
        public void CreateWaterMesh()
        {
            // Every rebuild starts by destroying the previous children. Without this, each spline
            // change would add another Mesh and Triggers object.
            ClearAll();

            // A looped spline always uses Curve. The field itself is changed, so the inspector
            // shows Curve afterwards.
            if (this.spline.Loop && meshSegmentType == MeshSegmentType.Vertical)
            {
                meshSegmentType = MeshSegmentType.Curve;
            }

            meshObject = new GameObject("Mesh");
            meshObject.layer = this.gameObject.layer;

            meshObject.transform.parent = this.transform;
            meshObject.transform.localPosition = Vector3.zero;

            meshRenderer = meshObject.AddComponent<MeshRenderer>();
            filter = meshObject.AddComponent<MeshFilter>();

            mesh = new Mesh();
            mesh.MarkDynamic();

            if (this.edgeMaterial != null)
            {
                line = meshObject.AddComponent<LineRenderer>();
            }


            //Colisionador
            this.polygonCollider = this.GetComponent<PolygonCollider2D>();
            // A polygon collider already on this object is reused rather than duplicated.
            if (this.polygonCollider == null)
            {
                this.polygonCollider = this.gameObject.AddComponent<PolygonCollider2D>();
            }

            //Refrescando spline
            this.spline.RefreshIfMissingData();

            //Obteniendo puntos y largos
            points = CalculatePoints();
            lengths = CalculateLengths01();
            normals = GetPointNormalsSmooth(2);


            //Creando todos los parámetros para el agua, físicas y burbujas

            nodecount = points.Count;
            edgecount = points.Count - 1;


            #region linea

            if (this.edgeMaterial != null)
            {
                line.sharedMaterial = edgeMaterial;
                // This changes the shared edge material asset for every renderer that uses it.
                line.sharedMaterial.renderQueue = 1000;
                // In a loop LineRenderer.loop closes the line, so the duplicated end point is left
                // out.
                var pointLength = this.spline.Loop ? this.edgecount : this.nodecount;

                line.positionCount = pointLength;
                line.startWidth = line.endWidth = 0.1f;
                line.loop = this.spline.Loop;
                line.useWorldSpace = false;

                line.sortingOrder = orderInLayer;
                line.sortingLayerID = sortingLayer;

                for (int i = 0; i < pointLength; i++)
                {
                    line.SetPosition(i, this.spline.transform.TransformPoint(points[i]) - this.spline.transform.position);
                }
            }


            #endregion
            // A looped spline's last sampled point equals its first, so the simulation has
            // edgecount columns. An open spline has one per point. Every per-column array (x, y,
            // velocities, accelerations) must keep this length.
            var pointCount = this.spline.Loop ? this.edgecount : this.nodecount;

            x = new float[pointCount];
            y = new float[pointCount];
            velocities = new float[pointCount];
            accelerations = new float[pointCount];

            //consultando todos los largos
            for (int i = 0; i < pointCount; i++)
            {
                y[i] = depth;
                x[i] = lengths[i];
                accelerations[i] = 0f;
                velocities[i] = 0f;
            }

            // Vertex layout: the first nodecount entries are the surface row and the next
            // nodecount are the bottom row. Vertex i and i + nodecount form one column, and the
            // collider, the triggers and the floating code all index them this way.
            baseVertices = new Vector3[this.nodecount * 2];
            meshVertices = new Vector3[this.nodecount * 2];
            var vertices = new Vector3[this.nodecount * 2];
            int[] triangles = new int[this.edgecount * 6];

            int i1 = 0; int j1 = this.nodecount;

            //generando los puntos (baseVertices), en pares.

            while (i1 < (this.nodecount - 1))
            {
                #region Verifying normal type

                Vector2 trueNormal = (meshSegmentType == MeshSegmentType.Curve ? normals[i1] : flatNormal);

                #endregion

                Vector3 pos = points[i1];

                baseVertices[i1] = new Vector3(pos.x, pos.y, 0f);
                // The bottom row sits depth units against the normal. For Vertical the normal is
                // flatNormal, so the bottom sits straight down.
                baseVertices[j1] = pos + new Vector3(trueNormal.x, trueNormal.y, 0f) * (-depth);

                // TransformPoint minus position applies the spline's rotation and scale but not
                // its translation. The Mesh child sits at local zero, so the translation comes
                // from the parent.
                vertices[i1] = meshVertices[i1] = this.spline.transform.TransformPoint(baseVertices[i1]) - this.spline.transform.position;
                vertices[j1] = meshVertices[j1] = this.spline.transform.TransformPoint(baseVertices[j1]) - this.spline.transform.position;

                int index = i1 * 6;

                // Two triangles per segment: (top i, top i+1, bottom i+1) and (bottom i+1, bottom
                // i, top i).
                triangles[index] = i1;
                triangles[index + 1] = i1 + 1;
                triangles[index + 2] = j1 + 1;

                triangles[index + 3] = j1 + 1;
                triangles[index + 4] = j1;
                triangles[index + 5] = i1;

                i1++;
                j1++;
            }


            //generando el último punto, en caso de que no sea el primero
            //de ser así, referenciará al inicio, resultando en un bucle cerrado (anillo)
            var linePoint = points[this.edgecount];

            #region Verifying normal type

            // The loop above stops one short of the last column. This builds it, and the triangles
            // already reference it through i1 + 1.
            Vector2 lastNormal = (meshSegmentType == MeshSegmentType.Curve ? normals[this.edgecount] : flatNormal);

            #endregion

            meshVertices[this.edgecount] = vertices[this.edgecount] = new Vector3(linePoint.x, linePoint.y, linePoint.z);

            meshVertices[this.nodecount + this.edgecount] = vertices[this.nodecount + this.edgecount] = linePoint + new Vector3(lastNormal.x, lastNormal.y, 0f) * (-depth);

            this.baseVertices[this.edgecount] = new Vector3(linePoint.x, linePoint.y, linePoint.z);

            this.baseVertices[this.nodecount + this.edgecount] = linePoint + new Vector3(lastNormal.x, lastNormal.y, 0f) * (-depth);

            this.meshVertices[this.edgecount] = vertices[this.edgecount] = this.spline.transform.TransformPoint(this.baseVertices[this.edgecount]) - this.spline.transform.position;
            this.meshVertices[this.nodecount + this.edgecount] = vertices[this.nodecount + this.edgecount] = this.spline.transform.TransformPoint(this.baseVertices[this.nodecount + this.edgecount]) - this.spline.transform.position;

            var splineLength = this.spline.Length;
            var uv = new Vector2[this.nodecount * 2];

            #region mesh normal version


            //Mappings
            for (int i = 0, j = this.nodecount; i < this.nodecount; i++, j++)
            {
                // val is 1 minus the length fraction, so most modes map u or v back to the
                // fraction. Example with NONE: a column at 0.25 gets (0.25, 1) on top and (0.25,
                // 0) at the bottom.
                float val = lengths[i];
                val = 1 - val;
                switch (this.textureInfo.rotation)
                {
                    case MaterialTextureInfo.RotationMode.NONE:
                        {
                            uv[i] = new Vector2((1 - val), 1f);
                            uv[j] = new Vector2((1 - val), 0f);
                            break;
                        }
                    case MaterialTextureInfo.RotationMode.LEFT:
                        {
                            uv[i] = new Vector2(1f, val);
                            uv[j] = new Vector2(0f, val);
                            break;
                        }
                    case MaterialTextureInfo.RotationMode.RIGHT:
                        {
                            uv[i] = new Vector2(0f, (1 - val));
                            uv[j] = new Vector2(1f, (1 - val));
                            break;
                        }
                    case MaterialTextureInfo.RotationMode._180:
                        {
                            uv[i] = new Vector2(val, 0f);
                            uv[j] = new Vector2(val, 1f);
                            break;
                        }

                    case MaterialTextureInfo.RotationMode.FLIP_HORIZONTAL:
                        {
                            uv[i] = new Vector2(val, 1f);
                            uv[j] = new Vector2(val, 0f);
                            break;
                        }
                    case MaterialTextureInfo.RotationMode.FLIP_LEFT:
                        {
                            uv[i] = new Vector2(0f, val);
                            uv[j] = new Vector2(1f, val);
                            break;
                        }
                    case MaterialTextureInfo.RotationMode.FLIP_RIGHT:
                        {
                            uv[i] = new Vector2(1f, (1 - val));
                            uv[j] = new Vector2(0f, (1 - val));
                            break;
                        }
                    case MaterialTextureInfo.RotationMode.FLIP_180:
                        {
                            uv[i] = new Vector2((1 - val), 0f);
                            uv[j] = new Vector2((1 - val), 1f);
                            break;
                        }

                }
            }

            #endregion

            mesh.vertices = vertices;
            mesh.uv = uv;
            mesh.triangles = triangles;
            mesh.RecalculateBounds();
            mesh.RecalculateNormals();
            mesh.RecalculateTangents();

            filter.mesh = mesh;

            if (copyMaterial)
            {
                DestroyImmediate(copyMaterial);
                copyMaterial = null;
            }
            if (material)
            {
                // A copy keeps per-instance texture, offset and scale changes off the shared
                // material. This component owns the copy and destroys it.
                copyMaterial = new Material(material);

                meshRenderer.material = copyMaterial;

                if (textureInfo.sprite != null && textureInfo.sprite.texture != null &&
                   copyMaterial.HasProperty("_MainTex"))
                {
                    copyMaterial.SetTexture("_MainTex", this.textureInfo.sprite.texture);
                    copyMaterial.SetTextureOffset("_MainTex", this.textureInfo.offset);
                    copyMaterial.mainTextureScale = GetScaleAfterStretch(this.textureInfo);
                }

            }

            meshRenderer.sortingOrder = orderInLayer;
            meshRenderer.sortingLayerID = sortingLayer;

            //Generate polygon collider

            Vector2[] pts = new Vector2[this.nodecount * 2];

            int forwardInd = 0;
            var backInd = this.nodecount;

            while (forwardInd < this.nodecount)
            {
                pts[forwardInd] = this.baseVertices[forwardInd];
                // The outline walks the surface row forward, then the bottom row backward, so the
                // polygon does not cross itself. Example with nodecount 4: top0, top1, top2, top3,
                // bottom3, bottom2, bottom1, bottom0.
                pts[backInd] = this.baseVertices[this.nodecount + this.edgecount - forwardInd];

                forwardInd++;
                backInd++;
            }

            polygonCollider.points = pts;

            // The outer polygon is a trigger so bodies pass into the water.
            polygonCollider.isTrigger = true;

            CreateInnerColliders();

            // Triggers are created active so they get their shapes, then switched off until
            // something enters.
            DisableInnerColliders();

            #region Limit parameters


            // These limits run only at the end of each rebuild. The mass floor keeps the division
            // in FixedUpdate finite.
            if (mass <= 0.001f)
            {
                mass = 0.001f;
            }
            // Caps edgeSize at half the column count so the two softened ends meet at most in the
            // middle. Example: 11 columns allow at most 5.
            if (edgeSize > this.y.Length / 2)
            {
                edgeSize = this.y.Length / 2;
            }
            if (waveLimitDistance < 0)
            {
                waveLimitDistance = 0f;
            }
            // After a rebuild damping is always at least 0.001 above springconstant.
            if (damping <= springconstant)
            {
                damping = springconstant + 0.001f;
            }

            #endregion
        }

        /// <summary>
        /// Rebuilds everything if the mesh is gone. Otherwise it only moves vertices and the edge
        /// line.
        /// </summary>
        void UpdateMeshes()
        {
            //regenerar el mesh en caso de ser necesario
            if (this.mesh == null)
            {
                this.CreateWaterMesh();
                return;
            }

            //Acá se crean los nuevos vértices
            Vector3[] npoints = new Vector3[this.nodecount * 2];

            int i1 = 0;
            int j1 = this.nodecount;

            //generando de a 2 puntos
            while (i1 < (this.edgecount))
            {
                #region Verifying normal type

                Vector2 trueNormal = (meshSegmentType == MeshSegmentType.Curve ? normals[i1] : flatNormal);

                #endregion

                // The surface vertex is rebuilt from the bottom vertex plus the normal times the
                // column height. At rest y equals depth, which puts the vertex back exactly at its
                // spline point. Example: depth 1, y 1.2 lifts it 0.2 above rest.
                Vector3 posv = this.baseVertices[j1] + new Vector3(trueNormal.x, trueNormal.y, 0f) * y[i1];
                Vector3 posh = this.baseVertices[j1];

                npoints[i1] = meshVertices[i1] = this.transform.TransformPoint(posv) - this.transform.position;
                npoints[j1] = meshVertices[j1] = this.transform.TransformPoint(posh) - this.transform.position;

                i1++;
                j1++;
            }


            int lastind = edgecount + this.nodecount;
            //posición del último punto
            Vector2 iednormal = (meshSegmentType == MeshSegmentType.Curve ? normals[edgecount] : flatNormal);

            // In a loop the last column repeats the first point and y has no entry for it, so it
            // takes column 0's height. This keeps the seam closed.
            var ind = this.spline.Loop ? 0 : this.edgecount;
            Vector3 lastVPos = this.baseVertices[lastind] + new Vector3((float)iednormal.x, (float)iednormal.y, 0f) * y[ind];
            Vector3 lastHPos = this.baseVertices[lastind];

            //y asignándole la posición
            npoints[this.edgecount] = meshVertices[this.edgecount] = this.transform.TransformPoint(lastVPos) - this.transform.position;
            npoints[lastind] = meshVertices[lastind] = this.transform.TransformPoint(lastHPos) - this.transform.position;

            this.mesh.vertices = npoints;

            //Actualizando el LineRenderer
            if (line && edgeMaterial)
            {
                for (int i = 0, j = this.nodecount; i < this.x.Length; i++, j++)
                {
                    #region Verifying normal type

                    Vector2 trueNormal = (meshSegmentType == MeshSegmentType.Curve ? normals[i] : flatNormal);

                    #endregion

                    Vector3 pos = this.baseVertices[j] + new Vector3(trueNormal.x, trueNormal.y, 0f) * y[i];

                    line.SetPosition(i, this.transform.TransformPoint(pos) - this.transform.position);
                }
            }
        }

        #region PHYSICS

        //Aplicando las físicas y decidiendo si cambiar los puntos o no
        void FixedUpdate()
        {
            float sum = 0;
            for (int i = 0; i < this.x.Length; i++)
            {
                // Spring-damper step per column. The pull grows with the distance from rest height
                // (depth), and the velocity term adds drag. Example: springconstant 0.02, y 1.5,
                // depth 1, velocity 0, damping 0.04, mass 1 gives force 0.01 and acceleration
                // -0.01. The height moves by the old velocity before the velocity takes the new
                // acceleration.
                float force = (this.springconstant * (this.y[i] - this.depth)) + (this.velocities[i] * this.damping);
                this.accelerations[i] = -force / this.mass;
                this.y[i] += this.velocities[i];
                this.velocities[i] += this.accelerations[i];
                sum += Mathf.Abs(this.velocities[i]);
            }
            //if us mayor al epsilon
            if (sum > epsilon || touchingObjects > 0)
            {
                // Deltas are gathered in one pass and added to the heights in a second pass. This
                // way every column in a pass reads heights from the start of that pass, not ones
                // its neighbour just changed. Velocities, however, are added during the first
                // pass. The whole exchange repeats 8 times per fixed step.
                float[] leftDeltas = new float[this.x.Length];
                float[] rightDeltas = new float[this.x.Length];

                //propagación
                //  1
                //0    2
                //  3
                if (spline.Loop)
                {
                    for (int j = 0; j < 8; j++)
                    {
                        for (int i = 0; i < this.x.Length; i++)
                        {
                            // Adding y.Length before the modulo keeps the index non-negative,
                            // because C# % keeps the sign. For i = 0 the left neighbour is the
                            // last column.
                            int lInd = (this.y.Length + i - 1) % this.y.Length;
                            leftDeltas[i] = this.spread * (this.y[i] - this.y[lInd]);
                            this.velocities[lInd] += leftDeltas[i];

                            int rInd = (i + 1) % this.y.Length;
                            rightDeltas[i] = this.spread * (this.y[i] - this.y[rInd]);
                            this.velocities[rInd] += rightDeltas[i];
                        }

                        for (int i = 0; i < this.x.Length; i++)
                        {
                            int lInd = (this.y.Length + i - 1) % this.y.Length;
                            int rInd = (i + 1) % this.y.Length;

                            this.y[lInd] += leftDeltas[i];
                            this.y[rInd] += rightDeltas[i];
                        }
                    }
                }
                else
                {
                    for (int j = 0; j < 8; j++)
                    {
                        for (int i = 0; i < this.x.Length; i++)
                        {
                            if (i > 0)
                            {
                                leftDeltas[i] = this.spread * (this.y[i] - this.y[i - 1]);
                                this.velocities[i - 1] += leftDeltas[i];
                            }
                            if (i < this.x.Length - 1)
                            {
                                rightDeltas[i] = this.spread * (this.y[i] - this.y[i + 1]);
                                this.velocities[i + 1] += rightDeltas[i];
                            }
                        }

                        for (int i = 0; i < this.x.Length; i++)
                        {
                            if (i > 0)
                            {
                                this.y[i - 1] += leftDeltas[i];
                            }
                            if (i < this.x.Length - 1)
                            {
                                this.y[i + 1] += rightDeltas[i];
                            }
                        }
                    }
                }
                //si la spline es un bucle no aplicar nada importa velocidades

                if (!spline.Loop && edgeSize > 0)
                {
                    int complement;
                    if (forceOnEdgesTop < 1 || forceOnEdgesBottom < 1)
                    {
                        for (int i = 0; i < edgeSize; i++)
                        {
                            float part = 0;

                            if (y[i] > depth)
                            {
                                // The weight rises linearly from forceOnEdgesTop at the outermost
                                // column to 1 at edgeSize. Example: edgeSize 5, forceOnEdgesTop 0,
                                // i 2 gives 0.4, so 40% of the rise above depth is kept.
                                part = Mathf.Lerp(forceOnEdgesTop, 1, (float)i / (float)(edgeSize));
                                float force = (y[i] - depth) * part;
                                if (waveLimitTop && force > waveLimitDistance)
                                {
                                    force = waveLimitDistance;
                                }

                                y[i] = depth + force;
                            }
                            else if (y[i] < depth)
                            {
                               part = Mathf.Lerp(forceOnEdgesBottom, 1, (float)i / (float)(edgeSize));
                                float force = (depth - y[i]) * part;
                                y[i] = depth - force;
                            }

                            // The mirrored column from the other end takes the same weights by its
                            // own height.
                            complement = this.x.Length - i - 1;
                            if (y[complement] > depth)
                            {
                                float force = (y[complement] - depth) * Mathf.Lerp(forceOnEdgesTop, 1, (float)i / (float)(edgeSize));
                                if (waveLimitTop && force > waveLimitDistance)
                                {
                                    force = waveLimitDistance;
                                }
                                y[complement] = depth + force;
                            }
                            else if (y[complement] < depth)
                            {
                                float force = (depth - y[complement]) * Mathf.Lerp(forceOnEdgesBottom, 1, (float)i / (float)(edgeSize));
                                y[complement] = depth - force;
                            }
                        }
                    }
                }

                // The wave limit holds on every column, not only on the softened edges.
                if (waveLimitTop)
                {
                    for (int i = 0; i < this.y.Length; i++)
                    {
                        if (y[i] > depth + waveLimitDistance)
                        {
                            y[i] = depth + waveLimitDistance;
                        }
                    }
                }

                UpdateMeshes();

            }
            // Floating forces run every step while anything touches, even when the surface is
            // still.
            if (touchingObjects > 0)
            {
                RefreshCollidingTouches();
                if (physicsEnabled)
                {
                    UpdateFloatingObjects();
                }
            }
        }
        #endregion

        #region dynamic physics
        void OnTriggerEnter2D(Collider2D hit)
        {

            //incrementando número de colisiones
            touchingObjects++;

            //activando triggers en caso de que no lo estén
            EnableInnerColliders();

            //guardando colisión
            touchingColliders[hit] = new List<int>();

            //si no es para generar ondas, simplemente omitir físicas
            if (!this.onEnter)
                return;



            //obtener rigidbody
            Rigidbody2D body = hit.GetComponent<Rigidbody2D>();

            if (body == null)
                return;

            //Calculando fuerza
            float force = body.velocity.magnitude * body.mass / 20 * Mathf.Abs(forceMultiplier);
			
			// Test panel values are diagnostics only and do not change the simulation.
			if (testPanel != null) {
				testPanel.lastForceRaw = Mathf.Abs(body.velocity.magnitude * body.mass / 20);
				testPanel.lastForceAfterMultiplier = testPanel.lastForceRaw * this.forceMultiplier;
                testPanel.lastForceIgnored = Mathf.Abs(testPanel.lastForceAfterMultiplier) < forceThreshold;

                if (Mathf.Abs(force) < forceThreshold) {
                    testPanel.lastForceAfterClamp = -1;
                    testPanel.lastForceClamped = false;
				} else { 
					testPanel.lastForceClamped = !(force == Mathf.Clamp(force, forceClampLow, forceClampHigh));
					testPanel.lastForceAfterClamp = Mathf.Clamp(force, forceClampLow, forceClampHigh);
				}

			}

			//quitando fuerza en caso de que no tenga efecto
			if (Mathf.Abs(force) < forceThreshold)
                return;

            //limpiando fuerza
            force = Mathf.Clamp(force, forceClampLow, forceClampHigh);

            if (slowdownOnEnterOrLeave)
            {
                // 0.6 keeps 60% of the speed, a 40% slowdown. On exit 0.9 gives a 10% slowdown.
                body.velocity = body.velocity * 0.6f;
            }


            //refrescando colisiones cercanas
            RefreshCollidingTouches();

            //obteniendo valor en colisiones cercanas
            List<int> pointIndices;

            if (touchingColliders.ContainsKey(hit) && (pointIndices = touchingColliders[hit]).Count > 0)
            {
                var count = pointIndices.Count;
                if (forceMultiplier > 0)
                {
                    // With a positive multiplier an entering body pushes the surface down
                    // (negative velocity). On exit the sign is flipped only for a negative
                    // multiplier, so by default exit pulls the surface up.
                    force = -force;
                }
                if (count == 1)
                {
                    velocities[pointIndices[0]] += force;
                }
                else
                {
                    // The force is split evenly over the touched columns. Example: force 1 over 4
                    // columns adds 0.25 to each.
                    float realF = force / count;

                    for (int i = 0; i < count; i++)
                    {
                        velocities[pointIndices[i]] += realF;
                    }
                }
                if (this.onEnterEvent != null)
                {
                    // Listeners get the clamped force with the sign applied to the water.
                    this.onEnterEvent.Invoke(force);
                }
            }
        }
        void OnTriggerExit2D(Collider2D hit)
        {
            if (onExit)
            {
                //obtener rigidbody
                Rigidbody2D body = hit.GetComponent<Rigidbody2D>();

                if (body != null)
                {
                    if (testPanel != null) {
						testPanel.lastForceRaw = Mathf.Abs(body.velocity.magnitude * body.mass / 20);
						testPanel.lastForceAfterMultiplier = testPanel.lastForceRaw * this.forceMultiplier;
                        testPanel.lastForceIgnored = Mathf.Abs(testPanel.lastForceAfterMultiplier) < forceThreshold;

                        var anotherForce = body.velocity.magnitude * body.mass / 20 * Mathf.Abs(this.forceMultiplier);
                        if(Mathf.Abs(anotherForce) >= forceThreshold) {
                            testPanel.lastForceClamped = !(anotherForce == Mathf.Clamp(anotherForce, forceClampLow, forceClampHigh));
                            testPanel.lastForceAfterClamp = Mathf.Clamp(anotherForce, forceClampLow, forceClampHigh);
                        } else {
                            testPanel.lastForceClamped = false;
                            testPanel.lastForceAfterClamp = -1;
                        }

                    }

                    //Calculando fuerza
                    float force = body.velocity.magnitude * body.mass / 20 * Mathf.Abs(forceMultiplier);

                    //quitando fuerza en caso de que no tenga efecto
                    if (Mathf.Abs(force) >= forceThreshold)
                    {
                        //limpiando fuerza
                        force = Mathf.Clamp(force, forceClampLow, forceClampHigh);

                        if (slowdownOnEnterOrLeave)
                        {
                            body.velocity = body.velocity * 0.9f;
                        }

                        // If the exiting collider has no known columns, the triggers are enabled
                        // and refreshed once to find where it left.
                        if (!touchingColliders.ContainsKey(hit) || touchingColliders[hit].Count == 0)
                        {
                            EnableInnerColliders();
                            RefreshCollidingTouches();
                        }

                        //obteniendo valor en colisiones cercanas
                        List<int> pointIndices = touchingColliders.ContainsKey(hit) ? touchingColliders[hit] : null;

                        if (pointIndices != null && pointIndices.Count > 0)
                        {
                            var count = pointIndices.Count;

                            if (forceMultiplier < 0)
                            {
                                force = -force;
                            }
                            if (count == 1)
                            {
                                velocities[pointIndices[0]] += force;
                            }
                            else
                            {
                                float realF = force / count;

                                for (int i = 0; i < count; i++)
                                {
                                    velocities[pointIndices[i]] += realF;
                                }
                            }
                        }

                        if (this.onExitEvent != null)
                        {
                            this.onExitEvent.Invoke(force);
                        }

                    }

                }
            }


            //limpiando colisiones
            if (touchingColliders.ContainsKey(hit))
            {
                touchingColliders.Remove(hit);
            }

            // Recounted from the dictionary rather than decremented, so the count always matches
            // the tracked colliders.
            touchingObjects = touchingColliders.Count;

            if (touchingObjects == 0)
            {
                DisableInnerColliders();

            }
        }
        #endregion dynamic physics


        #region Mass down attempt
        void UpdateFloatingObjects()
        {
            // A zero threshold is replaced because it divides tDistance below.
            if (floatThreshold == 0)
            {
                floatThreshold = 0.001f;
            }

            foreach (KeyValuePair<Collider2D, List<int>> pair in touchingColliders)
            {
                var key = pair.Key;
                var value = pair.Value;

                if (value.Count > 0)
                {
                    // The middle entry of the touched columns anchors the floating force. Example:
                    // columns [3, 4, 5, 6] pick 5.
                    int index = value[value.Count / 2];
                    switch (this.forceDirection)
                    {
                        case ForceDirection.Gravity:
                            {
                                ApplyForceTowardsGravity(key, index);
                                break;
                            }
                        case ForceDirection.NormalToSpline:
                            {
                                ApplyForceTowardsSplineNormal(key, index);
                                break;
                            }
                    }
                }
            }
        }

        void RefreshCollidingTouches()
        {
            Dictionary<Collider2D, List<int>> newTouching = new Dictionary<Collider2D, List<int>>();
            ContactFilter2D filter = new ContactFilter2D();
            // OverlapCollider fills at most the array's length, so each trigger reports up to 5
            // colliders per call.
            Collider2D[] results = new Collider2D[5];

            for (int i = 0; i < this.edgecount; i++)
            {
                int overlaps = innerColliders[i].OverlapCollider(filter, results);
                for (int o = 0; o < overlaps; o++)
                {
                    // Only colliders already registered by OnTriggerEnter2D are kept. Other
                    // objects overlapping a trigger are ignored.
                    if (results[o].isActiveAndEnabled && touchingColliders.ContainsKey(results[o]))
                    {
                        if (!newTouching.ContainsKey(results[o]))
                        {
                            newTouching.Add(results[o], new List<int>());
                        }
                        newTouching[results[o]].Add(i);
                    }
                }
            }

            // The map is replaced whole, so a collider that overlaps no trigger any more drops
            // out. If none remain, the triggers are switched off.
            touchingColliders = newTouching;
            touchingObjects = touchingColliders.Count;

            if (touchingObjects == 0)
            {
                DisableInnerColliders();

            }


        }

        void ApplyForceTowardsGravity(Collider2D coll, int pointIndex)
        {

            Rigidbody2D body = coll.GetComponent<Rigidbody2D>();

            if (body != null)
            {
                //objetivo, force towards this point every frame
                Vector3 p2 = transform.TransformPoint(baseVertices[pointIndex + nodecount]);

                //distances
                Vector2 distanceToRefresh = p2 - transform.TransformPoint(baseVertices[pointIndex]);
                // p2 is the column's bottom vertex, so maxDistance is the column length and
                // currentDistance runs from the bottom to the body. Example: column length 1 and
                // body 0.3 from the bottom give tDistance 0.7. With floatThreshold 50, diff is
                // 0.986.
                Vector2 currentDistance = p2 - coll.transform.position;

                float maxDistance = distanceToRefresh.magnitude;
                // A body farther from the bottom than the column length is only slowed by 2% per
                // step while stayOnEdge is set. It gets no upward push.
                if (currentDistance.magnitude > maxDistance && stayOnEdge)
                {
                    body.velocity = body.velocity * 0.98f;
                    body.angularVelocity = body.angularVelocity * 0.98f;
                }
                else
                {
                    float fm = forceProportionalToMass ? this.forceMagnitude * body.mass : this.forceMagnitude;
                    float tDistance = forceDependsOnDistance ? Mathf.Abs(maxDistance - currentDistance.magnitude) : maxDistance/2;
                    float diff = 1 - (tDistance / floatThreshold);
                    if (diff > 0)
                    {
                        // Buoyancy opposes gravity, scaled by mass and reduced by upward speed
                        // times waterDensity. Example: mass 1, diff 0.98, vy 2, density 0.125
                        // gives a factor of 0.73 of gravity's size.
                        Vector3 fb = -Physics2D.gravity * body.mass * (diff - (body.velocity.y * this.waterDensity));

                        Vector3 extraF = new Vector3(0, fm, 0);

                        body.AddForceAtPosition(fb + extraF, coll.transform.position);
                    }
                }

            }
        }

        void ApplyForceTowardsSplineNormal(Collider2D coll, int pointIndex)
        {

            Rigidbody2D body = coll.GetComponent<Rigidbody2D>();

            if (body != null)
            {
                //objetivo, force towards this point every frame
                Vector3 p2 = transform.TransformPoint(baseVertices[pointIndex + nodecount]);

                //distances
                Vector2 localSpacedDistance = p2 - transform.TransformPoint(baseVertices[pointIndex]);
                Vector2 currentDistance = p2 - coll.transform.position;

                var normalizedDistance = localSpacedDistance.normalized;
                float maxDistance = localSpacedDistance.magnitude;
                if (currentDistance.magnitude > maxDistance && stayOnEdge)
                {
                    body.velocity = body.velocity * 0.98f;
                    body.angularVelocity = body.angularVelocity * 0.98f;
                }
                else
                {
                    float fm = forceProportionalToMass ? this.forceMagnitude * body.mass : this.forceMagnitude;
                    // Unlike the gravity variant this is not made absolute. A body farther from
                    // the bottom than the column length gives diff above 1.
                    float tDistance = forceDependsOnDistance ? maxDistance - currentDistance.magnitude : maxDistance/2;
                    float diff = 1 - (tDistance / floatThreshold);
                    if (diff > 0)
                    {
                        Vector3 fb = -Physics2D.gravity * body.mass * (diff - (body.velocity.y * this.waterDensity));

                        // localSpacedDistance points from the surface to the bottom, so its
                        // negation pushes toward the surface along the spline normal.
                        Vector3 extraF = -normalizedDistance * fm;

                        body.AddForceAtPosition(fb + extraF, coll.transform.position);
                    }
                }

            }
        }

        void CreateInnerColliders(bool enabled = true)
        {
            // Both branches equal edgecount, giving one trigger per segment. The loop body reads
            // column forward + 1, so the count must stay below nodecount.
            var pointCount = this.spline.Loop ? this.x.Length : this.nodecount - 1;

            this.collidersObject = new GameObject("Triggers");

            collidersObject.layer = this.gameObject.layer;
            this.collidersObject.transform.parent = this.transform;
            this.collidersObject.transform.localPosition = Vector3.zero;

            innerColliders = new PolygonCollider2D[pointCount];
            innerGOs = new GameObject[pointCount];

            for (int forward = 0, back = this.nodecount; forward < pointCount; forward++, back++)
            {
                GameObject col = new GameObject("Trigger " + forward);
                col.transform.parent = collidersObject.transform;
                col.layer = this.gameObject.layer;
                col.transform.localPosition = Vector3.zero;

                col.SetActive(enabled);

                // Each trigger quad reaches 0.15 units above its surface vertices and 0.15 below
                // its bottom vertices, so a body resting just on the surface still overlaps it.
                Vector3 separator = (meshVertices[forward] - meshVertices[back]).normalized * 0.15f;
                Vector3 separator2 = (meshVertices[forward + 1] - meshVertices[back + 1]).normalized * 0.15f;

                Vector2[] points = new Vector2[] {
                    meshVertices[forward] + separator,
                    meshVertices[forward + 1] + separator2,
                    meshVertices[back + 1] - separator2,
                    meshVertices[back] - separator
                };

                PolygonCollider2D pcoll = col.AddComponent<PolygonCollider2D>();
                pcoll.points = points;
                pcoll.isTrigger = true;

                innerColliders[forward] = pcoll;
                innerGOs[forward] = col;
            }


        }

        void EnableInnerColliders()
        {
            if (this.collidersObject != null)
            {
                collidersObject.SetActive(true);
            }
        }

        void DisableInnerColliders()
        {
            if (this.collidersObject != null)
            {
                collidersObject.SetActive(false);
            }
        }
        #endregion
        #region public methods

        /// <summary>
        /// Obtain the mesh. Can be used for setting optimization or something.
        /// </summary>
        public Mesh GetMesh()
        {
            return this.mesh;
        }

        /// <summary>
        /// Simulates wave at given index.
        /// </summary>
        /// <param name="pos">Index.</param>
        /// <param name="force">Force.</param>
        public void SimulateWaveAtIndex(int pos, float force)
        {
            if (this.y.Length == 0)
                return;
            // Waves start only in play mode. pos wraps by the column count.
            if (Application.isPlaying)
                this.velocities[pos % this.y.Length] += force;

        }

        /// <summary>
        /// Simulates wave at given index.
        /// </summary>
        /// <param name="pos">Index.</param>
        /// <param name="force">Force.</param>
        public void SimulateWaveAreaAtIndex(int pos, float force, int size)
        {
            if (this.y.Length == 0)
                return;
            // An area as large as the whole water is ignored.
            if (size >= this.y.Length)
                return;

            if (Application.isPlaying)
            {
                float realF = force / size;

                if (spline.Loop)
                {
                    for (int i = 0; i < size; i++)
                    {
                        if (i >= this.y.Length)
                            break;
                        // A loop wraps past the end. An open spline stops at the last column, and
                        // force meant for the columns beyond is not applied. Example: pos 8, size
                        // 4, length 10 reaches only columns 8 and 9.
                        this.velocities[(pos + i) % this.y.Length] += realF;
                    }
                }
                else
                {
                    for (int i = 0; i < size; i++)
                    {
                        if (pos + i >= this.y.Length)
                            break;
                        this.velocities[(pos + i) % this.y.Length] += realF;
                    }
                }

            }

        }

        /// <summary>
        /// Simulates a wave at random point of the water
        /// </summary>
        /// <param name="force">The force of the wave.</param>
        public void SimulateWaveAtRandomPos(float force)
        {
            if (this.y.Length == 0)
                return;
            if (Application.isPlaying)
            {
                // The integer Random.Range excludes its upper bound, so the last column is never
                // picked.
                int ind = UnityEngine.Random.Range(0, this.y.Length - 1);
                this.velocities[ind % this.y.Length] += force;
            }

        }

        /// <summary>
        /// Simulates a wave at random point of the water
        /// </summary>
        /// <param name="force">The force of the wave.</param>
        /// <param name="size">The size of the area of the wave.</param>
        public void SimulateWaveAtRandomPosArea(float force, int size)
        {
            if (this.y.Length == 0)
                return;
            if (size >= this.y.Length)
                return;
            if (Application.isPlaying)
            {
                int ind = UnityEngine.Random.Range(0, this.y.Length - 1);
                if (size <= 1)
                {
                    this.SimulateWaveAtIndex(ind, force);
                    return;
                }
                this.SimulateWaveAreaAtIndex(ind, force, size);
            }
        }

        #endregion


        #region public methods
        /// <summary>
        /// Verifica si coloca la escala especial que permite estirar y/o comprimir la imágen o repetirla
        /// </summary>
        /// <returns>The scale after stretch.</returns>
        /// <param name="info">Info.</param>
        public Vector3 GetScaleAfterStretch(MaterialTextureInfo info)
        {
            // True for the four quarter-turn modes, where the sprite's width and height swap
            // roles.
            bool is180 =
                info.rotation == MaterialTextureInfo.RotationMode.LEFT ||
                info.rotation == MaterialTextureInfo.RotationMode.RIGHT ||
                info.rotation == MaterialTextureInfo.RotationMode.FLIP_LEFT ||
                info.rotation == MaterialTextureInfo.RotationMode.FLIP_RIGHT;



            Vector2 extras = Vector2.one;
            // The scale is clamped to at least 0.01 so the repeat divisions stay finite.
            float h = Mathf.Clamp(info.scale.x, 0.01f, float.MaxValue) * (!is180 ? info.sprite.bounds.size.x : info.sprite.bounds.size.y);
            float v = Mathf.Clamp(info.scale.y, 0.01f, float.MaxValue) * (!is180 ? info.sprite.bounds.size.y : info.sprite.bounds.size.x);

            //if no stretch, calculate needed repetitions and return
            switch (info.stretchType)
            {
                case MaterialTextureInfo.SpriteStretchType.ADAPTATIVE:
                    {
                        // ADAPTATIVE rounds to whole repeats, adding one only when the fraction
                        // exceeds stretchValue. Example: length 10 and tile width 3 give 3.33;
                        // stretchValue 0.5 gives 3 and stretchValue 0.2 gives 4.
                        float ih = this.spline.Length / h;
                        float remainderh = ih % 1;
                        ih = (int)ih;
                        float fih = remainderh <= info.stretchValue ? ih : ih + 1;

                        ih = depth / v;
                        float remainderv = ih % 1;
                        ih = (int)ih;
                        float fiv = remainderv <= info.stretchValue ? ih : ih + 1;


                        // At least one repeat on each axis.
                        if (fiv <= 0)
                            fiv = 1;
                        if (fih <= 0)
                            fih = 1;

                        extras = !is180 ? new Vector2(fih, fiv) : new Vector2(fiv, fih);
                        break;
                    }
                case MaterialTextureInfo.SpriteStretchType.CONTINUOUS:
                    {
                        // CONTINUOUS keeps fractional repeats, so the texture is never stretched
                        // to fit.
                        float ih = this.spline.Length / h;

                        float iv = depth / v;

                        extras = !is180 ? new Vector2(ih, iv) : new Vector2(iv, ih);
                        break;
                    }

            }


            return extras;
        }

        /// <summary>
        /// Calculates the proper points to draw the spline.
        /// </summary>
        /// <returns>The points.</returns>
        public List<Vector3> CalculatePoints()
        {
            if (this.pointsPerUnit < 1)
            {
                this.pointsPerUnit = 1;
            }

            // Sample count from length. Example: length 2.3 and 5 per unit give 11.5, so 11
            // samples with delta 1/11, plus the end point, which every water needs (on a loop it
            // is the first point again).
            float fcount1 = this.spline.Length * this.pointsPerUnit;

            int count1 = (int)fcount1;

            if (count1 == 0)
            {
                count1 = 1;
            }
            delta = 1f / count1;

            List<Vector3> points = new List<Vector3>();

            for (int i = 0; i < count1; i++)
            {
                points.Add(this.spline.GetPositionFromLength01(delta * i));
            }

            points.Add(this.spline.GetPositionFromLength01(1));

            return points;
        }

        /// <summary>
        /// Calculates the lengths of the points from the spline. used for texture mapping.
        /// </summary>
        /// <returns>The lengths in 0-1 range.</returns>
        public List<float> CalculateLengths01()
        {
            if (this.pointsPerUnit < 1)
            {
                this.pointsPerUnit = 1;
            }

            // This must use the same count rules as CalculatePoints so lengths[i] pairs with
            // points[i].
            float fcount1 = this.spline.Length * this.pointsPerUnit;


            int count1 = (int)fcount1;

            if (count1 == 0)
            {
                count1 = 1;
            }
            delta = 1f / count1;

            List<float> points = new List<float>();

            for (int i = 0; i < count1; i++)
            {
                points.Add(delta * i);
            }
            points.Add(1);

            return points;
        }

        public Vector2[] GetPointNormalsSmooth(int level) {
            return GetPointNormalsSmooth(points, spline.Loop, level);
        }

        /// <summary>
        /// The smoothing of the normals of a run of points, shared with BezierSpline, which runs
        /// it over its step points.
        /// </summary>
        public static Vector2[] GetPointNormalsSmooth(List<Vector3> points, bool loop, int level) {
            if (level < 1) level = 1;
            int distance = points.Count - 1;
            Vector2[] rawNormals = new Vector2[points.Count];

            //calculate raw normals, according to spline
            for (int i = 0; i < distance; i++) {
                Vector3 res = points[i + 1] - points[i];
                res = res.normalized;
                // The segment direction rotated 90° counterclockwise. Example: direction (1, 0)
                // gives (0, 1). The last point copies the previous normal because it has no next
                // segment, so at least two points are needed.
                rawNormals[i] = new Vector3(-res.y, res.x);
            }
            rawNormals[distance] = rawNormals[distance - 1];

            if (level == 1) {
                Vector2[] normalResult = new Vector2[points.Count];

                for ( int i = 1; i < distance; i++) {
                    normalResult[i] = ( rawNormals[i - 1] + rawNormals[i]).normalized;
                }

                normalResult[0] = rawNormals[0];
                normalResult[distance] = rawNormals[distance];
                if (loop) {
                    normalResult[0] += rawNormals[distance];
                    normalResult[0].Normalize();
                    normalResult[distance] = normalResult[0];
                }

                return normalResult;
            }

            Vector2[] finalNormals = new Vector2[points.Count];

            //calculate and average normal only using high levels.
            //reduces error on normals
            if (!loop) {

                for ( int i = 0; i < level; i++) {
                    for (int j = -i; j < level; j++) {
                        if (i + j >= 0 && i + j < points.Count)
                            finalNormals[i] += rawNormals[i + j];
                    }
                    finalNormals[i].Normalize();
                }
                for (int i = points.Count - level;  i < points.Count; i++ ) {
                    for (int j = -level; j < level; j++) {
                        if (i + j >= 0 && i + j < points.Count)
                            finalNormals[i] += rawNormals[i + j];
                    }
                    finalNormals[i].Normalize();
                }

                // Each inner normal averages the window of 2 * level raw normals from i - level to
                // i + level - 1.
                for (int i = level; i < points.Count - level; i++) {
                    for (int j = -level; j < level; j++) {
                        finalNormals[i] += rawNormals[i + j];
                    }
                    finalNormals[i].Normalize();
                }

                // The end columns are set back to their own segment's normal.
                finalNormals[0] = rawNormals[0];
                finalNormals[distance] = rawNormals[distance];
            } else { 
                List<Vector2> normalListMemory = new List<Vector2>(rawNormals);
                // In a loop the last point repeats the first, so its normal is dropped. Windows
                // then wrap around, and the last normal copies the first.
                normalListMemory.RemoveAt(normalListMemory.Count - 1);

                for ( int i = 0; i < normalListMemory.Count; i++) {
                    for (int j = -level; j < level; j++) {
                        finalNormals[i] += normalListMemory[(i + j + normalListMemory.Count) % normalListMemory.Count];
                    }
                    finalNormals[i].Normalize();
                }

                finalNormals[distance] = finalNormals[0];
            }

            return finalNormals;
        }

        #endregion
    }
}
