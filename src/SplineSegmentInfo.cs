/*
 * Serializable record of one spline segment: its begin and end indices, the angles at its start
 * and corner, its starting direction and its TerrainType.
 */
using System;
using UnityEngine;

namespace Tordavan
{
[Serializable]
public struct SplineSegmentInfo
{
	public int begin;
	public int end;

	public float angleBegin;
	public float angleCorner;
	public Vector3 dirBegin;

	public TerrainType type;

	public SplineSegmentInfo(int begin, int end, float angleBegin, float angleCorner, Vector3 dirBegin, TerrainType type)
	{
		this.begin = begin;
		this.end = end;
		this.angleBegin = angleBegin;
		this.angleCorner = angleCorner;
		this.dirBegin = dirBegin;
		this.type = type;
	}
}
}
