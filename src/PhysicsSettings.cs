/*
 * Holds 2D physics options as plain serializable data with no behaviour, so Unity can save them
 * and show them in the Inspector when embedded in another object.
 */
using System;
using UnityEngine;

namespace Tordavan
{
    [Serializable]
    public class PhysicsSettings
    {
        public bool enabled;

        public PhysicsMaterial2D material;

        public bool isTrigger;

        public bool usedByEffector;

        public float radius;
    }
}
