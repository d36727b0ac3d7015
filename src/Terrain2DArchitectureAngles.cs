/*
 * Classifies a direction angle in degrees as ground, wall or ceiling using two maximum slope
 * angles, then optionally remaps the result through the replacement types. When no asset is
 * supplied, a shared instance created on demand provides the default limits.
 * SaveCurrentAsDefaultAngle makes any existing instance that shared one.
 */
using UnityEngine;

namespace Tordavan
{
    [System.Serializable]
    public class Terrain2DArchitectureAngles : ScriptableObject
    {
        //Default Angles
        public float maxGroundAngle = 65;
        public float maxCeilingAngle = 46;

        static Terrain2DArchitectureAngles _instance;

        public static Terrain2DArchitectureAngles DefaultAngle {
            get
            {
                // Unity's bool conversion also treats a destroyed instance as missing, so a fresh
                // one is created and reset to defaults.
                if (!_instance)
                {
                    _instance = CreateInstance<Terrain2DArchitectureAngles>();
                    _instance.ResetValues();
                }

                return _instance;
            }
        }


        [Header("Segment Replacement")]
        public bool replaceSegments = false;
        public TerrainType replaceGroundWith = TerrainType.GROUND;
        public TerrainType replaceWallsWith = TerrainType.WALL;
        public TerrainType replaceCeilingWith = TerrainType.CEILING;

        public Terrain2DArchitectureAngles(float maxGroundAngle, float maxCeilingAngle)
        {
            this.maxGroundAngle = maxGroundAngle;
            this.maxCeilingAngle = maxCeilingAngle;
        }

        public TerrainType GetTypeFromAngle(float degree, bool isClockwise, bool inverted, bool manualFlip = false)
        {
            // Normalizes the sign so positive degrees mean the floor side; manualFlip negates
            // again, so a flip on both conditions cancels out.
            if (isClockwise == inverted)
                degree = -degree;

            if (manualFlip)
            {
                degree = -degree;
            }

            TerrainType type;

            if (degree > 0) //Floor angles (+)
            {
                // With maxGroundAngle 65, wallLimit is 25, so 25 to 155 degrees is ground and 10
                // or 170 is wall; the limits themselves count as ground.
                float wallLimit = (90 - maxGroundAngle);
                if (degree < wallLimit || degree > (180 - wallLimit))
                {
                    type = TerrainType.WALL;
                }
                else
                {
                    type = TerrainType.GROUND;
                }
            }
            else //Ceiling angles (-)
            {
                // With maxCeilingAngle 46, wallLimit is 44, so -44 to -136 is ceiling; exactly 0
                // lands here and, being above -44, is wall.
                float wallLimit = (90 - maxCeilingAngle);
                if (degree > -wallLimit || degree < -(180 - wallLimit))
                {
                    type = TerrainType.WALL;
                }
                else
                {
                    type = TerrainType.CEILING;
                }
            }

            if (!replaceSegments)
                return type;
            else
                return GetReplacedType(type);
        }

        public TerrainType GetReplacedType(TerrainType t)
        {
            switch (t)
            {
                case TerrainType.GROUND:
                    return replaceGroundWith;
                case TerrainType.WALL:
                    return replaceWallsWith;
                case TerrainType.CEILING:
                    return replaceCeilingWith;
                default:
                    // Any other value, including NONE, maps to NONE.
                    return TerrainType.NONE;
            }
        }

        public void ResetValues()
        {
            maxGroundAngle = 65;
            maxCeilingAngle = 46;
            replaceGroundWith = TerrainType.GROUND;
            replaceWallsWith = TerrainType.WALL;
            replaceCeilingWith = TerrainType.CEILING;
        }

        public void SaveCurrentAsDefaultAngle()
        {
            _instance = this;
        }
    }
}
