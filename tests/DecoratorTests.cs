/*
 * Tests that build decorated paths through DecoratorScenes, collect the placed decorations as the
 * children of each decoration node, and check their count, position, rotation, scale, tint and
 * sorting order against values worked out by hand for a 10 x 5 box and a bent path 18 long. Most
 * tests reseed UnityEngine.Random with 1 first, because the expected counts and layouts assume
 * that stream from its start. BoxPoint and BendPoint turn a length along a path into the expected
 * point. Layout turns a decorator into a string, so two runs can be compared for the same
 * placement.
 */
using System.Collections.Generic;
using System.Linq;
using Example;
using Tordavan;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit does not run tests in the same collection in parallel, which keeps the shared
    /// UnityEngine.Random state from being drawn by two tests at once.
    /// </summary>
    [Collection("Global")]
    public class DecoratorTests
    {
        /// <summary>
        /// Gathers the direct children of every node in node order, then child order. The tests
        /// index into this list, so their expectations depend on that order.
        /// </summary>
        static List<Transform> Decorations(Component c)
        {
            List<Transform> all = new List<Transform>();
            foreach (Transform node in DecoratorScenes.DecorationNodes(c.gameObject))
                for (int i = 0; i < node.childCount; i++)
                    all.Add(node.GetChild(i));
            return all;
        }

        /// <summary>
        /// Only x and y are compared, to three decimals; tests that check depth read position.z
        /// themselves.
        /// </summary>
        static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.Equal(expected.x, actual.x, 3);
            Assert.Equal(expected.y, actual.y, 3);
        }

        /// <summary>
        /// The point at a length along the 10 x 5 box, counter-clockwise from (0, 0).
        /// </summary>
        static Vector3 BoxPoint(float len)
        {
            // The perimeter is 30: 0 to 10 runs along the bottom, 10 to 15 up the right side, 15
            // to 25 left along the top, and 25 to 30 down the left side. For example, len 18 gives
            // (7, 5), and 30 comes back to (0, 0).
            if (len <= 10) return new Vector3(len, 0);
            if (len <= 15) return new Vector3(10, len - 10);
            if (len <= 25) return new Vector3(25 - len, 5);
            return new Vector3(0, 30 - len);
        }

        static Vector3 BendPoint(float len)
        {
            // The path is an 8-long straight along x, then a leg along (0.6, 0.8). That vector has
            // length 1, so len stays arc length and the leg rises at atan(0.8 / 0.6), about 53.13
            // degrees. For example, len 18 gives (8 + 6, 8) = (14, 8).
            return len <= 8 ? new Vector3(len, 0) : new Vector3(8 + 0.6f * (len - 8), 0.8f * (len - 8));
        }

        static DecorationGroup AllTypes(string name, DecorationGroup.DistributionType type, Sprite sprite)
        {
            // The same sprite is put on grounds, walls and ceilings, so the group has something
            // for every side; DistributionsPlaceAtTheirFractions then expects placements along the
            // whole 30-long perimeter.
            DecorationGroup g = DecoratorScenes.Group(name, type);
            g.grounds.Add(new Decoration(sprite));
            g.walls.Add(new Decoration(sprite));
            g.ceilings.Add(new Decoration(sprite));
            return g;
        }

        /// <summary>
        /// The x of every decoration, in order, and its flip as a sign on the scale.
        /// </summary>
        static string Layout(Component c)
        {
            // Equal strings mean the same x positions and flips in the same order. y, z, rotation
            // and scale size are not part of the string, so layouts that differ only in those
            // compare equal.
            return string.Join(" ", Decorations(c).Select(t => Host.F(t.position.x) + (t.localScale.x < 0 ? "-" : "+")));
        }

        /// <summary>
        /// RANDOM spacing of 0.5-wide stones under the box.
        /// </summary>
        static SplineDecorator RandomBox()
        {
            DecorationGroup g = DecoratorScenes.Group("Stones", DecorationGroup.DistributionType.RANDOM);
            // The stone goes only in ceilings; RandomSpacingOnTheCeilingVaries expects every stone
            // on the bottom edge at y 0.
            g.ceilings.Add(g.CreateDecoration(Host.BlankSprite("stone", 50, 50)));
            return DecoratorScenes.DecoratedBox("Random box", g);
        }

        /// <summary>
        /// Letters side by side at random scales, stopped after 6.
        /// </summary>
        static QuickDecorator QuickContiguous()
        {
            QuickDecorator decorator = DecoratorScenes.QuickBend("Quick contiguous", DecoratorScenes.Letters());
            decorator.distribution = DecorationGroup.DistributionType.CONTIGUOUS;
            // The cap is set before Refresh(true), so the first layout already stops at 6.
            // SameSeedsGiveTheSameLayoutAndRandomizingAnother raises the cap afterwards.
            decorator.maxCreatedObjects = 6;
            decorator.Refresh(true);
            return decorator;
        }

        /// <summary>
        /// A 1 x 1 bush prefab with a 0.5 x 0.5 berry child 0.75 above it.
        /// </summary>
        static GameObject BushPrefab()
        {
            GameObject bush = new GameObject("bush");
            bush.AddComponent<SpriteRenderer>().sprite = Host.BlankSprite("bush", 100, 100);
            GameObject berry = new GameObject("berry");
            berry.AddComponent<SpriteRenderer>().sprite = Host.BlankSprite("berry", 50, 50);
            // The bush spans -0.5 to 0.5 and the berry 0.5 to 1.0, so together they run from -0.5
            // to 1.0. That is height 1.5 with center 0.25, which DecorationCalls checks through
            // GetBounds.
            berry.transform.parent = bush.transform;
            berry.transform.localPosition = new Vector3(0, 0.75f, 0);
            return bush;
        }

        [Fact]
        public void SplineDecoratorPutsEachTypeOnItsSide()
        {
            UnityEngine.Random.InitState(1);
            List<Transform> decos = Decorations(DecoratorScenes.Box());

            // With seed 1, grass lies on the top edge and moss on the two sides. The first moss is
            // 0.25 up the right side from (10, 0), and the first grass 0.5 left of (10, 5), the
            // corners where those edges begin in the counter-clockwise walk.
            List<Transform> grass = decos.Where(t => t.name == "(decoration) grass").ToList();
            List<Transform> moss = decos.Where(t => t.name == "(decoration) moss").ToList();
            Assert.Equal(9, grass.Count);
            Assert.Equal(19, moss.Count);
            Assert.All(grass, t => Assert.Equal(5, t.position.y, 4));
            Assert.All(grass, t => Assert.Equal(0, t.eulerAngles.z, 3));
            // Moss on the left side at x 0 is turned 90 degrees and moss on the right side at x 10
            // is turned 270, so each faces inward from its side.
            Assert.All(moss, t => Assert.Equal(t.position.x == 0 ? 90 : 270, t.eulerAngles.z, 3));
            Assert.All(moss, t => Assert.Contains(t.position.x, new[] { 0f, 10f }));
            Near(new Vector3(10, 0.25f), moss[0].position);
            Near(new Vector3(9.5f, 5), grass[0].position);
            Assert.Equal(4, decos.Count(t => t.name == "(decoration) flower"));
        }

        [Fact]
        public void QuickDecoratorSortsAlongTheBend()
        {
            UnityEngine.Random.InitState(1);
            List<Transform> decos = Decorations(DecoratorScenes.Quick());

            // Substring(13) strips the 13-character prefix "(decoration) " that placed objects
            // carry in their names.
            Assert.Equal(new[] { "a", "b", "c", "a" }, decos.Select(t => t.name.Substring(13)));
            float[] lengths = { 0, 6, 12, 18 };
            // The four letters are spaced 6 apart. The third, at length 12, is past the bend at 8,
            // so it sits at (10.4, 3.2) and takes the leg's 53.13-degree angle.
            for (int i = 0; i < 4; i++)
                Near(BendPoint(lengths[i]), decos[i].position);
            Assert.Equal(53.13f, decos[2].eulerAngles.z, 2);
        }

        /// <summary>
        /// The rows expect these fractions of the path length for n items: i / (n - 1) for
        /// DISTRIBUTED_AND_EDGES (0 when n is 1), (i + 1) / (n + 1) for DISTRIBUTED, and (i + 1) /
        /// n for DISTRIBUTED_FOR_LOOP. For example, 1/3 on the box gives BoxPoint(10) = (10, 0).
        /// </summary>
        [Theory]
        [InlineData(DecorationGroup.DistributionType.DISTRIBUTED_AND_EDGES, 4, new[] { 0f, 1 / 3f, 2 / 3f, 1f })]
        [InlineData(DecorationGroup.DistributionType.DISTRIBUTED, 4, new[] { 0.2f, 0.4f, 0.6f, 0.8f })]
        [InlineData(DecorationGroup.DistributionType.DISTRIBUTED_FOR_LOOP, 4, new[] { 0.25f, 0.5f, 0.75f, 1f })]
        [InlineData(DecorationGroup.DistributionType.DISTRIBUTED, 1, new[] { 0.5f })]
        [InlineData(DecorationGroup.DistributionType.DISTRIBUTED_AND_EDGES, 1, new[] { 0f })]
        public void DistributionsPlaceAtTheirFractions(DecorationGroup.DistributionType type, int amount, float[] fractions)
        {
            UnityEngine.Random.InitState(1);
            Sprite dot = Host.BlankSprite("dot", 10, 10);
            DecorationGroup g = AllTypes("Dots", type, dot);
            // distributedAmount is set before DecoratedBox builds, so no extra Refresh is needed
            // for the box. The quick decorator is changed after it is created and so is refreshed
            // explicitly.
            g.distributedAmount = amount;
            SplineDecorator decorator = DecoratorScenes.DecoratedBox("Box", g);
            List<Transform> onBox = Decorations(decorator);

            QuickDecorator quick = DecoratorScenes.QuickBend("Bend", new Decoration(dot));
            quick.distribution = type;
            quick.distributedAmount = amount;
            quick.Refresh(true);
            List<Transform> onBend = Decorations(quick);

            Assert.Equal(fractions.Length, onBox.Count);
            Assert.Equal(fractions.Length, onBend.Count);
            for (int i = 0; i < fractions.Length; i++)
            {
                // The same fraction maps to length 30 on the box and 18 on the bend. For example,
                // 0.2 gives BoxPoint(6) = (6, 0) and BendPoint(3.6) = (3.6, 0).
                Near(BoxPoint(fractions[i] * 30), onBox[i].position);
                Near(BendPoint(fractions[i] * 18), onBend[i].position);
            }

            // Randomizing the group places it the same way again.
            decorator.RandomizeDecorationGroup(g);
            onBox = Decorations(decorator);
            Assert.Equal(fractions.Length, onBox.Count);
            for (int i = 0; i < fractions.Length; i++)
                Near(BoxPoint(fractions[i] * 30), onBox[i].position);
        }

        [Theory]
        [InlineData(0, 0)]
        [InlineData(5, 5)]
        [InlineData(9, 9)]
        [InlineData(12, 12)]
        [InlineData(100, 28)]
        public void MaxObjectsCapsTheGroupOverAllSegments(int maxObjects, int expected)
        {
            UnityEngine.Random.InitState(1);
            DecorationGroup g = DecoratorScenes.Plants();
            SplineDecorator decorator = DecoratorScenes.DecoratedBox("Contiguous box", g);
            // maxObjects is changed after the box is built, so Refresh(true) is needed to rebuild
            // with the cap.
            g.maxObjects = maxObjects;
            decorator.Refresh(true);
            Assert.Equal(expected, Decorations(decorator).Count);

            // RandomizeDecorationGroup replaces the group's node, with the same cap.
            decorator.RandomizeDecorationGroup(g);
            Assert.Single(DecoratorScenes.DecorationNodes(decorator.gameObject));
            Assert.Equal(expected, Decorations(decorator).Count);
            string randomized = Layout(decorator);
            // Redecorate after RandomizeDecorationGroup must reproduce the randomized layout, so
            // the group keeps its new random state across rebuilds.
            decorator.Redecorate();
            Assert.Equal(randomized, Layout(decorator));
        }

        [Fact]
        public void DistributedAndQuickCapsStopAtTheirMaximum()
        {
            UnityEngine.Random.InitState(1);
            Sprite dot = Host.BlankSprite("dot", 10, 10);
            DecorationGroup g = AllTypes("Dots", DecorationGroup.DistributionType.DISTRIBUTED_AND_EDGES, dot);
            // A cap of 2 stops DISTRIBUTED_AND_EDGES before it fills all three sides, even though
            // each side has a decoration.
            g.maxObjects = 2;
            Assert.Equal(2, Decorations(DecoratorScenes.DecoratedBox("Box", g)).Count);

            Assert.Equal(6, Decorations(QuickContiguous()).Count);
            QuickDecorator quick = DecoratorScenes.QuickBend("Bend", new Decoration(dot));
            quick.maxCreatedObjects = 3;
            quick.Refresh(true);
            Assert.Equal(3, Decorations(quick).Count);
        }

        [Fact]
        public void SameSeedsGiveTheSameLayoutAndRandomizingAnother()
        {
            UnityEngine.Random.InitState(1);
            SplineDecorator decorator = RandomBox();
            string first = Layout(decorator);
            // Neither refreshing the spline nor a Host update may reroll the placement; only
            // RandomizeDecorations followed by Refresh(true) gives a different layout.
            decorator.spline.Refresh();
            Host.Update(decorator.gameObject);
            Assert.Equal(first, Layout(decorator));
            decorator.RandomizeDecorations();
            decorator.Refresh(true);
            Assert.NotEqual(first, Layout(decorator));

            QuickDecorator quick = QuickContiguous();
            quick.maxCreatedObjects = 1000;
            quick.Refresh(true);
            string quickFirst = Layout(quick);
            // A second Refresh(true) repeats the layout. RestartgroupRandomizer(true) followed by
            // Refresh(false) must change it, so restarting gives a new random stream.
            quick.Refresh(true);
            Assert.Equal(quickFirst, Layout(quick));
            quick.RestartgroupRandomizer(true);
            quick.Refresh(false);
            Assert.NotEqual(quickFirst, Layout(quick));
        }

        [Fact]
        public void RandomSpacingOnTheCeilingVaries()
        {
            // The spacing draws from the stream of the type under the decoration; the ground's
            // stream, never moved on the ceiling, gave a repeating pair of gaps.
            UnityEngine.Random.InitState(1);
            List<Transform> stones = Decorations(RandomBox());
            Assert.All(stones, t => Assert.Equal(0, t.position.y, 4));
            List<float> x = stones.Select(t => t.position.x).ToList();
            HashSet<float> gaps = new HashSet<float>();
            for (int i = 1; i < x.Count; i++)
                gaps.Add((float)System.Math.Round(x[i] - x[i - 1], 3));
            Assert.True(gaps.Count > 3, string.Join(" ", gaps));
        }

        [Fact]
        public void DisabledHoldersAndGroupsAreSkipped()
        {
            // Three groups; the second's holder is disabled, the third is disabled for everyone.
            UnityEngine.Random.InitState(1);
            DecorationGroup[] groups = new DecorationGroup[3];
            string[] names = { "On", "Holder off", "Off for everyone" };
            for (int i = 0; i < 3; i++)
            {
                groups[i] = DecoratorScenes.Group(names[i], DecorationGroup.DistributionType.DISTRIBUTED);
                groups[i].distributedAmount = 1;
                groups[i].grounds.Add(new Decoration(Host.BlankSprite("sign " + i, 50, 50)));
            }
            groups[2].disabledForEveryone = true;
            SplineDecorator decorator = DecoratorScenes.DecoratedBox("Disabled box", groups);
            // The holder is disabled after DecoratedBox, so Refresh(true) is needed for the skip
            // to take effect.
            decorator.decoMat.groupHolders[1].enabled = false;
            decorator.Refresh(true);
            Assert.Equal(new[] { "Group: On" }, DecoratorScenes.DecorationNodes(decorator.gameObject).Select(t => t.name));
            // A disabled holder still contains its group and is not enabled; only the first group
            // gets a node.
            Assert.False(decorator.ContainsEnabledDecorationGroup(decorator.decoMat.groupHolders[1].group));
            Assert.True(decorator.ContainsDecorationGroup(decorator.decoMat.groupHolders[1].group));
        }

        [Fact]
        public void PrefabsAreScaledRaisedTintedAndOrdered()
        {
            // The bush on the ground, scaled by its own range and the group's, raised by half its
            // height, tinted red and given sorting orders from 2 to 5.
            UnityEngine.Random.InitState(1);
            GameObject bush = BushPrefab();
            DecorationGroup g = DecoratorScenes.Group("Bushes", DecorationGroup.DistributionType.CONTIGUOUS);
            Decoration d = g.CreateDecoration(ref bush);
            d.allDefault = false;
            d.defaultScale = false;
            d.minScale = 0.5f;
            d.maxScale = 1;
            d.offsetY = 0.5f;
            d.useTint = true;
            d.tint = new Color(1, 0, 0, 1);
            g.grounds.Add(d);
            g.minScale = 1;
            g.maxScale = 2;
            g.margin = 0.5f;
            g.sortingLayerOptions.orderInLayerMin = 2;
            g.sortingLayerOptions.orderInLayerMax = 5;
            List<Transform> bushes = Decorations(DecoratorScenes.DecoratedBox("Prefab box", g));
            Assert.NotEmpty(bushes);
            foreach (Transform placed in bushes)
            {
                float s = placed.localScale.y;
                // The decoration's range of 0.5 to 1 times the group's range of 1 to 2 gives
                // scales from 0.5 to 2. x may be negative from a random flip, so its absolute
                // value is compared.
                Assert.InRange(s, 0.5f, 2f);
                Assert.Equal(s, System.Math.Abs(placed.localScale.x), 4);
                // Raised by offsetY 0.5 of the prefab's 1.5 height.
                Assert.Equal(5 + 0.75f * s, placed.position.y, 3);
                foreach (SpriteRenderer sr in placed.GetComponentsInChildren<SpriteRenderer>())
                {
                    Assert.Equal(new Color(1, 0, 0, 1), sr.color);
                    Assert.InRange(sr.sortingOrder, 2, 5);
                }
            }
            // The four order slots go out once each before any repeats.
            Assert.Equal(4, bushes.Take(2).SelectMany(b => b.GetComponentsInChildren<SpriteRenderer>()).Select(r => r.sortingOrder).Distinct().Count());
        }

        [Fact]
        public void DepthStepsTintsAndOffsetsApply()
        {
            // 2 x 2 ferns side by side on the walls, in Z depth steps, the decorator's green tint
            // mixed half and half with the fern's blue, moved out by 0 to 1 heights, never
            // flipped and turned at most 45 degrees from upright.
            UnityEngine.Random.InitState(1);
            DecorationGroup g = DecoratorScenes.Group("Ferns", DecorationGroup.DistributionType.CONTIGUOUS);
            Decoration d = new Decoration(Host.BlankSprite("fern", 200, 200));
            d.allDefault = false;
            d.useTint = true;
            d.tint = new Color(0, 0, 1, 1);
            d.randomFlipX = false;
            d.defaultRotation = false;
            d.maxRotation = 45;
            g.walls.Add(d);
            g.offsetMin = 0;
            g.offsetMax = 1;
            g.renderOrderType = DecorationGroup.RenderOrderType.Z_DEPTH_3D;
            g.renderZDepthMin = 0;
            g.renderZDepthMax = 1;
            g.renderZDepthDelta = 0.25f;
            SplineDecorator decorator = DecoratorScenes.DecoratedBox("Depth box", g);
            decorator.useTint = true;
            decorator.tint = new Color(0, 1, 0, 1);
            decorator.Refresh(true);
            List<Transform> ferns = Decorations(decorator);
            // Five ferns matches the depth steps 0, 0.25, 0.5, 0.75 and 1 between renderZDepthMin
            // and renderZDepthMax.
            Assert.Equal(5, ferns.Count);
            Assert.Equal(new[] { 0f, 0.25f, 0.5f, 0.75f, 1f }, ferns.Select(t => t.position.z).OrderBy(z => z));
            // The expected colour (0, 0.5, 0.5) is the channel-wise average of the decorator's
            // green and the fern's blue.
            Assert.All(ferns, t => Assert.Equal(new Color(0, 0.5f, 0.5f, 1), t.GetComponent<SpriteRenderer>().color));
            // A localScale.x of exactly 1 means no flip.
            Assert.All(ferns, t => Assert.Equal(1, t.localScale.x));
            // Turned at most 45 degrees from upright.
            Assert.All(ferns, t => Assert.Contains((float)System.Math.Round(t.eulerAngles.z, 3), new[] { 45f, 315f }));
        }

        [Theory]
        [InlineData(DecorationGroup.DistributionType.CONTIGUOUS)]
        [InlineData(DecorationGroup.DistributionType.DISTRIBUTED)]
        public void PrefabsKeepTheirZDepth(DecorationGroup.DistributionType type)
        {
            UnityEngine.Random.InitState(1);
            GameObject stone = new GameObject("stone");
            stone.AddComponent<SpriteRenderer>().sprite = Host.BlankSprite("stone", 50, 50);
            DecorationGroup g = DecoratorScenes.Group("Stones", type);
            g.grounds.Add(g.CreateDecoration(ref stone));
            g.renderOrderType = DecorationGroup.RenderOrderType.Z_DEPTH_3D;
            // Setting min and max to the same value leaves only depth 2. It is checked for both
            // the box and the quick decorator, and for both distribution types.
            g.renderZDepthMin = g.renderZDepthMax = 2;
            QuickDecorator quick = DecoratorScenes.QuickBend("Bend", new Decoration(stone));
            quick.distribution = type;
            quick.renderOrderType = DecorationGroup.RenderOrderType.Z_DEPTH_3D;
            quick.renderZDepthMin = quick.renderZDepthMax = 2;
            quick.Refresh(true);

            List<Transform> placed = Decorations(DecoratorScenes.DecoratedBox("Box", g)).Concat(Decorations(quick)).ToList();
            Assert.NotEmpty(placed);
            Assert.All(placed, t => Assert.Equal(2, t.position.z, 4));
        }

        [Fact]
        public void QuickRandomOrderAndFacing()
        {
            UnityEngine.Random.InitState(1);
            QuickDecorator quick = DecoratorScenes.Quick();
            quick.order = DecorationGroup.OrderType.RANDOM;
            quick.distributedAmount = 12;
            quick.Refresh(true);
            string[] names = Decorations(quick).Select(t => t.name.Substring(13)).ToArray();
            Assert.Equal(12, names.Length);
            // With RANDOM order, twelve items must not come out as the plain a, b, c cycle.
            Assert.NotEqual(Enumerable.Range(0, 12).Select(i => "abc"[i % 3].ToString()), names);

            // The bush at random spacing, each turned to look along the spline.
            GameObject prefab = BushPrefab();
            QuickDecorator facing = DecoratorScenes.QuickBend("Quick facing");
            facing.decorations.Add(facing.CreateDecoration(ref prefab));
            facing.distribution = DecorationGroup.DistributionType.RANDOM;
            facing.scaleMin = facing.scaleMax = 1;
            facing.facingTowardsSpline = true;
            facing.Refresh(true);
            foreach (Transform bush in Decorations(facing))
            {
                Vector3 forward = bush.rotation * Vector3.forward;
                // Before the bend the forward axis points along x; after it, along (0.6, 0.8).
                // Near leaves out z.
                Near(bush.position.x < 8 ? new Vector3(1, 0) : new Vector3(0.6f, 0.8f), forward);
            }
        }

        [Fact]
        public void DecorationMaterialCalls()
        {
            DecorationMaterial mat = ScriptableObject.CreateInstance<DecorationMaterial>();
            DecorationGroup a = DecoratorScenes.Group("A", DecorationGroup.DistributionType.CONTIGUOUS);
            DecorationGroup b = DecoratorScenes.Group("B", DecorationGroup.DistributionType.CONTIGUOUS);
            mat.AddExistingGroup(a);
            DecorationMaterial.GroupHolder hb = mat.AddExistingGroup(b);
            // A null holder is added so that Purge has something to drop.
            mat.groupHolders.Add(null);
            hb.enabled = false;
            Assert.True(mat.ContainsDecorationGroup(b));
            Assert.False(mat.ContainsEnabledDecorationGroup(b));
            Assert.True(mat.ContainsHolderGroup(hb));

            Decoration d = new Decoration(Host.BlankSprite("d"));
            d.allDefault = false;
            d.offsetY = 1;
            // Purge is expected to drop the null entry and the Decoration with nothing set, and to
            // keep d. The group count going from 3 to 2 shows the null holder is removed too.
            a.grounds.AddRange(new[] { d, null, new Decoration() });
            mat.Purge();
            Assert.Equal(2, mat.groupHolders.Count);
            Assert.Equal(new[] { d }, a.grounds);
            mat.ResetAllGroupValues();
            // ResetAllGroupValues reaches into the groups' decorations and puts offsetY back to 0.
            Assert.Equal(0, d.offsetY);

            mat.RemoveDecorationGroup(b);
            // Removing b does nothing while its holder is disabled; it only works once the holder
            // is enabled again.
            Assert.Equal(2, mat.groupHolders.Count);
            hb.enabled = true;
            mat.RemoveDecorationGroup(b);
            Assert.False(mat.ContainsDecorationGroup(b));
        }

        [Fact]
        public void DecorationGroupCalls()
        {
            DecorationGroup g = DecoratorScenes.Group("G", DecorationGroup.DistributionType.RANDOM);
            Assert.True(g.IsEmpty());
            Decoration a = g.CreateDecoration(Host.BlankSprite("a"));
            GameObject prefab = new GameObject("p");
            Decoration p = g.CreateDecoration(ref prefab);
            Decoration c = new Decoration(Host.BlankSprite("c"));
            Assert.Equal("deco - a", a.name);
            Assert.Same(prefab, p.objToInstantiate);
            g.walls.AddRange(new[] { a, p, c });
            Assert.False(g.IsEmpty());
            Assert.True(g.IsEmpty(TerrainType.GROUND));
            // FILL counts as not empty here, although only walls were filled.
            Assert.False(g.IsEmpty(TerrainType.FILL));
            // With three walls, index 7 gives p, the second entry (7 mod 3 = 1). A type with no
            // decorations gives null.
            Assert.Same(p, g.GetDecorationByTypeAndIndex(TerrainType.WALL, 7));
            Assert.Null(g.GetDecorationByTypeAndIndex(TerrainType.CEILING, 0));

            g.MoveLeft(ref g.walls, c);
            Assert.Equal(new[] { a, c, p }, g.walls);
            // Moving the first item left and the last item right leaves the list as it was.
            g.MoveLeft(ref g.walls, a);
            g.MoveRight(ref g.walls, p);
            Assert.Equal(new[] { a, c, p }, g.walls);
            g.MoveRight(ref g.walls, a);
            Assert.Equal(new[] { c, a, p }, g.walls);

            c.allDefault = false;
            c.maxScale = 3;
            g.ResetAllDecorationValues();
            // ResetAllDecorationValues puts c back to the default maxScale of 1.3 but leaves the
            // group's distributionType at RANDOM. ResetValues clears the lists and sets
            // CONTIGUOUS.
            Assert.Equal(1.3f, c.maxScale);
            Assert.Equal(DecorationGroup.DistributionType.RANDOM, g.distributionType);
            g.ResetValues();
            Assert.True(g.IsEmpty());
            Assert.Equal(DecorationGroup.DistributionType.CONTIGUOUS, g.distributionType);
        }

        [Fact]
        public void DecorationCalls()
        {
            Decoration d = new Decoration(Host.BlankSprite("d"));
            Assert.True(d.IsValid());
            Assert.False(new Decoration().IsValid());
            d.randomFlipX = false;
            // Changing randomFlipX alone does not count as modified while allDefault is still
            // true. ResetValues turns allDefault back on and restores randomFlipX to true.
            Assert.False(d.IsModified());
            d.allDefault = false;
            Assert.True(d.IsModified());
            d.ResetValues();
            Assert.False(d.IsModified());
            Assert.True(d.randomFlipX);

            Bounds bounds = new Decoration(BushPrefab()).GetBounds();
            Near(new Vector3(0, 0.25f), bounds.center);
            Near(new Vector3(1, 1.5f), bounds.size);
        }
    }
}
