using System.Collections.Generic;
using UnityEngine;

namespace Tordavan
{
    [ExecuteInEditMode, DisallowMultipleComponent, RequireComponent(typeof(BezierSpline))]
    public class Terrain2DArchitecture : MonoBehaviour
    {
        //Main properties
        private BezierSpline spline;
        public Aspect aspect;
        public float exteriorMargin = 10;
        [HideInInspector]
        public List<Vector2> stepPointNormals = new List<Vector2>();
        [HideInInspector]
        public List<Vector2> stepPointNormalsSmooth = new List<Vector2>();
        [HideInInspector]
        public List<SplineSegmentInfo> segmentsInfo = new List<SplineSegmentInfo>();

        public bool manualFlip = false;

        public Terrain2DArchitectureAngles overrideAngle;
        private Terrain2DArchitectureAngles currArchAngle;

        public enum Aspect 
        {
            AUTO, 
            EXTERIOR, 
            INTERIOR 
        };

        private void Reset()
        {
            Refresh();
        }

        /// <summary>
        /// Verifies if the main properties isn't missing any data that might happen when a script is recompiled or the Unity editor is restarted.
        /// </summary>
        public void RefreshIfMissingData()
        {
            // Empty lists are treated as missing data, so a spline whose normals lists come back
            // empty triggers a Refresh on every call.
            if (spline == null || stepPointNormals == null || stepPointNormals.Count == 0 || stepPointNormalsSmooth == null || stepPointNormalsSmooth.Count == 0 || segmentsInfo == null || segmentsInfo.Count == 0)
                Refresh();
        }

        /// <summary>
        /// Refreshes the main properties in order to recalculate all generated data.
        /// </summary>
        public void Refresh()
        {
            //Sets the angle to an override or the default static instance
            currArchAngle = overrideAngle ? overrideAngle : Terrain2DArchitectureAngles.DefaultAngle;

            spline = GetComponent<BezierSpline>();
            stepPointNormals.Clear();
            stepPointNormalsSmooth.Clear();

            //If NOT smooth
            foreach (Vector2 n in spline.GetPointNormals(false))
            {
                stepPointNormals.Add(n);
            }

            //If smooth
            foreach (Vector2 n in spline.GetPointNormals(true))
            {
                stepPointNormalsSmooth.Add(n);
            }

            CalculateSegmentsInfo();
        }

        /// <summary>
        /// Calculates the segments of terrain depending on the aspect of the architecture.
        /// </summary>
        /// <returns>List containing all calculates segments</returns>
        public List<SplineSegmentInfo> CalculateSegmentsInfo(bool setManualFlip = false)
        {
            // Each call overwrites manualFlip, so a plain Refresh always clears any earlier flip.
            manualFlip = setManualFlip;

            //Reset segments
            segmentsInfo = new List<SplineSegmentInfo>();

            //Get necessary data for calculate angles
            List<Vector3> stepPoints = spline.GetAllStepPoints();
            int stepPointsCount = stepPoints.Count + 1;
            // Seeds the first segment's type from the first pair of points. At least two step
            // points are required, or this indexing throws.
            Vector3 dir = Utils.GetDirFromPoints(stepPoints[0], stepPoints[1]);
            float angle = Utils.GetAngleFromDir(dir);
            float angle2 = 0;
            bool isInterior = aspect == Aspect.INTERIOR;
            TerrainType prevType = currArchAngle.GetTypeFromAngle(angle, spline.isClockwise, isInterior, manualFlip);
            int beginIndex = 0; //The index of the first angle in the segment

            // Step points are paired forward, so the loop stops one short of the last point and
            // index i+1 stays in range. stepPointsCount is the point count plus one, so the last
            // iteration has i equal to the point count minus one.
            for (int i = 1; i < stepPointsCount - 1; i++)
            {
                // On the last iteration the open segment is closed with the values from the
                // previous step, and the loop exits without reading stepPoints[i + 1].
                if (i == stepPointsCount - 2)
                {
                    segmentsInfo.Add(new SplineSegmentInfo(beginIndex, i, angle, angle2, dir, prevType));
                    break;
                }

                //Angle begin = direction
                dir = Utils.GetDirFromPoints(stepPoints[i], stepPoints[i + 1]);
                angle = Utils.GetAngleFromDir(dir);

                //Angle corner side A = angle between three points
                angle2 = Utils.GetAngleABC(stepPoints[i - 1], stepPoints[i], stepPoints[i + 1]);

                //Set new info if type is different
                TerrainType type = currArchAngle.GetTypeFromAngle(angle, spline.isClockwise, aspect == Aspect.INTERIOR, manualFlip);
                // A segment is closed only when the type changes, so runs of equal type collapse
                // into one entry spanning beginIndex to i.
                if (prevType != type)
                {
                    segmentsInfo.Add(new SplineSegmentInfo(beginIndex, i, angle, angle2, dir, prevType));
                    prevType = type;
                    beginIndex = i;
                }
            }

            //Force floor angle if the line is open(not closed) and the aspect is automatic
            if(!manualFlip && aspect == Aspect.AUTO)
            {
                ApplySegmentGuessOnLine();
            }

            return segmentsInfo;
        }

        /// <summary>
        /// Merges near segments if first and last angles are the same.
        /// </summary>
        public List<SplineSegmentInfo> GetSegmentsInfoAndMergeEnds()
        {
            List<SplineSegmentInfo> mergedList = new List<SplineSegmentInfo>();

            //Copy values
            foreach (SplineSegmentInfo seg in segmentsInfo)
            {
                mergedList.Add(new SplineSegmentInfo(seg.begin, seg.end, seg.angleBegin, seg.angleCorner, seg.dirBegin, seg.type));
            }

            // Throws if segmentsInfo is empty, so segments must already be calculated.
            SplineSegmentInfo first = segmentsInfo[0], last = segmentsInfo[segmentsInfo.Count - 1];

            // Merges only when the first segment starts at point 0 and the last ends at the final
            // step point, so the two can be joined across the loop seam. With fewer than two
            // segments the list is returned unmerged.
            if (spline.Loop && segmentsInfo.Count >= 2 && first.begin == 0 && last.end == spline.GetAllStepPoints().Count - 1 && first.type == last.type)
            {
                // The merged end runs past the final point index by first.end. For example, with
                // last.end 40 and first.end 5, the new end is 45.
                mergedList[segmentsInfo.Count - 1] = new SplineSegmentInfo(last.begin, last.end + first.end, last.angleBegin, last.angleCorner, last.dirBegin, last.type);
                mergedList.RemoveAt(0);
            }

            return mergedList;
        }

        public TerrainType GetTerrainTypeFromAngle(float degree)
        {
            RefreshIfMissingData();
            return currArchAngle.GetTypeFromAngle(degree, spline.isClockwise, aspect == Aspect.INTERIOR, manualFlip);
        }


        /// <summary>
        /// Gets terrain type from length 0 to 1 [0%, 100%]
        /// </summary>
        public TerrainType GetTerrainTypeFromSplineLength01(float length)
        {
            RefreshIfMissingData();
            length = Mathf.Clamp(length, 0f, 1f);
            Vector3 dir = spline.GetDirectionFromLength01(length);
            // Atan2(x, y) measures the angle from the +Y axis, not from +X.
            return currArchAngle.GetTypeFromAngle(Mathf.Atan2(dir.x, dir.y) * Mathf.Rad2Deg, spline.isClockwise, aspect == Aspect.INTERIOR, manualFlip);
        }

        /// <summary>
        /// Gets the normalized direction vector (normal) using length value from 0 to 1 [0%, 100%]
        /// </summary>
        public Vector3 GetDirectionFromLength01(float len01)
        {
            Vector3 vec = spline.GetDirectionFromLength01(len01);

            if (spline.Loop)
            {
                // The direction is inverted when the winding and the interior aspect agree, and
                // inverted again by manualFlip. Both branches apply the same rule, so a looped or
                // open spline is oriented the same way.
                if (spline.isClockwise == (aspect == Aspect.INTERIOR))
                {
                    vec = -vec;
                }

                if (manualFlip)
                {
                    vec = -vec;
                }
            }
            else
            {
                if (spline.isClockwise == (aspect == Aspect.INTERIOR))
                {
                    vec = -vec;
                }

                if (manualFlip)
                {
                    vec = -vec;
                }
            }


            return vec;
        }

        /// <summary>
        /// Forces floor angle if the line is open (not loop).
        /// </summary>
        public void ApplySegmentGuessOnLine()
        {
            if (!spline.Loop)
            {
                //Count 
                int floors = 0;
                int ceilings = 0;
                // Walls are ignored here; only the ground count is weighed against the ceiling
                // count. On a tie the curve is left unflipped.
                foreach (SplineSegmentInfo seg in segmentsInfo)
                {
                    if (seg.type == TerrainType.GROUND)
                        floors++;
                    else if (seg.type == TerrainType.CEILING)
                        ceilings++;
                }

                if (ceilings > floors)
                {
                    // Recomputes every segment with the flip forced on, which replaces
                    // segmentsInfo. Because that call passes setManualFlip true, the AUTO check in
                    // CalculateSegmentsInfo skips the guess and the recursion stops after one
                    // level.
                    CalculateSegmentsInfo(true);
                }
            }
        }
    }
}
