using System;
using System.Collections.Generic;
using UnityEngine;

namespace Tordavan
{
    /// <summary>
    /// A control point of a BezierSpline, in the spline's local space. Both handles are relative
    /// to the point: the curve leaving it bends towards position + handleOut and the curve coming
    /// in bends from position + handleIn.
    /// </summary>
    [Serializable]
    public class BezierPoint
    {
        public Vector3 position;
        public Vector3 handleIn;
        public Vector3 handleOut;
    }

    /// <summary>
    /// A chain of cubic Bézier curves: curve i runs from point i to point i + 1 (with loop, the
    /// last one runs back to point 0). Each curve is sampled stepsPerCurve times into step
    /// points, the polyline the other components build on. Everything here is in local space.
    /// A host sets the fields and then calls Refresh.
    /// </summary>
    [ExecuteInEditMode, DisallowMultipleComponent]
    public class BezierSpline : MonoBehaviour
    {
        public List<BezierPoint> points = new List<BezierPoint>();
        public bool loop;
        public int stepsPerCurve = 10;

        public delegate void OnRefreshCallback();

        /// <summary>
        /// Called after each Refresh. Not serialized, so a copy of this object starts without
        /// the original's listeners.
        /// </summary>
        [NonSerialized]
        public OnRefreshCallback onRefreshCallback;

        // Cached step data, and the values it was made from.
        [NonSerialized] List<Vector3> stepPoints;
        [NonSerialized] List<float> stepLengths;
        [NonSerialized] List<float> stepLengths01;
        [NonSerialized] float length;
        [NonSerialized] bool clockwise;
        [NonSerialized] Vector3[] cachedPoints;
        [NonSerialized] bool cachedLoop;
        [NonSerialized] int cachedStepsPerCurve;

        public bool Loop
        {
            get { return loop; }
        }

        public int PointCount
        {
            get { return points == null ? 0 : points.Count; }
        }

        public int LastIndex
        {
            get { return PointCount - 1; }
        }

        /// <summary>
        /// Length of the step point polyline.
        /// </summary>
        public float Length
        {
            get
            {
                UpdateDataIfStale();
                return length;
            }
        }

        /// <summary>
        /// True when the step points run clockwise (negative signed area, y up).
        /// </summary>
        public bool isClockwise
        {
            get
            {
                UpdateDataIfStale();
                return clockwise;
            }
        }

        int CurveCount
        {
            get { return PointCount < 2 ? 0 : (loop ? PointCount : PointCount - 1); }
        }

        #region refresh

        /// <summary>
        /// Recomputes the step data and tells the listeners the spline changed.
        /// </summary>
        public void Refresh()
        {
            ComputeStepData();

            if (onRefreshCallback != null)
                onRefreshCallback();
        }

        public void RefreshIfMissingData()
        {
            if (IsDataStale())
                Refresh();
        }

        /// <summary>
        /// Gives a spline with fewer than two points two default points, a straight line one unit
        /// long, and refreshes it.
        /// </summary>
        public void ConvertBezierSplineInto2018()
        {
            if (PointCount >= 2)
                return;

            points = new List<BezierPoint>
            {
                new BezierPoint { position = Vector3.zero },
                new BezierPoint { position = Vector3.right }
            };

            Refresh();
        }

        /// <summary>
        /// The getters read the cache through this, so they never answer from data older than
        /// the fields. It does not call the listeners.
        /// </summary>
        void UpdateDataIfStale()
        {
            if (IsDataStale())
                ComputeStepData();
        }

        bool IsDataStale()
        {
            if (stepPoints == null || cachedLoop != loop || cachedStepsPerCurve != stepsPerCurve || cachedPoints.Length != PointCount * 3)
                return true;

            for (int i = 0; i < PointCount; i++)
            {
                BezierPoint p = points[i];
                if (cachedPoints[i * 3] != p.position || cachedPoints[i * 3 + 1] != p.handleIn || cachedPoints[i * 3 + 2] != p.handleOut)
                    return true;
            }

            return false;
        }

        void ComputeStepData()
        {
            int steps = Mathf.Max(1, stepsPerCurve);
            int curves = CurveCount;

            cachedLoop = loop;
            cachedStepsPerCurve = stepsPerCurve;
            cachedPoints = new Vector3[PointCount * 3];
            for (int i = 0; i < PointCount; i++)
            {
                cachedPoints[i * 3] = points[i].position;
                cachedPoints[i * 3 + 1] = points[i].handleIn;
                cachedPoints[i * 3 + 2] = points[i].handleOut;
            }

            stepPoints = new List<Vector3>(curves * steps + 1);
            for (int c = 0; c < curves; c++)
            {
                for (int s = 0; s < steps; s++)
                    stepPoints.Add(GetCurvePoint(c, (float)s / steps));
            }

            // The end of the last curve: the last point, or point 0 again on a loop.
            if (PointCount > 0)
                stepPoints.Add(points[curves % PointCount].position);

            stepLengths = new List<float>(stepPoints.Count);
            length = 0f;
            for (int i = 0; i < stepPoints.Count; i++)
            {
                if (i > 0)
                    length += Vector3.Distance(stepPoints[i - 1], stepPoints[i]);
                stepLengths.Add(length);
            }

            stepLengths01 = new List<float>(stepPoints.Count);
            for (int i = 0; i < stepPoints.Count; i++)
                stepLengths01.Add(length > 0f ? stepLengths[i] / length : (stepPoints.Count > 1 ? (float)i / (stepPoints.Count - 1) : 0f));

            clockwise = Utils.ArePointsClockwise(stepPoints);
        }

        #endregion

        #region step points

        /// <summary>
        /// Copy of the step points: stepsPerCurve per curve plus the end of the last curve, so an
        /// open spline of n points has (n - 1) * stepsPerCurve + 1 and a loop n * stepsPerCurve + 1,
        /// its last equal to its first.
        /// </summary>
        public List<Vector3> GetAllStepPoints()
        {
            UpdateDataIfStale();
            return new List<Vector3>(stepPoints);
        }

        /// <summary>
        /// Length along the step points up to each of them: the first is 0, the last is Length.
        /// </summary>
        public List<float> GetAllStepLenghts()
        {
            UpdateDataIfStale();
            return new List<float>(stepLengths);
        }

        /// <summary>
        /// GetAllStepLenghts divided by Length, from 0 to 1.
        /// </summary>
        public List<float> GetAllStepLenghts01()
        {
            UpdateDataIfStale();
            return new List<float>(stepLengths01);
        }

        /// <summary>
        /// One normal per step point. The normal of an edge is its direction turned a quarter
        /// turn counter-clockwise. Unsmoothed, a point takes the normal of the edge leaving it
        /// (the last point, of the edge reaching it); smoothed, the normalized sum of the normals
        /// of both edges at it, the ends of a loop meeting each other.
        /// </summary>
        public Vector2[] GetPointNormals(bool smooth)
        {
            UpdateDataIfStale();
            int n = stepPoints.Count;
            Vector2[] normals = new Vector2[n];

            if (n < 2)
                return normals;

            Vector2[] edgeNormals = new Vector2[n - 1];
            for (int i = 0; i < n - 1; i++)
            {
                Vector2 dir = ((Vector2)(stepPoints[i + 1] - stepPoints[i])).normalized;
                edgeNormals[i] = new Vector2(-dir.y, dir.x);
            }

            for (int i = 0; i < n; i++)
            {
                Vector2 before = i > 0 ? edgeNormals[i - 1] : edgeNormals[loop ? n - 2 : 0];
                Vector2 after = i < n - 1 ? edgeNormals[i] : edgeNormals[loop ? 0 : n - 2];
                Vector2 sum = before + after;

                if (!smooth)
                    normals[i] = i < n - 1 ? after : before;
                else
                    normals[i] = sum.sqrMagnitude > 1e-10f ? sum.normalized : after;
            }

            return normals;
        }

        /// <summary>
        /// The step point normals smoothed over neighbourhoods of about 2 * level edges, by the
        /// smoothing SplineWater does on its own points.
        /// </summary>
        public Vector2[] GetPointNormalsSmooth(int level)
        {
            UpdateDataIfStale();

            if (stepPoints.Count < 2)
                return GetPointNormals(false);

            return SplineWater.GetPointNormalsSmooth(stepPoints, loop, level);
        }

        /// <summary>
        /// Angle between the two edges at step point i, from 0 to 180: 180 where the line goes
        /// straight on, and at both ends of an open spline. On a loop the first and last points
        /// take their neighbours across the seam.
        /// </summary>
        public float GetStepPointAngle(int i)
        {
            UpdateDataIfStale();
            int n = stepPoints.Count;

            if (n < 3 || i < 0 || i >= n || (!loop && (i == 0 || i == n - 1)))
                return 180f;

            Vector3 before = stepPoints[i > 0 ? i - 1 : n - 2];
            Vector3 after = stepPoints[i < n - 1 ? i + 1 : 1];
            Vector3 p = stepPoints[i];

            if (((Vector2)(before - p)).sqrMagnitude == 0f || ((Vector2)(after - p)).sqrMagnitude == 0f)
                return 180f;

            return Mathf.Abs(Utils.GetAngleABC(before, p, after));
        }

        /// <summary>
        /// Index of the step point nearest to pos, in x and y.
        /// </summary>
        public int GetClosestIndexFromPos(Vector2 pos)
        {
            UpdateDataIfStale();
            int closest = 0;
            float best = float.MaxValue;

            for (int i = 0; i < stepPoints.Count; i++)
            {
                float d = ((Vector2)stepPoints[i] - pos).sqrMagnitude;
                if (d < best)
                {
                    best = d;
                    closest = i;
                }
            }

            return closest;
        }

        /// <summary>
        /// Box around the step points.
        /// </summary>
        public Bounds GetBounds()
        {
            UpdateDataIfStale();
            return Utils.GetBoundsFromPoints(stepPoints);
        }

        public Vector3 FindLowestPoint()
        {
            return FindStepPoint((a, b) => a.y < b.y);
        }

        public Vector3 FindHighestPoint()
        {
            return FindStepPoint((a, b) => a.y > b.y);
        }

        public Vector3 FindMostLeftPoint()
        {
            return FindStepPoint((a, b) => a.x < b.x);
        }

        public Vector3 FindMostRightPoint()
        {
            return FindStepPoint((a, b) => a.x > b.x);
        }

        Vector3 FindStepPoint(Func<Vector3, Vector3, bool> isBetter)
        {
            UpdateDataIfStale();
            Vector3 found = stepPoints.Count > 0 ? stepPoints[0] : Vector3.zero;

            foreach (Vector3 p in stepPoints)
            {
                if (isBetter(p, found))
                    found = p;
            }

            return found;
        }

        #endregion

        #region curves

        /// <summary>
        /// Point at t, 0 at the first point and 1 at the end of the last curve, each curve
        /// taking an equal share of t.
        /// </summary>
        public Vector3 GetPositionAtT(float t)
        {
            int curve;
            float u;

            if (!GetCurveAtT(t, out curve, out u))
                return PointCount > 0 ? points[0].position : Vector3.zero;

            return GetCurvePoint(curve, u);
        }

        /// <summary>
        /// Normalized direction of the curve at t (t as in GetPositionAtT). Where a zero handle
        /// stops the curve, the direction it leaves or arrives in is used.
        /// </summary>
        public Vector3 GetDirectionAtT(float t)
        {
            int curve;
            float u;

            if (!GetCurveAtT(t, out curve, out u))
                return Vector3.zero;

            Vector3 p0, p1, p2, p3;
            GetCurve(curve, out p0, out p1, out p2, out p3);
            float v = 1f - u;

            Vector3 dir = 3f * v * v * (p1 - p0) + 6f * v * u * (p2 - p1) + 3f * u * u * (p3 - p2);

            // The first derivative that is not zero gives the direction; near the end of a curve
            // the second one points backwards.
            if (dir.sqrMagnitude < 1e-10f)
                dir = (u < 1f ? 6f : -6f) * (v * (p2 - 2f * p1 + p0) + u * (p3 - 2f * p2 + p1));
            if (dir.sqrMagnitude < 1e-10f)
                dir = 6f * (p3 - 3f * p2 + 3f * p1 - p0);

            return dir.normalized;
        }

        /// <summary>
        /// Point at a fraction of Length along the step points, from 0 to 1.
        /// </summary>
        public Vector3 GetPositionFromLength01(float length01)
        {
            UpdateDataIfStale();

            if (stepPoints.Count < 2)
                return stepPoints.Count > 0 ? stepPoints[0] : Vector3.zero;

            float target = Mathf.Clamp01(length01) * length;
            int i = GetStepEdgeAtLength(target);
            float edgeLength = stepLengths[i + 1] - stepLengths[i];
            float f = edgeLength > 0f ? Mathf.Clamp01((target - stepLengths[i]) / edgeLength) : 0f;

            return Vector3.Lerp(stepPoints[i], stepPoints[i + 1], f);
        }

        /// <summary>
        /// Normalized direction of the step edge at a fraction of Length, from 0 to 1.
        /// </summary>
        public Vector3 GetDirectionFromLength01(float length01)
        {
            UpdateDataIfStale();

            if (stepPoints.Count < 2)
                return Vector3.zero;

            int i = GetStepEdgeAtLength(Mathf.Clamp01(length01) * length);

            // A zero-length edge takes the direction of the one before it.
            while (i > 0 && stepLengths[i + 1] <= stepLengths[i])
                i--;

            return (stepPoints[i + 1] - stepPoints[i]).normalized;
        }

        /// <summary>
        /// The last step edge starting at or before the given length.
        /// </summary>
        int GetStepEdgeAtLength(float target)
        {
            int low = 0, high = stepPoints.Count - 2;

            while (low < high)
            {
                int mid = (low + high + 1) / 2;
                if (stepLengths[mid] <= target)
                    low = mid;
                else
                    high = mid - 1;
            }

            return low;
        }

        bool GetCurveAtT(float t, out int curve, out float u)
        {
            int curves = CurveCount;
            float scaled = Mathf.Clamp01(t) * curves;

            curve = Mathf.Min((int)scaled, curves - 1);
            u = scaled - curve;

            return curves > 0;
        }

        void GetCurve(int curve, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3)
        {
            BezierPoint from = points[curve];
            BezierPoint to = points[(curve + 1) % PointCount];

            p0 = from.position;
            p1 = from.position + from.handleOut;
            p2 = to.position + to.handleIn;
            p3 = to.position;
        }

        Vector3 GetCurvePoint(int curve, float u)
        {
            Vector3 p0, p1, p2, p3;
            GetCurve(curve, out p0, out p1, out p2, out p3);
            float v = 1f - u;

            return v * v * v * p0 + 3f * v * v * u * p1 + 3f * v * u * u * p2 + u * u * u * p3;
        }

        #endregion
    }
}
