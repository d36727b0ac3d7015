// Stand-in for the Unity engine (UnityEngine): not Unity's code; only what this project calls.
// Plain 2D physics: colliders keep their shapes and world bounds; nothing simulates by itself.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics2D
    {
        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);
    }

    // Only the default filter is modelled (useTriggers false): OverlapCollider leaves trigger colliders out.
    public struct ContactFilter2D
    {
    }

    public class PhysicsMaterial2D : Object
    {
    }

    public class Collider2D : Behaviour
    {
        // Every collider attached to a GameObject and not destroyed, in the order they were added.
        static readonly List<Collider2D> s_Live = new List<Collider2D>();

        [SerializeField] bool m_IsTrigger;
        [SerializeField] bool m_UsedByEffector;
        [SerializeField] PhysicsMaterial2D m_Material;

        internal override void OnAttached() { lock (s_Live) { s_Live.Add(this); } }
        internal override void OnRemoved() { lock (s_Live) { s_Live.Remove(this); } }

        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
        public bool usedByEffector { get { return m_UsedByEffector; } set { m_UsedByEffector = value; } }
        public PhysicsMaterial2D sharedMaterial { get { return m_Material; } set { m_Material = value; } }

        internal virtual Vector2[] ShapePoints { get { return new Vector2[0]; } }
        internal virtual float Radius { get { return 0f; } }

        // World axis-aligned box of the shape's points (through the transform), grown by the radius.
        public Bounds bounds
        {
            get
            {
                Transform t = transform;
                Vector2[] points = ShapePoints;
                if (t is null || points.Length == 0)
                {
                    return new Bounds(t is null ? Vector3.zero : t.position, Vector3.zero);
                }
                Bounds b = new Bounds(t.TransformPoint(points[0]), Vector3.zero);
                foreach (Vector2 p in points)
                {
                    b.Encapsulate(t.TransformPoint(p));
                }
                float r = Radius;
                if (r > 0f)
                {
                    b.Expand(new Vector3(2f * r, 2f * r, 0f));
                }
                return b;
            }
        }

        // The other enabled non-trigger colliders on active objects whose world bounds overlap this one's (x and y).
        public int OverlapCollider(ContactFilter2D contactFilter, Collider2D[] results)
        {
            if (!isActiveAndEnabled)
            {
                return 0;
            }
            Bounds mine = bounds;
            int count = 0;
            Collider2D[] live;
            lock (s_Live)
            {
                live = s_Live.ToArray();
            }
            foreach (Collider2D other in live)
            {
                if (count >= results.Length)
                {
                    break;
                }
                if (ReferenceEquals(other, this) || !other.isActiveAndEnabled || other.isTrigger)
                {
                    continue;
                }
                Bounds b = other.bounds;
                if (mine.min.x <= b.max.x && mine.max.x >= b.min.x && mine.min.y <= b.max.y && mine.max.y >= b.min.y)
                {
                    results[count++] = other;
                }
            }
            return count;
        }
    }

    public sealed class EdgeCollider2D : Collider2D
    {
        [SerializeField] Vector2[] m_Points = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };
        [SerializeField] float m_EdgeRadius;

        public Vector2[] points
        {
            get { return (Vector2[])m_Points.Clone(); }
            set { m_Points = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        }

        public int pointCount { get { return m_Points.Length; } }
        public float edgeRadius { get { return m_EdgeRadius; } set { m_EdgeRadius = value; } }

        internal override Vector2[] ShapePoints { get { return m_Points; } }
        internal override float Radius { get { return m_EdgeRadius; } }
    }

    public sealed class PolygonCollider2D : Collider2D
    {
        // One path (the project sets no others); a pentagon until points are set.
        [SerializeField] Vector2[] m_Points = DefaultShape();

        static Vector2[] DefaultShape()
        {
            Vector2[] p = new Vector2[5];
            for (int i = 0; i < 5; i++)
            {
                float a = (90f + 72f * i) * Mathf.Deg2Rad;
                p[i] = new Vector2(MathF.Cos(a) * 0.5f, MathF.Sin(a) * 0.5f);
            }
            return p;
        }

        public Vector2[] points
        {
            get { return (Vector2[])m_Points.Clone(); }
            set { m_Points = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        }

        internal override Vector2[] ShapePoints { get { return m_Points; } }
    }

    public sealed class Rigidbody2D : Component
    {
        [SerializeField] float m_Mass = 1f;

        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public float mass { get { return m_Mass; } set { m_Mass = value; } }

        // A force acts over one fixed step of 0.02 s.
        public void AddForce(Vector2 force)
        {
            velocity += force / m_Mass * 0.02f;
        }

        public void AddForceAtPosition(Vector2 force, Vector2 position)
        {
            AddForce(force);
        }
    }
}
