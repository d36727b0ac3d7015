/*
 * Tests how SplineTexture turns a spline into child objects. One straight step gets a single tiled
 * sprite, and longer paths get a mesh strip with its own material copy, with begin and end assets
 * placed at the two ends. Each test builds a scene through TextureScenes or the helpers below and
 * changes settings. It then rebuilds, either with Refresh or with a spline Refresh followed by
 * Host.Update, and reads back the children, meshes, materials and transforms. Children are found
 * by name prefix, and world axes are measured through the transform so that a negative scale shows
 * as a flipped direction.
 */
using System.Linq;
using Example;
using Tordavan;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit runs tests that share a named collection one after another, so these never run in
    /// parallel with other classes in the Global collection.
    /// </summary>
    [Collection("Global")]
    public class TextureTests
    {
        /// <summary>
        /// These are const aliases, because attribute arguments such as InlineData must be
        /// compile-time constants.
        /// </summary>
        const SplineTexture.OrientationMode H = SplineTexture.OrientationMode.HORIZONTAL;
        const SplineTexture.OrientationMode V = SplineTexture.OrientationMode.VERTICAL;

        /// <summary>
        /// Compares by Euclidean distance rather than per component. The message prints both
        /// vectors so a failing case shows the actual position.
        /// </summary>
        static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-3f)
        {
            Assert.True((expected - actual).magnitude < tolerance, "expected " + expected + ", got " + actual);
        }

        /// <summary>
        /// Expects a child named "Mesh". On the sprite path there is no such child, so Find returns
        /// null and this throws.
        /// </summary>
        static Mesh MeshOf(SplineTexture t)
        {
            return t.transform.Find("Mesh").GetComponent<MeshFilter>().sharedMesh;
        }

        static Transform Child(SplineTexture t, string prefix)
        {
            // Returns the first child in hierarchy order whose name begins with the prefix, so
            // "Base" matches "Base - rail". Returns null when none matches.
            for (int i = 0; i < t.transform.childCount; i++)
                if (t.transform.GetChild(i).name.StartsWith(prefix))
                    return t.transform.GetChild(i);
            return null;
        }

        /// <summary>
        /// The world direction of a local axis, the transform's negative scale included.
        /// </summary>
        static Vector3 Axis(Transform t, Vector3 local)
        {
            // Subtracting the position leaves only the rotation and the signed scale. Normalizing
            // then drops the scale's size but keeps its sign.
            return (t.TransformPoint(local) - t.position).normalized;
        }

        /// <summary>
        /// The straight line rebuilt in another orientation and rotation mode.
        /// </summary>
        static SplineTexture StraightLine(SplineTexture.OrientationMode orientation, MaterialTextureInfo.RotationMode rotation)
        {
            SplineTexture t = TextureScenes.StraightLine();
            t.orientation = orientation;
            t.textureBase.rotation = rotation;
            // The orientation and rotation changes reach the children only through this rebuild.
            t.Refresh();
            return t;
        }

        /// <summary>
        /// The hill rebuilt in another orientation; a prefab given takes the end sprite's place.
        /// </summary>
        static SplineTexture Curve(SplineTexture.OrientationMode orientation, GameObject endPrefab = null)
        {
            SplineTexture t = TextureScenes.Curve();
            t.orientation = orientation;
            if (endPrefab != null)
            {
                // The sprite is cleared so the prefab in gameObj is what gets placed; the later
                // tests find it as "lamp(Clone)".
                t.assetEnd.sprite = null;
                t.assetEnd.gameObj = endPrefab;
            }
            t.Refresh();
            return t;
        }

        /// <summary>
        /// A prefab as the user drags one in: an object with a 1 x 2 lamp sprite.
        /// </summary>
        static GameObject Lamp()
        {
            GameObject lamp = new GameObject("lamp");
            lamp.AddComponent<SpriteRenderer>().sprite = Host.BlankSprite("lamp", 100, 200);
            return lamp;
        }

        [Fact]
        public void StraightLineGetsOneTiledSpriteAndItsCaps()
        {
            SplineTexture t = TextureScenes.StraightLine();

            // The children must exist in exactly this order and carry these "Kind - name" names.
            Assert.Equal(new[] { "Base - rail", "Begin - begin cap", "End - end cap" }, Enumerable.Range(0, t.transform.childCount).Select(i => t.transform.GetChild(i).name));
            Transform b = Child(t, "Base");
            SpriteRenderer sr = b.GetComponent<SpriteRenderer>();
            // The sprite is 5 units long at local scale 2, so it covers 10 units along (0.6, 0.8),
            // a 3-4-5 direction. Centred at (3, 4), its ends are (0, 0) and (6, 8).
            Near(new Vector3(3, 4), b.position);
            Assert.Equal(new Vector2(5, 0.5f), sr.size);
            Assert.Equal(new Vector3(2, 2, 2), b.localScale);
            Near(new Vector3(0.6f, 0.8f), Axis(b, Vector3.right));
            Assert.Equal(SpriteTileMode.Adaptive, sr.tileMode);
            Assert.Equal(0.3f, sr.adaptiveModeThreshold);
            Assert.Equal(SortingLayer.NameToID("Rails"), sr.sortingLayerID);
            Assert.Equal(13, sr.sortingOrder);

            // SIMPLE: the caps take the main scale and lose their own turn of 30.
            Transform begin = Child(t, "Begin"), end = Child(t, "End");
            // (-0.3, -0.4) is (0, 0) minus 0.5 × (0.6, 0.8), and (6.3, 8.4) is (6, 8) plus the
            // same. Each cap therefore sits half a unit beyond its end of the line.
            Near(new Vector3(-0.3f, -0.4f), begin.position);
            Near(new Vector3(6.3f, 8.4f), end.position);
            // The caps keep z scale 1, while the base sprite above was scaled 2 on all three axes.
            Assert.Equal(new Vector3(2, 2, 1), begin.localScale);
            Near(new Vector3(0.6f, 0.8f), Axis(begin, Vector3.right));
            Assert.Equal(SortingLayer.NameToID("Caps"), end.GetComponent<SpriteRenderer>().sortingLayerID);
            Assert.Equal(11, end.GetComponent<SpriteRenderer>().sortingOrder);
        }

        [Fact]
        public void CurveGetsAMeshStripWithItsOwnMaterialCopy()
        {
            SplineTexture t = TextureScenes.Curve();

            Mesh mesh = MeshOf(t);
            Vector3[] v = mesh.vertices;
            Vector2[] uv = mesh.uv;
            // 18 vertices are two rows of 9, the top row at indices 0 to 8 and the bottom at 9 to
            // 17. 16 triangles are 8 quads of two triangles each.
            Assert.Equal(18, v.Length);
            Assert.Equal(16, mesh.triangles.Length / 3);
            float[] lengths01 = t.spline.GetAllStepLenghts01().ToArray();
            // Each width is the distance between a top vertex and the bottom vertex of the same
            // column.
            float[] widths = Enumerable.Range(0, 9).Select(i => (v[i] - v[i + 9]).magnitude).ToArray();
            for (int i = 0; i < 9; i++)
            {
                // The u coordinate follows the spline's normalized step lengths; v is 1 on the top
                // row and 0 on the bottom.
                Assert.Equal(new Vector2(lengths01[i], 1), uv[i]);
                Assert.Equal(new Vector2(lengths01[i], 0), uv[i + 9]);
                // Open ends keep the sprite's 0.5 height, the bends are wider.
                Assert.True(i == 0 || i == 8 ? Mathf.Abs(widths[i] - 0.5f) < 1e-4f : widths[i] > 0.51f);
            }

            MeshRenderer mr = t.transform.Find("Mesh").GetComponent<MeshRenderer>();
            // The renderer holds a copy of t.material, so the tint lands on the copy while
            // t.material keeps its white colour.
            Assert.NotSame(t.material, mr.sharedMaterial);
            Assert.Same(t.textureBase.sprite.texture, mr.sharedMaterial.GetTexture("_MainTex"));
            // 9.23 units of a 1 unit sprite, 0.23 left over under stretchValue 0.5: 9 repeats.
            Assert.Equal(new Vector2(9, 1), mr.sharedMaterial.mainTextureScale);
            Assert.Equal(new Color(1, 0.5f, 0.5f, 1), mr.sharedMaterial.GetColor("_Color"));
            Assert.Equal(new Color(1, 1, 1, 1), t.material.GetColor("_Color"));
            Assert.Equal(8, mr.gameObject.layer);

            Transform begin = Child(t, "Begin"), end = Child(t, "End");
            Near(Vector3.zero, begin.position);
            // The begin asset takes scale 0.5 on x and y with z left at 1.
            Assert.Equal(new Vector3(0.5f, 0.5f, 1), begin.localScale);
            Assert.Equal(new Color(1, 0.5f, 0.5f, 1), end.GetComponent<SpriteRenderer>().color);
            Assert.Equal(8, end.gameObject.layer);
        }

        /// <summary>
        /// The same straight line drawn by the sprite (1 step) and by the mesh (2 steps): in
        /// every orientation and rotation mode the texture's axes run the same way, the sprite's
        /// tiled side spans the 10 units, both are as wide, and the FLIP_ modes mirror the
        /// sprite by a negative x scale.
        /// </summary>
        [Theory]
        [InlineData(MaterialTextureInfo.RotationMode.NONE)]
        [InlineData(MaterialTextureInfo.RotationMode.LEFT)]
        [InlineData(MaterialTextureInfo.RotationMode.RIGHT)]
        [InlineData(MaterialTextureInfo.RotationMode._180)]
        [InlineData(MaterialTextureInfo.RotationMode.FLIP_HORIZONTAL)]
        [InlineData(MaterialTextureInfo.RotationMode.FLIP_LEFT)]
        [InlineData(MaterialTextureInfo.RotationMode.FLIP_RIGHT)]
        [InlineData(MaterialTextureInfo.RotationMode.FLIP_180)]
        public void SpriteAndMeshLayTheTextureAlikeInEveryRotation(MaterialTextureInfo.RotationMode rotation)
        {
            Vector3 along = new Vector3(0.6f, 0.8f), left = new Vector3(-0.8f, 0.6f);
            foreach (SplineTexture.OrientationMode orientation in new[] { H, V })
            {
                // Two identical lines are built; the second is switched to 2 steps below so that
                // it is drawn as a mesh.
                SplineTexture sprite = StraightLine(orientation, rotation);
                SplineTexture strip = StraightLine(orientation, rotation);
                strip.spline.stepsPerCurve = 2;
                strip.spline.Refresh();
                // A spline Refresh alone does not rebuild the texture; Host.Update runs the
                // rebuild.
                Host.Update(strip.gameObject);

                Transform b = Child(sprite, "Base");
                Vector3 u = Axis(b, Vector3.right), v = Axis(b, Vector3.up);
                // The x scale is negative exactly for the four FLIP_ modes.
                Assert.Equal(rotation.ToString().StartsWith("FLIP"), b.localScale.x < 0);

                Vector2[] uv = MeshOf(strip).uv;
                // With 2 steps each row has 3 vertices. uv[2] - uv[0] runs the length of the top
                // row, and uv[0] - uv[3] runs from the bottom to the top of the first column.
                Vector2 uvAlong = uv[2] - uv[0], uvLeft = uv[0] - uv[3];
                // Projecting a world direction onto the sprite's own u and v axes gives the UV
                // change the mesh must have, so matching them means both draw the texture the same
                // way round.
                Near(new Vector2(Vector3.Dot(u, along), Vector3.Dot(v, along)), uvAlong);
                Near(new Vector2(Vector3.Dot(u, left), Vector3.Dot(v, left)), uvLeft);

                // Doubled because the base sprite sits at local scale 2.
                Vector2 size = b.GetComponent<SpriteRenderer>().size * 2;
                // True when the texture's u axis runs along the line, and false in the
                // quarter-turned modes, where v does.
                bool uAlong = Mathf.Abs(uvAlong.x) > 0.5f;
                Assert.Equal(10, uAlong ? size.x : size.y, 3);
                Vector3[] vertices = MeshOf(strip).vertices;
                Assert.Equal(uAlong ? size.y : size.x, (vertices[0] - vertices[3]).magnitude, 3);
                // 10 units of a 2-unit-long tile (or a 1-unit one when turned): 5 or 10 repeats.
                Vector2 scale = strip.transform.Find("Mesh").GetComponent<MeshRenderer>().sharedMaterial.mainTextureScale;
                Assert.Equal(uAlong ? new Vector2(5, 1) : new Vector2(1, 10), scale);
            }
        }

        /// <summary>
        /// The hill leaves at 45 degrees and arrives at -45 by its handles; with 4 steps the ends
        /// follow the first and last step edges, 43.81 and -43.81. HORIZONTAL turns the assets
        /// a quarter more; ADVANCED adds their own rotationAngle (90 on the begin post).
        /// </summary>
        [Theory]
        [InlineData(H, 1, SplineTexture.ControlMode.SIMPLE, 45f, -45f)]
        [InlineData(V, 1, SplineTexture.ControlMode.SIMPLE, -45f, -135f)]
        [InlineData(H, 4, SplineTexture.ControlMode.SIMPLE, 43.807f, -43.807f)]
        [InlineData(V, 4, SplineTexture.ControlMode.ADVANCED, -46.193f + 90, -133.807f)]
        public void EndAssetsTurnAlongTheEnds(SplineTexture.OrientationMode orientation, int steps, SplineTexture.ControlMode control, float begin, float end)
        {
            SplineTexture t = Curve(orientation);
            t.controlMode = control;
            t.spline.stepsPerCurve = steps;
            t.spline.Refresh();
            Host.Update(t.gameObject);

            Transform b = Child(t, "Begin"), e = Child(t, "End");
            // Mathf.Repeat maps the expected angles into 0 to 360, the range eulerAngles reports;
            // -45 becomes 315.
            Assert.Equal(Mathf.Repeat(begin, 360), b.eulerAngles.z, 2);
            Assert.Equal(Mathf.Repeat(end, 360), e.eulerAngles.z, 2);
            Near(Vector3.zero, b.position);
            // The end post is lifted by half its height: offset 0.5 x 1 unit x scale 2 (ADVANCED)
            // or x scale 1 (SIMPLE, the main scale).
            float lift = control == SplineTexture.ControlMode.ADVANCED ? 1 : 0.5f;
            // The hill ends at (8, 0). The end asset is lifted from there along its own turned up
            // axis, not along world y.
            Near(new Vector3(8, 0) + Axis(e, Vector3.up) * lift, e.position);
        }

        [Fact]
        public void LoopedStripClosesOnItsFirstPair()
        {
            // A 3 × 3 square. Looping adds a fourth curve, so 4 curves × 2 steps give 8 steps, 9
            // vertex pairs and 18 vertices.
            Vector3[] square = { new Vector3(0, 0), new Vector3(3, 0), new Vector3(3, 3), new Vector3(0, 3) };
            SplineTexture t = TextureScenes.Create("Looped rail", 2, square, null, s =>
            {
                s.scale = 2;
                s.textureBase.sprite = Host.BlankSprite("rail", 100, 25);
            });
            t.spline.loop = true;
            t.spline.Refresh();
            Host.Update(t.gameObject);

            Vector3[] v = MeshOf(t).vertices;
            // n is the row length, 9, with the top row first and then the bottom.
            int n = v.Length / 2;
            Assert.Equal(18, v.Length);
            // On a loop the last pair repeats the first, so both rows close on themselves.
            Near(v[0], v[n - 1], 1e-4f);
            Near(v[n], v[2 * n - 1], 1e-4f);
        }

        [Fact]
        public void PrefabEndMovesByItsOffsetLikeTheSameSprite()
        {
            SplineTexture withSprite = Curve(V);
            // The same 1 × 2 lamp given as the end sprite, as a reference for where the prefab
            // should land.
            withSprite.assetEnd.sprite = Host.BlankSprite("lamp", 100, 200);
            withSprite.Refresh();
            SplineTexture withPrefab = Curve(V, Lamp());

            Transform lamp = Child(withPrefab, "lamp(Clone)");
            // Half of the 2 x 2 = 4 units the lamp stands, along its own turned up.
            Near(new Vector3(8, 0) + Axis(lamp, Vector3.up) * 2, lamp.position);
            // The prefab and the sprite end up at the same place.
            Near(Child(withSprite, "End").position, lamp.position);
            // The prefab's renderer gets sorting order 1, and its material gets the tint (1, 0.5,
            // 0.5).
            Assert.Equal(1, lamp.GetComponent<SpriteRenderer>().sortingOrder);
            Assert.Equal(new Color(1, 0.5f, 0.5f, 1), lamp.GetComponent<SpriteRenderer>().sharedMaterial.GetColor("_Color"));
        }

        [Fact]
        public void EachUpdateRebuildsWithoutLeavingTheOldPieces()
        {
            SplineTexture t = Curve(H, Lamp());
            // References are kept to the old objects. UnityEngine.Object's == reports a destroyed
            // object as null, which the checks below rely on.
            GameObject oldMesh = t.transform.Find("Mesh").gameObject;
            Mesh oldStrip = MeshOf(t);
            Material oldCopy = oldMesh.GetComponent<MeshRenderer>().sharedMaterial;
            Material oldLampCopy = Child(t, "lamp(Clone)").GetComponent<Renderer>().sharedMaterial;

            // Without a spline refresh an Update does nothing.
            Host.Update(t.gameObject);
            // The mesh object survives, so this Update did not rebuild.
            Assert.True(oldMesh != null);

            t.spline.points[1].position = new Vector3(4, 3);
            t.spline.Refresh();
            Host.Update(t.gameObject);

            // After a real rebuild, the mesh object, its Mesh, the material copy and the lamp's
            // material copy are all destroyed, not left behind.
            Assert.True(oldMesh == null);
            Assert.True(oldStrip == null);
            Assert.True(oldCopy == null);
            Assert.True(oldLampCopy == null);
            // Still 3 children: mesh, begin post and lamp, with no leftovers from the old build.
            Assert.Equal(3, t.transform.childCount);
            Assert.Equal(3.279f, MeshOf(t).vertices[4].y, 3);

            // Two points and one step make the sprite instead of the mesh.
            t.spline.points.RemoveAt(1);
            t.spline.stepsPerCurve = 1;
            t.spline.Refresh();
            Host.Update(t.gameObject);
            // The base sprite replaces the mesh, and the prefab stays as the end asset.
            Assert.Equal(new[] { "Base - rail", "Begin - begin post", "lamp(Clone)" }, Enumerable.Range(0, t.transform.childCount).Select(i => t.transform.GetChild(i).name));
        }

        [Theory]
        [InlineData(true, false, MaterialTextureInfo.SpriteStretchType.ADAPTATIVE)]
        [InlineData(false, true, MaterialTextureInfo.SpriteStretchType.CONTINUOUS)]
        public void LayerTintAndTileModeFollowTheSettings(bool useGameobjectLayer, bool useTint, MaterialTextureInfo.SpriteStretchType stretch)
        {
            SplineTexture t = TextureScenes.StraightLine();
            t.textureBase.stretchType = stretch;
            // The root is put on layer 5 so the children's layer shows whether the setting copies
            // it.
            t.gameObject.layer = 5;
            t.useGameobjectLayer = useGameobjectLayer;
            t.useTint = useTint;
            t.tint = new Color(0, 0, 1, 1);
            t.Refresh();

            foreach (SpriteRenderer sr in t.GetComponentsInChildren<SpriteRenderer>())
            {
                // Without useGameobjectLayer the children stay on layer 0.
                Assert.Equal(useGameobjectLayer ? 5 : 0, sr.gameObject.layer);
                Assert.Equal(useTint ? new Color(0, 0, 1, 1) : Color.white, sr.color);
            }
            // ADAPTATIVE maps to SpriteTileMode.Adaptive and CONTINUOUS to
            // SpriteTileMode.Continuous.
            Assert.Equal(stretch == MaterialTextureInfo.SpriteStretchType.ADAPTATIVE ? SpriteTileMode.Adaptive : SpriteTileMode.Continuous, Child(t, "Base").GetComponent<SpriteRenderer>().tileMode);
        }
    }
}
