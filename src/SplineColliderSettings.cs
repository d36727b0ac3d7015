/*
 * Resolves per-segment collider physics settings into a lookup from TerrainType to the
 * PhysicsSettings to use. Refresh fills the lookup, falling back to the edge settings wherever a
 * ground, wall or ceiling override is null. It runs on construction, and Terrain2D calls it again
 * before creating colliders.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Tordavan
{
[Serializable]
public class SplineColliderSettings
{
	const string tooltipOverrideMaterial = "If NONE is selected, it will use the 'default edge material'\n\nIf this and 'default edge' materials are NONE, then EdgeColliders WILL NOT be generated for that specific type of segment.";

	/// <summary>
	/// The dictionary's field initializer runs before this body, so Refresh finds it already
	/// allocated.
	/// </summary>
	public SplineColliderSettings()
	{
		Refresh();
	}

	[Tooltip("Default material on every side of the spline.\nCan be overriden on speficic segments.")]
	public PhysicsSettings polygonCollider;

	public PhysicsSettings edgeCollider;

	[Header("Override materials per segment")]
	[Tooltip(tooltipOverrideMaterial)]
	public PhysicsSettings groundCollider;

	public PhysicsSettings wallCollider;

	public PhysicsSettings ceilingCollider;

	/// <summary>
	/// Overwrites the same five keys on every call, so repeated calls never add entries; e.g. a
	/// null wallCollider maps WALL to edgeCollider.
	/// </summary>
	public void Refresh()
	{
			physicsSettingsByTerrainType[TerrainType.GROUND] = groundCollider == null ? edgeCollider : groundCollider;
			physicsSettingsByTerrainType[TerrainType.WALL] = wallCollider == null ? edgeCollider : wallCollider;
			physicsSettingsByTerrainType[TerrainType.CEILING] = ceilingCollider == null ? edgeCollider : ceilingCollider;
			
			physicsSettingsByTerrainType[TerrainType.FILL] = edgeCollider;
            physicsSettingsByTerrainType[TerrainType.NONE] = edgeCollider;
	}

	//shortened dicitonary, containing per segment full PhysicsSettings, passed onto ColliderCreator for creation
	public Dictionary<TerrainType, PhysicsSettings> physicsSettingsByTerrainType = new Dictionary<TerrainType, PhysicsSettings>();
}
}
