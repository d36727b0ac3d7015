/*
 * Builds a spline-based terrain from a list of material holders. Each OnUpdateCallback refreshes
 * components, regenerates colliders from the holders and has a SplineTerrain2DCreator rebuild the
 * rest. The creator is made lazily and rebound to this terrain before each use. Collider
 * generation is skipped while an active SplineColliderCreator sits on the same object.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

namespace Tordavan {
[DisallowMultipleComponent]
[RequireComponent(typeof(Terrain2DArchitecture))]
public class Terrain2D : SplineModifierWithCallbacks
{
	public enum SkirtType
	{
		NONE,
		TOP,
		BOTTOM,
		LEFT,
		RIGHT,
		FIRST_LAST_POINT,
		Y_GLOBAL_POSITION,
		X_GLOBAL_POSITION,
	}

	[Serializable]
	public class Terrain2DMaterialHolder
	{
		public Terrain2DMaterial terrainMaterial;
		public Material material;
		public bool useTint;
		public bool enabled = true;
		public Color tint = Color.white;
		public bool createColliders = true;
	}

	public List<Terrain2DMaterialHolder> materialHolders = new List<Terrain2DMaterialHolder>();

	public int additiveSortInLayer;

	public float skirtOffsetMagnitude = 5;
	public float skirtOffsetAngle = -90;
	public float skirtPosY = -10;
	public float skirtPosX = -10;
	public float skirtTopOffsetMagnitude = 10;
	public float skirtBottomOffsetMagnitude = 10;
	public float skirtLeftOffsetMagnitude = 10;
	public float skirtRightOffsetMagnitude = 10;

	public SkirtType skirtType;

	public float distortion = 0;
	public int meshSubdivision = 1;

	SplineTerrain2DCreator creator;

	/// <summary>
	/// ClearAll, Reset and OnUpdateCallback call this before using creator; RandomizeDistortions
	/// instead does nothing until a creator exists.
	/// </summary>
	void SetCreator()
	{
		if (creator == null)
		{
			creator = new SplineTerrain2DCreator(this);
		}
		else
		{
			creator.SetTerrain(this);
		}
	}

	/// <summary>
	/// Starts over with one default holder, then clears colliders and generated content.
	/// </summary>
	protected override void Reset()
	{
		base.Reset();
		materialHolders = new List<Terrain2DMaterialHolder>();
		materialHolders.Add(new Terrain2DMaterialHolder());
		SetCreator();

		ClearAll();
	}

	protected override void OnUpdateCallback()
	{
		RefreshComponents();
		RefreshColliders();

		SetCreator();
		creator.Refresh();
	}

	public void ClearAll()
	{
		SetCreator();
		SplineColliderCreator.Clear(this.gameObject);
		creator.ClearAll();
	}

	/// <summary>
	/// Clears all colliders, then refreshes each enabled holder's settings so the per-type lookup
	/// reflects current overrides before creating colliders; holders with createColliders off are
	/// refreshed but add none.
	/// </summary>
	public void RefreshColliders()
	{
		SplineColliderCreator aux = GetComponent<SplineColliderCreator>();
		if (aux != null && aux.isActiveAndEnabled)
			return;

		SplineColliderCreator.Clear(this.gameObject);

		foreach (Terrain2DMaterialHolder p in materialHolders)
		if (p.enabled && p.terrainMaterial != null)
		{
			p.terrainMaterial.settings.Refresh();
				if (p.createColliders)
					SplineColliderCreator.CreateColliders(spline, p.terrainMaterial.settings, p.terrainMaterial.objectLayer);
		}
	}

	/// <summary>
	/// Matches any holder, enabled or not; null returns false, unlike
	/// ContainsEnabledTerrainMaterial, which counts only enabled holders.
	/// </summary>
	public bool ContainsTerrainMaterial(Terrain2DMaterial p) {
        if(p != null) {
            foreach (var holder in materialHolders) {
                if(holder.terrainMaterial != null && p == holder.terrainMaterial) {
                    return true;
                }
            }
        }
        return false;
    }

	public bool ContainsEnabledTerrainMaterial(Terrain2DMaterial p) {
        if(p != null) {
            foreach (var holder in materialHolders) {
                if(holder.enabled && p == holder.terrainMaterial) {
                    return true;
                }
            }
        }
        return false;
    }
	
    public void RandomizeDistortions(){
        if(creator!=null){
            creator.RandomizeDistortions();
        }
    }
}
}
