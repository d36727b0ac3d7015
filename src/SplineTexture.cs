/*
 * Draws a texture along a spline and can cap it with begin and end assets. Awake and every
 * OnUpdateCallback clear the previous pass, apply SIMPLE-mode scaling, build the base and then
 * place the end assets, in that order. The base is a tiled SpriteRenderer for a single straight
 * two-point run, and otherwise a generated strip mesh. Created objects, the mesh and material
 * copies are kept in serialized fields so the next clear can destroy them.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Tordavan
{

public class SplineTexture : SplineModifierWithCallbacks
{
	public enum ControlMode
	{
		SIMPLE,
		ADVANCED
	}

	public enum OrientationMode
	{
		HORIZONTAL,
		VERTICAL
	}	

	/// <summary>
	/// Shared size factor: the sprite base tiles spline.Length / scale, the mesh strip widens by
	/// it, and in SIMPLE mode it becomes the uniform scale of both end assets.
	/// </summary>
	public float scale = 1f;
	public MaterialTextureInfo textureBase = new MaterialTextureInfo(true);
	
	public MaterialAssetInfo assetBegin = new MaterialAssetInfo(true);
	public MaterialAssetInfo assetEnd = new MaterialAssetInfo(true);
	[ColorUsage(true)]
	[SerializeField]
	public Color tint = new Color(1f, 1f, 1f, 1f);
	[SerializeField]
	public bool useTint;
	/// <summary>
	/// When null, sprite renderers keep their default material, CreateMaterial returns null so the
	/// mesh gets none, and instantiated end objects keep their own.
	/// </summary>
	[Tooltip("Note 1: using Default Sprite Material avoids mesh having the correct texture scale\nNote 2 : Sprites will be used instead of mesh if the spline is a 2 points rect\n   also means the material is not needed at all in this case")]
	public Material material;

	[SerializeField]
	Mesh mesh;
	/// <summary>
	/// Serialized so the references persist with the component and ClearAllButMesh can still find
	/// and destroy these objects on a later pass.
	/// </summary>
	[SerializeField]
	GameObject meshObject;
	[SerializeField]
	GameObject createdObjectEnd;
	[SerializeField]
	GameObject createdObjectBegin;
	[SerializeField]
	List<Material> createdMaterials = new List<Material>();

	/// <summary>
	/// Added to the sorting order of the base and of both end assets, e.g. 2 gives the base 2 and
	/// each end 3 with the default orders.
	/// </summary>
	[SerializeField]
	public int additionalOrderInLayer;

	[SerializeField]
	public int sortingLayerIDBegin;
	[SerializeField]
	public int sortingLayerIDSpline;
	[SerializeField]
	public int sortingLayerIDEnd;

	[SerializeField]
	public int orderInLayerBegin = 1;
	[SerializeField]
	public int orderInLayerSpline;
	[SerializeField]
	public int orderInLayerEnd = 1;
	[Tooltip("Copies this GameObject's layer to created elements.\n * does not change layers of children from instantiated objects")]	
	public bool useGameobjectLayer = true;

	/// <summary>
	/// In SIMPLE mode SetScaleByControls overwrites both end assets' scale and rotation on every
	/// rebuild; ADVANCED keeps the values set on the assets.
	/// </summary>
	[Tooltip("TL;DR: Want different scales ? enable advanced\n\nADVANCE mode makes the scales of edge objects independent from main scale, everything else remains untouched, even if its hidden\n")]
	public ControlMode controlMode;

	public OrientationMode orientation;

	/// <summary>
	/// Clearing first removes objects left from serialized state so the rebuild doesn't duplicate
	/// them. SetScaleByControls must run before AddEndObjects, which reads the asset scales it
	/// sets.
	/// </summary>
	void Awake()
	{
		RefreshComponents();
		spline.Refresh();

		ClearAllButMesh();

		SetScaleByControls();

		CreateBase();

		AddEndObjects();
	}

	/// <summary>
	/// The mesh asset, created materials and objects are destroyed on every pass, so the
	/// instances count never grows.
	/// </summary>
	protected override void OnUpdateCallback()
	{
		ClearAll();

		SetScaleByControls();

		CreateBase();

		AddEndObjects();
	}

	protected override void OnDestroy()
	{
		// The mesh asset was created by this component, so it is destroyed with it.
		if(mesh != null)
			DestroyImmediate(mesh);

		base.OnDestroy();
	}

	/// <summary>
	/// Tiled SpriteRenderer centred on the spline's midpoint (t = 0.5) and turned to the direction
	/// at t = 0; returns null when the base sprite or its texture is missing.
	/// </summary>
	public GameObject CreateSpriteBase()
	{
		if (textureBase.sprite == null ||
			textureBase.sprite.texture == null)
			return null;

		GameObject temp = new GameObject("Base - " + textureBase.sprite.name);
		SpriteRenderer sr = temp.AddComponent<SpriteRenderer>();
		sr.sprite = textureBase.sprite;
		sr.drawMode = SpriteDrawMode.Tiled;
		sr.adaptiveModeThreshold = textureBase.stretchValue;
		sr.tileMode = (textureBase.stretchType == MaterialTextureInfo.SpriteStretchType.ADAPTATIVE) ? SpriteTileMode.Adaptive : SpriteTileMode.Continuous;

		MaterialTextureInfo.RotationMode rot = textureBase.rotation;

        if(orientation==OrientationMode.HORIZONTAL)
        {
			// HORIZONTAL shifts the rotation one step; flipped then marks the modes turning the
			// sprite by 90 degrees, which swaps the axis that must carry the length.
			rot = MaterialTextureInfo.RotateLeft(rot);
        }
		bool flipped = rot == MaterialTextureInfo.RotationMode.LEFT || rot == MaterialTextureInfo.RotationMode.RIGHT || rot == MaterialTextureInfo.RotationMode.FLIP_LEFT || rot == MaterialTextureInfo.RotationMode.FLIP_RIGHT;

		// Both orientations size alike; only flipped picks the axis. E.g. Length 8 and scale 2
		// give 4 tiled units, which the transform scale of 2 brings back to 8.
		if(orientation==OrientationMode.VERTICAL)
		{
            if(flipped)
			{
				sr.size = new Vector2(spline.Length / scale, sr.size.y);
			}
			else
			{
				sr.size = new Vector2(sr.size.x, spline.Length / scale);
			}
        }
		else
		{
            if(flipped)
			{
				sr.size = new Vector2(spline.Length / scale, sr.size.y);
			}
			else
			{
				sr.size = new Vector2(sr.size.x, spline.Length / scale);
			}
        }

		bool flippedScale = rot == MaterialTextureInfo.RotationMode.FLIP_180 || rot == MaterialTextureInfo.RotationMode.FLIP_HORIZONTAL || rot == MaterialTextureInfo.RotationMode.FLIP_LEFT || rot == MaterialTextureInfo.RotationMode.FLIP_RIGHT;		

        Vector3 midPoint = spline.transform.TransformPoint(spline.GetPositionAtT(0.5f));
		float angle = -Utils.GetAngleFromDir(spline.GetDirectionAtT(0));

		// Set before parenting, so this is still a world position; assigning parent below keeps
		// the world pose.
		temp.transform.localPosition = midPoint;
		

		if (flippedScale)
		{
			temp.transform.localScale = new Vector3(-scale, scale, scale);
		}
		else
		{
			temp.transform.localScale = new Vector3(scale, scale, scale);
		}

		temp.transform.rotation = spline.transform.rotation;

        // Added to the path angle on top of the spline's own rotation; NONE and FLIP_HORIZONTAL
        // add nothing.
        float rotAngle = 0;
        switch (rot)
        {
            case MaterialTextureInfo.RotationMode.LEFT:
                rotAngle = 90;
				break;
            case MaterialTextureInfo.RotationMode.RIGHT:
                rotAngle = -90;
                break;
			case MaterialTextureInfo.RotationMode._180:
                rotAngle = 180;
				break;
            case MaterialTextureInfo.RotationMode.FLIP_180:
                rotAngle = 180;
                break;
            case MaterialTextureInfo.RotationMode.FLIP_HORIZONTAL:
                rotAngle = 0;
                break;
            case MaterialTextureInfo.RotationMode.FLIP_LEFT:
                rotAngle = 90;
                break;
            case MaterialTextureInfo.RotationMode.FLIP_RIGHT:
                rotAngle = -90;
                break;
        }

		temp.transform.Rotate(new Vector3(0, 0, angle + rotAngle));

		temp.transform.parent = spline.transform;
        sr.sortingOrder = orderInLayerSpline + additionalOrderInLayer;
        sr.sortingLayerID = sortingLayerIDSpline;

		if (material)
		{
			sr.sharedMaterial = material;
		}

		if(useGameobjectLayer)
		{
			temp.layer = gameObject.layer;
		}

		if(useTint)
		{
			sr.color = tint;
		}

		return temp;
	}

	/// <summary>
	/// Extrudes the step points into a strip: row i lies on the +normal side and row j = numPoints
	/// + i on the -normal side, each neighbouring pair forming a quad of two triangles. Returns
	/// null when the base sprite or its texture is missing.
	/// </summary>
	public GameObject CreateMeshBase()
	{
		if (textureBase.sprite == null ||
			textureBase.sprite.texture == null)
			return null;

		//create

		GameObject temp = new GameObject("Mesh");
		temp.layer = gameObject.layer;
		temp.transform.parent = this.transform;
		temp.transform.localPosition = Vector3.zero;

		MeshRenderer mr = temp.AddComponent<MeshRenderer>();
		MeshFilter mf = temp.AddComponent<MeshFilter>();

		mesh = new Mesh();

		// Spline data must be current before step points and normals are read; both are indexed by
		// the same step index.
		spline.RefreshIfMissingData();
		List<Vector3> points = spline.GetAllStepPoints();

		Vector2[] normalsPoint = spline.GetPointNormalsSmooth(2);

		// E.g. 5 step points give 10 vertices, 4 quads and 24 triangle indices. An empty list
		// makes the triangle array size negative, and allocating it throws.
		int numPoints = points.Count;
		int numPointsPairs = points.Count - 1;

		MaterialTextureInfo.RotationMode rot = textureBase.rotation;
        if(orientation==OrientationMode.VERTICAL)
        {
			rot = MaterialTextureInfo.RotateRight(rot);
        }
		bool flipped = rot == MaterialTextureInfo.RotationMode.LEFT || rot == MaterialTextureInfo.RotationMode.RIGHT || rot == MaterialTextureInfo.RotationMode.FLIP_LEFT || rot == MaterialTextureInfo.RotationMode.FLIP_RIGHT;

		// Strip thickness follows the sprite's cross-axis: its height, or its width when the mode
		// turns it by 90 degrees.
		float spriteBoundSize =
			!flipped ?
			textureBase.sprite.bounds.size.y : textureBase.sprite.bounds.size.x;

		Vector3[] vertices = new Vector3[numPoints * 2]; //vertices - varias vertices para uma linha
		int[] triangles = new int[numPointsPairs * 6]; //triangles = triangulos + triangulos vão comprometer a modificação de dir

		// Stops before the last point, whose vertices are written after the loop. For i = 0 with 5
		// points, j = 5 and the quad is (0, 1, 6) and (6, 5, 0).
		for (int i = 0, j = numPoints; i < numPoints - 1; i++, j++)
		{
			int index = i * 6;
			triangles[index + 0] = i;
			triangles[index + 1] = i + 1;
			triangles[index + 2] = j + 1;
			triangles[index + 3] = j + 1;
			triangles[index + 4] = j;
			triangles[index + 5] = i;

			Vector2 normal = normalsPoint[i];
			Vector3 point = points[i];

			float distanceFactor = 0;
			// An open spline gets no extra width at its first point; elsewhere sharper corners
			// widen more. E.g. angle 90 gives 0.38; angle 30 gives about 0.633, raised to about
			// 0.823 below 50; angle 180 gives 0.
			if ((spline.Loop == false && (i == 0 || i == points.Count - 1)) == false)
			{
				float angle = Mathf.Abs(spline.GetStepPointAngle(i));

				distanceFactor = ((180 - angle) / 180) * 0.76f;

				if (angle < 50)
				{
					distanceFactor *= 1.3f;
				}
			}

			// E.g. scale 1, factor 0.38 and a sprite bound of 2 move each side 1.38 times the
			// normal.
			Vector2 normalChange = ((scale + distanceFactor) * normal * 0.5f * spriteBoundSize);

			// Transformed to world space, then shifted back by the spline's world position, so the
			// spline's rotation and scale are baked into the vertices.
			vertices[i] = spline.transform.TransformPoint((point + new Vector3(normalChange.x, normalChange.y))) - spline.transform.position;
			vertices[j] = spline.transform.TransformPoint((point - new Vector3(normalChange.x, normalChange.y))) - spline.transform.position;
		}

		Vector3 lastPoint = points[numPointsPairs];
		Vector2 lastNormal = normalsPoint[numPointsPairs];

		float distanceFactorLastPoint = 0;
		// Only a looped spline widens its last point; an open end keeps factor 0.
		if (spline.Loop)
		{
			float angle = Mathf.Abs(spline.GetStepPointAngle(numPointsPairs));
			distanceFactorLastPoint = ((180 - angle) / 180) * 0.76f;

			if (angle < 50)
			{
				distanceFactorLastPoint *= 1.3f;
			}
		}

		Vector2 normalChangeLastPoint = ((scale + distanceFactorLastPoint) * lastNormal * 0.5f * spriteBoundSize);
		int last = numPoints + numPointsPairs;

		vertices[numPointsPairs] = spline.transform.TransformPoint((lastPoint + new Vector3(normalChangeLastPoint.x, normalChangeLastPoint.y))) - spline.transform.position;
		vertices[last] = spline.transform.TransformPoint((lastPoint - new Vector3(normalChangeLastPoint.x, normalChangeLastPoint.y))) - spline.transform.position;

		// One value per step point gives the coordinate along the strip; row i takes one edge of
		// the texture across the strip and row j the other.
		List<float> uvXBasedOnLength = spline.GetAllStepLenghts01();
		float lenght = spline.Length;

		Vector2[] uv = new Vector2[numPoints * 2];

		for (int i = 0, j = numPoints; i < numPoints; i++, j++)
		{
			float realScale = uvXBasedOnLength[i];

			// Each mode puts the along-strip value on u or v, reversed as 1 - value where needed.
			// E.g. NONE gives row i (value, 1) and row j (value, 0).
			switch (rot)
			{
				case MaterialTextureInfo.RotationMode.NONE:
				default:
					uv[i] = new Vector2(realScale, 1);
					uv[j] = new Vector2(realScale, 0);
					break;
				case MaterialTextureInfo.RotationMode.LEFT:
					uv[i] = new Vector2(1, 1 - realScale);
					uv[j] = new Vector2(0, 1 - realScale);
					break;
				case MaterialTextureInfo.RotationMode.RIGHT:
					uv[i] = new Vector2(0, realScale);
					uv[j] = new Vector2(1, realScale);
					break;
				case MaterialTextureInfo.RotationMode._180:
					uv[i] = new Vector2(1 - realScale, 0);
					uv[j] = new Vector2(1 - realScale, 1);
					break;
				case MaterialTextureInfo.RotationMode.FLIP_180:
					uv[i] = new Vector2(realScale, 0);
					uv[j] = new Vector2(realScale, 1);
					break;
				case MaterialTextureInfo.RotationMode.FLIP_HORIZONTAL:
					uv[i] = new Vector2(1 - realScale, 1);
					uv[j] = new Vector2(1 - realScale, 0);
					break;
				case MaterialTextureInfo.RotationMode.FLIP_LEFT:
					uv[i] = new Vector2(0, 1 - realScale);
					uv[j] = new Vector2(1, 1 - realScale);
					break;
				case MaterialTextureInfo.RotationMode.FLIP_RIGHT:
					uv[i] = new Vector2(1, realScale);
					uv[j] = new Vector2(0, realScale);
					break;
			}
		}

		// Vertices are assigned before triangles so every index refers to an existing vertex.
		mesh.vertices = vertices;
		mesh.uv = uv;
		mesh.triangles = triangles;

		mesh.RecalculateBounds();
		mesh.RecalculateNormals(); //for lighting ? i guess
		mesh.RecalculateTangents(); //for lighting ? i guess?

		mf.mesh = mesh;

		// A tracked copy, so tiling and tint edits leave the shared material untouched.
		Material meshMaterial = CreateMaterial(); //create a instance of the material

		if (meshMaterial)
		{
			mr.material = meshMaterial;

			if (textureBase.sprite != null &&
				textureBase.sprite.texture != null &&
				meshMaterial.HasProperty("_MainTex"))
			{
				meshMaterial.SetTexture("_MainTex", textureBase.sprite.texture);

				meshMaterial.mainTextureScale = SplineTerrain2DCreator.GetScaleAfterStretch(textureBase, spline.Length, scale, flipped);

			}

			if(useTint)
			{
				if (meshMaterial.HasProperty("_TintColor"))
				{
					meshMaterial.SetColor("_TintColor", tint);
				}

				if (meshMaterial.HasProperty("_Color"))
				{
					meshMaterial.SetColor("_Color", tint);
				}
			}
		}

		mr.sortingOrder = orderInLayerSpline + additionalOrderInLayer;
		mr.sortingLayerID = sortingLayerIDSpline;

		if(useGameobjectLayer)
		{
			temp.layer = gameObject.layer;
		}

		return temp;
	}

	/// <summary>
	/// A two-point spline with one step per curve is a single straight run, which a tiled sprite
	/// covers; everything else uses the mesh strip.
	/// </summary>
	void CreateBase()
	{
		if(spline.stepsPerCurve == 1 && spline.PointCount == 2)
		{
			meshObject = CreateSpriteBase();
		}
		else
		{
			meshObject = CreateMeshBase();
		}
	}

	/// <summary>
	/// Places one end asset at t, preferring its sprite over its GameObject and returning null with
	/// neither. On a stepped spline, t of exactly 0 or 1 takes the angle from the first or last
	/// step segment, which needs at least two step points.
	/// </summary>
	GameObject AddAssetAtT(MaterialAssetInfo asset, float t, string name, int renderLayer, int orderInLayer)
	{
		List<Vector3> points = spline.GetAllStepPoints();

		Vector3 posFinal = spline.transform.TransformPoint(spline.GetPositionAtT(t));

		float angle = 0;

		if(spline.stepsPerCurve == 1)
		{
			angle = -Utils.GetAngleFromDir(spline.GetDirectionAtT(t));
		}
		else
		{
			if(t == 0)
			{
				angle = -Utils.GetAngleFromDir(points[1] - points[0]);
			}
			else if(t == 1)
			{
				angle = -Utils.GetAngleFromDir(points[points.Count - 1] - points[points.Count - 2]);
			}
			else
			{
				angle = -Utils.GetAngleFromDir(spline.GetDirectionAtT(t));
			}
		}

		if (orientation == SplineTexture.OrientationMode.HORIZONTAL)
		{
			angle += 90;
		}

		if (asset.sprite)
		{
			GameObject temp = new GameObject(name + " - " + asset.sprite.name);

			SpriteRenderer sr = temp.AddComponent<SpriteRenderer>();
			sr.sprite = asset.sprite;

			// Placed in world space and parented afterwards; Translate moves along the object's
			// own axes, e.g. sprite width 2, offset.x 0.5 and scale.x 1 move it 1 unit.
			temp.transform.localPosition = posFinal;
			temp.transform.localScale = new Vector3(asset.scale.x, asset.scale.y, 1);
			temp.transform.rotation = spline.transform.rotation;
			temp.transform.Rotate(new Vector3(0, 0, angle + asset.rotationAngle));

			Vector3 missingOffset = new Vector3(asset.sprite.bounds.size.x * asset.offset.x * asset.scale.x,
												asset.sprite.bounds.size.y * asset.offset.y * asset.scale.y,
												asset.sprite.bounds.size.z * asset.offset.z * asset.scale.z);

			temp.transform.Translate(missingOffset);

			temp.transform.parent = spline.transform;

			if(material != null)
			{
				sr.sharedMaterial = material;
			}

			sr.sortingOrder = orderInLayer + additionalOrderInLayer;
			sr.sortingLayerID = renderLayer;
			if (useGameobjectLayer)
			{
				temp.layer = gameObject.layer;
			}

			if (useTint)
			{
				sr.color = tint;
			}

			return temp;
		}
		else if (asset.gameObj)
		{
			GameObject temp = Instantiate(asset.gameObj);
			// Measured before the asset's scale and turn, like the sprite's own bounds above, so
			// the offset is a fraction of the scaled size along the asset's own axes.
			Bounds b = Utils.GetBounds(temp);

			temp.transform.localPosition = posFinal;
			temp.transform.localScale = asset.scale;
			temp.transform.rotation = spline.transform.rotation;
			temp.transform.Rotate(new Vector3(0, 0, angle + asset.rotationAngle));

			Vector3 missingOffset = new Vector3(b.size.x * asset.offset.x * asset.scale.x,
												b.size.y * asset.offset.y * asset.scale.y,
												b.size.z * asset.offset.z * asset.scale.z);

			temp.transform.Translate(missingOffset);

			temp.transform.parent = spline.transform;

			// Only the root renderer changes; sorting is set only when a material exists, and
			// tinting makes a fresh tracked copy per asset.
			Renderer r = temp.GetComponent<Renderer>();
			if(r)
			{
				Material setMat = useTint ? CreateMaterial() : material;

				if(setMat != null)
				{
					r.sharedMaterial = setMat;
					r.sortingOrder = orderInLayer + additionalOrderInLayer;
					r.sortingLayerID = renderLayer;
					if (useTint)
					{
						if (setMat.HasProperty("_TintColor"))
						{
							setMat.SetColor("_TintColor", tint);
						}

						if (setMat.HasProperty("_Color"))
						{
							setMat.SetColor("_Color", tint);
						}
					}
				}
			}

			if (useGameobjectLayer)
			{
				temp.layer = gameObject.layer;
			}

			return temp;
		}

		return null;
	}

	void AddEndObjects()
	{
		createdObjectBegin = AddAssetAtT(assetBegin, 0, "Begin", sortingLayerIDBegin, orderInLayerBegin);
		createdObjectEnd = AddAssetAtT(assetEnd, 1, "End", sortingLayerIDEnd, orderInLayerEnd);
	}

	void ClearAll()
	{
		if(mesh != null)
			DestroyImmediate(mesh);
		mesh = null;

		ClearAllButMesh();
	}

	/// <summary>
	/// DestroyImmediate removes objects at once rather than at frame end, so the rebuild that
	/// follows never coexists with the old ones.
	/// </summary>
	void ClearAllButMesh()
	{
		if(meshObject)
			DestroyImmediate(meshObject);

		if(createdObjectEnd != null)
			DestroyImmediate(createdObjectEnd);
		if(createdObjectBegin != null)
			DestroyImmediate(createdObjectBegin);

		while(createdMaterials.Count > 0)
		{
			DestroyImmediate(createdMaterials[0]);
			createdMaterials.RemoveAt(0);
		}

		meshObject = null;
		createdObjectEnd = null;
		createdObjectBegin = null;
	}

	/// <summary>
	/// Sets sorting only on the root renderer, then gives root and child renderers the shared
	/// material; GetComponentsInChildren also returns the root, hence the skip.
	/// </summary>
	void ApplyMaterial(GameObject obj, SortingLayer layer, int orderInLayer)
	{
		if (material == null)
		{
			return;
		}

		List<Renderer> renderers = new List<Renderer>();

		Renderer renderer = obj.GetComponent<Renderer>();
		if (renderer)
		{
			renderer.sortingOrder = orderInLayer + additionalOrderInLayer;
			renderer.sortingLayerID = layer.id;

			renderers.Add(renderer);
		}

		Renderer[] newRenderers = obj.GetComponentsInChildren<Renderer>();

		for (int i = 0; i < newRenderers.Length; i++)
		{
			if (newRenderers[i] != renderer)
			{
				renderers.Add(newRenderers[i]);
			}
		}

		foreach (Renderer r in renderers)
		{
			if (material != null)
			{
				r.sharedMaterial = material;
			}
		}
	}

	/// <summary>
	/// Each copy is registered for destruction on the next clear; returns null when no material is
	/// set.
	/// </summary>
	public Material CreateMaterial()
	{
		if(!material)
		{
			return null;
		}

		Material output = new Material(material);
		createdMaterials.Add(output);

		return output;
	}

	/// <summary>
	/// In SIMPLE mode, scale 2 makes both end assets (2, 2, 2) with rotation 0; ADVANCED returns
	/// without changes.
	/// </summary>
	void SetScaleByControls()
	{
		ControlMode mode = controlMode;
		if (mode == ControlMode.SIMPLE)
		{
			assetBegin.scale = Vector3.one * scale;
			assetEnd.scale = Vector3.one * scale;

			assetBegin.rotationAngle = 0;
			assetEnd.rotationAngle = 0;
		}
	}
}
}
