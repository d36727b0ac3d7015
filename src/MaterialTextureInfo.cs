using System;
using UnityEngine;

namespace Tordavan
{
    /// <summary>
    /// A sprite and how it is laid along a strip or over a fill: its rotation, how it tiles, its
    /// scale and its offset.
    /// </summary>
    [Serializable]
    public class MaterialTextureInfo
    {
        /// <summary>
        /// LEFT, _180 and RIGHT are quarter turns of NONE; the FLIP_ modes are the same turns of
        /// the mirrored sprite, FLIP_HORIZONTAL being the unturned one.
        /// </summary>
        public enum RotationMode
        {
            NONE,
            LEFT,
            RIGHT,
            _180,
            FLIP_HORIZONTAL,
            FLIP_LEFT,
            FLIP_RIGHT,
            FLIP_180
        }

        /// <summary>
        /// ADAPTATIVE rounds to whole repeats and stretches them to fit, adding one more repeat
        /// when the fraction left over is above stretchValue. CONTINUOUS keeps the fraction.
        /// </summary>
        public enum SpriteStretchType
        {
            ADAPTATIVE,
            CONTINUOUS
        }

        public Sprite sprite;
        public RotationMode rotation;
        public SpriteStretchType stretchType;
        public float stretchValue;
        public Vector2 scale;
        public Vector2 offset;

        /// <summary>
        /// The flag is not read; this constructor only gives the defaults.
        /// </summary>
        public MaterialTextureInfo(bool initialized)
        {
            Reset();
        }

        public void Reset()
        {
            sprite = null;
            rotation = RotationMode.NONE;
            stretchType = SpriteStretchType.ADAPTATIVE;
            stretchValue = 0.5f;
            scale = Vector2.one;
            offset = Vector2.zero;
        }

        // The four turns in left-turn order, unmirrored and mirrored.
        static readonly RotationMode[] turns = { RotationMode.NONE, RotationMode.LEFT, RotationMode._180, RotationMode.RIGHT };
        static readonly RotationMode[] flippedTurns = { RotationMode.FLIP_HORIZONTAL, RotationMode.FLIP_LEFT, RotationMode.FLIP_180, RotationMode.FLIP_RIGHT };

        static RotationMode Turn(RotationMode mode, int quartersLeft, bool mirror)
        {
            bool flipped = Array.IndexOf(flippedTurns, mode) >= 0;
            int quarter = Array.IndexOf(flipped ? flippedTurns : turns, mode);
            quarter = (quarter + quartersLeft) % 4;

            return ((flipped != mirror) ? flippedTurns : turns)[quarter];
        }

        public static RotationMode RotateLeft(RotationMode mode)
        {
            return Turn(mode, 1, false);
        }

        public static RotationMode RotateRight(RotationMode mode)
        {
            return Turn(mode, 3, false);
        }

        public static RotationMode Rotate180(RotationMode mode)
        {
            return Turn(mode, 2, false);
        }

        /// <summary>
        /// Toggles the FLIP_ part and keeps the turn: LEFT becomes FLIP_LEFT and back.
        /// </summary>
        public static RotationMode MirrorHorizontal(RotationMode mode)
        {
            return Turn(mode, 0, true);
        }
    }
}
