using System;
using System.Collections.Generic;
using Tordavan;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// SplineDecorator scenes on the 10 x 5 box terrain (ceiling along the bottom, walls at the
    /// sides, ground along the top, 30 units round) and QuickDecorator scenes on a plain spline,
    /// set up as a user does in the inspector. Each prints where every decoration went.
    /// </summary>
    public static class DecoratorScenes
    {
        /// <summary>
        /// The plain open spline for the QuickDecorator: 8 units along x, then 10 units up and
        /// right along (0.6, 0.8); 18 units in all.
        /// </summary>
        public static readonly Vector3[] Bend = { new Vector3(0, 0), new Vector3(8, 0), new Vector3(14, 8) };

        public static void Run()
        {
            // The decorators draw their seeds from the global generator: a fixed start gives the
            // same printout on every run.
            UnityEngine.Random.InitState(7);
            Print("SplineDecorator CONTIGUOUS on the box: grass on the ground, moss on the walls, no ceilings", ContiguousBox().gameObject);
            Print("SplineDecorator RANDOM on the box: stones on the ceiling only", RandomBox().gameObject);
            Print("SplineDecorator DISTRIBUTED_AND_EDGES, DISTRIBUTED, DISTRIBUTED_FOR_LOOP, 4 each", DistributedBox().gameObject);
            SplineDecorator capped = CappedBox();
            Print("SplineDecorator CONTIGUOUS capped at maxObjects 12", capped.gameObject);
            capped.RandomizeDecorationGroup(capped.decoMat.groupHolders[0].group);
            Print("SplineDecorator after RandomizeDecorationGroup: the same 12 places, new flips", capped.gameObject);
            Print("SplineDecorator prefab bush with a berry: scale ranges, offsetY 0.5, red tint, orders 2..5", PrefabBox().gameObject);
            Print("SplineDecorator Z depth 0..1 by 0.25, green and blue tints mixed, offset 0..1, turned at most 45", DepthBox().gameObject);
            Print("SplineDecorator with a disabled holder and a group disabled for everyone", DisabledBox().gameObject);
            Seeds();
            Print("QuickDecorator DISTRIBUTED_AND_EDGES 4, SORT order of a, b, c", QuickDistributed(DecorationGroup.OrderType.SORT).gameObject);
            Print("QuickDecorator DISTRIBUTED_AND_EDGES 4, RANDOM order of a, b, c", QuickDistributed(DecorationGroup.OrderType.RANDOM).gameObject);
            Print("QuickDecorator CONTIGUOUS, scale 0.5..2, maxCreatedObjects 6", QuickContiguous().gameObject);
            Print("QuickDecorator RANDOM, a prefab facing along the spline", QuickFacing().gameObject);
            Assets();
        }

        /// <summary>
        /// The 10 x 5 box terrain with a SplineDecorator whose material holds the given groups.
        /// </summary>
        public static SplineDecorator DecoratedBox(string name, params DecorationGroup[] groups)
        {
            Terrain2D terrain = TerrainScenes.CreateTerrain(name, true, 1, TerrainScenes.Box, TerrainScenes.CreateMaterial("Rock"));
            terrain.Refresh(true);
            SplineDecorator decorator = terrain.gameObject.AddComponent<SplineDecorator>();
            decorator.decoMat = ScriptableObject.CreateInstance<DecorationMaterial>();
            decorator.decoMat.name = name + " decorations";
            foreach (DecorationGroup g in groups)
                decorator.decoMat.AddExistingGroup(g);
            decorator.Refresh(true);
            return decorator;
        }

        /// <summary>
        /// A group of the given distribution; its scale range is fixed at 1 unless a scene sets it.
        /// </summary>
        public static DecorationGroup Group(string name, DecorationGroup.DistributionType distribution)
        {
            DecorationGroup g = ScriptableObject.CreateInstance<DecorationGroup>();
            g.name = name;
            g.distributionType = distribution;
            g.minScale = g.maxScale = 1;
            return g;
        }

        /// <summary>
        /// Job 6: grass (1 x 0.5) on the ground and moss (0.5 x 1) on the walls, side by side.
        /// </summary>
        public static SplineDecorator ContiguousBox()
        {
            DecorationGroup g = Group("Plants", DecorationGroup.DistributionType.CONTIGUOUS);
            g.grounds.Add(g.CreateDecoration(Host.BlankSprite("grass", 100, 50)));
            g.walls.Add(g.CreateDecoration(Host.BlankSprite("moss", 50, 100)));
            return DecoratedBox("Contiguous box", g);
        }

        /// <summary>
        /// Job 6: RANDOM spacing of 0.5-wide stones under the box.
        /// </summary>
        public static SplineDecorator RandomBox()
        {
            DecorationGroup g = Group("Stones", DecorationGroup.DistributionType.RANDOM);
            g.ceilings.Add(g.CreateDecoration(Host.BlankSprite("stone", 50, 50)));
            return DecoratedBox("Random box", g);
        }

        /// <summary>
        /// Job 6: the three distributions, 4 flowers each, over the 30-unit perimeter.
        /// </summary>
        public static SplineDecorator DistributedBox()
        {
            DecorationGroup.DistributionType[] types =
            {
                DecorationGroup.DistributionType.DISTRIBUTED_AND_EDGES, DecorationGroup.DistributionType.DISTRIBUTED,
                DecorationGroup.DistributionType.DISTRIBUTED_FOR_LOOP
            };
            Sprite flower = Host.BlankSprite("flower", 20, 20);
            DecorationGroup[] groups = new DecorationGroup[types.Length];
            for (int i = 0; i < types.Length; i++)
            {
                groups[i] = Group(types[i].ToString(), types[i]);
                groups[i].distributedAmount = 4;
                groups[i].grounds.Add(new Decoration(flower));
                groups[i].walls.Add(new Decoration(flower));
                groups[i].ceilings.Add(new Decoration(flower));
            }
            return DecoratedBox("Distributed box", groups);
        }

        /// <summary>
        /// Job 6: the cap counts over all segments: 9 on the right wall, then 3 on the ground.
        /// </summary>
        public static SplineDecorator CappedBox()
        {
            SplineDecorator d = ContiguousBox();
            d.decoMat.groupHolders[0].group.maxObjects = 12;
            d.Refresh(true);
            return d;
        }

        /// <summary>
        /// A 1 x 1 bush prefab with a 0.5 x 0.5 berry child 0.75 above it.
        /// </summary>
        public static GameObject BushPrefab()
        {
            GameObject bush = new GameObject("bush");
            bush.AddComponent<SpriteRenderer>().sprite = Host.BlankSprite("bush", 100, 100);
            GameObject berry = new GameObject("berry");
            berry.AddComponent<SpriteRenderer>().sprite = Host.BlankSprite("berry", 50, 50);
            berry.transform.parent = bush.transform;
            berry.transform.localPosition = new Vector3(0, 0.75f, 0);
            return bush;
        }

        /// <summary>
        /// Job 6: the bush prefab on the ground, scaled by its own range and the group's, raised by
        /// half its height, tinted red and given sorting orders from 2 to 5.
        /// </summary>
        public static SplineDecorator PrefabBox()
        {
            GameObject bush = BushPrefab();
            DecorationGroup g = Group("Bushes", DecorationGroup.DistributionType.CONTIGUOUS);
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
            return DecoratedBox("Prefab box", g);
        }

        /// <summary>
        /// Job 6: 2 x 2 ferns side by side on the walls, in Z depth steps, the decorator's green
        /// tint mixed half and half with the fern's blue, moved out by 0 to 1 heights, never
        /// flipped and turned at most 45 degrees from upright.
        /// </summary>
        public static SplineDecorator DepthBox()
        {
            DecorationGroup g = Group("Ferns", DecorationGroup.DistributionType.CONTIGUOUS);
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
            SplineDecorator decorator = DecoratedBox("Depth box", g);
            decorator.useTint = true;
            decorator.tint = new Color(0, 1, 0, 1);
            decorator.Refresh(true);
            return decorator;
        }

        /// <summary>
        /// Job 6: three groups; the second's holder is disabled, the third is disabled for
        /// everyone: only the first is placed.
        /// </summary>
        public static SplineDecorator DisabledBox()
        {
            DecorationGroup[] groups = new DecorationGroup[3];
            string[] names = { "On", "Holder off", "Off for everyone" };
            for (int i = 0; i < 3; i++)
            {
                groups[i] = Group(names[i], DecorationGroup.DistributionType.DISTRIBUTED);
                groups[i].distributedAmount = 1;
                groups[i].grounds.Add(new Decoration(Host.BlankSprite("sign " + i, 50, 50)));
            }
            groups[2].disabledForEveryone = true;
            SplineDecorator decorator = DecoratedBox("Disabled box", groups);
            decorator.decoMat.groupHolders[1].enabled = false;
            decorator.Refresh(true);
            return decorator;
        }

        /// <summary>
        /// Job 6: the same seeds give the same layout on every rebuild; RandomizeDecorations gives
        /// another on the next.
        /// </summary>
        static void Seeds()
        {
            SplineDecorator decorator = RandomBox();
            Console.WriteLine("== SplineDecorator seeds: stones on the ceiling (x of each)");
            string first = Layout(decorator.gameObject);
            Console.WriteLine("built          " + first);
            decorator.spline.Refresh();
            Host.Update(decorator.gameObject);
            string rebuilt = Layout(decorator.gameObject);
            Console.WriteLine("rebuilt        " + rebuilt + (rebuilt == first ? "   (the same)" : "   (DIFFERENT)"));
            decorator.RandomizeDecorations();
            decorator.Refresh(true);
            string randomized = Layout(decorator.gameObject);
            Console.WriteLine("randomized     " + randomized + (randomized == first ? "   (THE SAME)" : "   (another)"));
            decorator.Refresh(true);
            string again = Layout(decorator.gameObject);
            Console.WriteLine("rebuilt again  " + again + (again == randomized ? "   (the same)" : "   (DIFFERENT)"));
            Console.WriteLine();
        }

        /// <summary>
        /// A plain spline along Bend with a QuickDecorator of the given sprites.
        /// </summary>
        public static QuickDecorator QuickBend(string name, params Decoration[] decorations)
        {
            GameObject obj = new GameObject(name);
            Host.SetPoints(obj, false, 1, Bend);
            QuickDecorator decorator = obj.AddComponent<QuickDecorator>();
            decorator.decorations.AddRange(decorations);
            return decorator;
        }

        static Decoration[] Letters()
        {
            return new[]
            {
                new Decoration(Host.BlankSprite("a", 50, 50)), new Decoration(Host.BlankSprite("b", 50, 50)),
                new Decoration(Host.BlankSprite("c", 50, 50))
            };
        }

        /// <summary>
        /// Job 7: 4 letters at 0, 6, 12 and 18 units along the bend, in SORT or RANDOM order.
        /// </summary>
        public static QuickDecorator QuickDistributed(DecorationGroup.OrderType order)
        {
            QuickDecorator decorator = QuickBend("Quick " + order, Letters());
            decorator.distributedAmount = 4;
            decorator.order = order;
            decorator.scaleMin = decorator.scaleMax = 1;
            decorator.Refresh(true);
            return decorator;
        }

        /// <summary>
        /// Job 7: letters side by side at random scales, stopped after 6.
        /// </summary>
        public static QuickDecorator QuickContiguous()
        {
            QuickDecorator decorator = QuickBend("Quick contiguous", Letters());
            decorator.distribution = DecorationGroup.DistributionType.CONTIGUOUS;
            decorator.maxCreatedObjects = 6;
            decorator.Refresh(true);
            return decorator;
        }

        /// <summary>
        /// Job 7: the bush prefab at random spacing, each turned to look along the spline.
        /// </summary>
        public static QuickDecorator QuickFacing()
        {
            GameObject bush = BushPrefab();
            QuickDecorator decorator = QuickBend("Quick facing");
            decorator.decorations.Add(decorator.CreateDecoration(ref bush));
            decorator.distribution = DecorationGroup.DistributionType.RANDOM;
            decorator.scaleMin = decorator.scaleMax = 1;
            decorator.facingTowardsSpline = true;
            decorator.Refresh(true);
            return decorator;
        }

        /// <summary>
        /// Job 10: the decoration assets' own calls.
        /// </summary>
        static void Assets()
        {
            Console.WriteLine("== Decoration assets");
            DecorationMaterial mat = ScriptableObject.CreateInstance<DecorationMaterial>();
            DecorationGroup rocks = Group("Rocks", DecorationGroup.DistributionType.CONTIGUOUS);
            DecorationGroup vines = Group("Vines", DecorationGroup.DistributionType.CONTIGUOUS);
            mat.AddExistingGroup(rocks);
            DecorationMaterial.GroupHolder vinesHolder = mat.AddExistingGroup(vines);
            vinesHolder.enabled = false;
            Console.WriteLine("groups " + mat.groupHolders.Count + ", contains Vines " + mat.ContainsDecorationGroup(vines) +
                ", enabled Vines " + mat.ContainsEnabledDecorationGroup(vines) + ", holder " + mat.ContainsHolderGroup(vinesHolder));

            Decoration a = rocks.CreateDecoration(Host.BlankSprite("a"));
            Decoration b = rocks.CreateDecoration(Host.BlankSprite("b"));
            Decoration c = rocks.CreateDecoration(Host.BlankSprite("c"));
            rocks.grounds.AddRange(new[] { a, b, c, null, new Decoration() });
            Console.WriteLine("Rocks empty " + rocks.IsEmpty() + ", ceilings empty " + rocks.IsEmpty(TerrainType.CEILING) +
                ", ground 7 is " + rocks.GetDecorationByTypeAndIndex(TerrainType.GROUND, 7).name + ", grounds " + Names(rocks.grounds));
            mat.Purge();
            Console.WriteLine("after Purge: grounds " + Names(rocks.grounds));
            rocks.MoveLeft(ref rocks.grounds, c);
            Console.WriteLine("MoveLeft c: " + Names(rocks.grounds));
            rocks.MoveRight(ref rocks.grounds, a);
            Console.WriteLine("MoveRight a: " + Names(rocks.grounds));

            b.allDefault = false;
            b.minScale = 0.2f;
            Console.WriteLine("b modified " + b.IsModified() + ", valid " + b.IsValid() + ", empty valid " + new Decoration().IsValid());
            mat.ResetAllGroupValues();
            Console.WriteLine("after ResetAllGroupValues: b modified " + b.IsModified() + ", minScale " + Host.F(b.minScale));

            GameObject bush = BushPrefab();
            Bounds bounds = rocks.CreateDecoration(ref bush).GetBounds();
            Console.WriteLine("bush prefab bounds center " + Host.F(bounds.center) + " size " + Host.F(bounds.size));

            mat.RemoveDecorationGroup(vines);
            Console.WriteLine("RemoveDecorationGroup Vines (holder off): groups " + mat.groupHolders.Count);
            vinesHolder.enabled = true;
            mat.RemoveDecorationGroup(vines);
            Console.WriteLine("RemoveDecorationGroup Vines (holder on): groups " + mat.groupHolders.Count);
            rocks.ResetValues();
            Console.WriteLine("Rocks after ResetValues: empty " + rocks.IsEmpty());
            Console.WriteLine();
        }

        static string Names(List<Decoration> list)
        {
            List<string> names = new List<string>();
            foreach (Decoration d in list)
                names.Add(d == null ? "null" : d.name);
            return "[" + string.Join(", ", names) + "]";
        }

        /// <summary>
        /// One decoration: name, world position, rotation (x and y only when not zero), scale,
        /// and its sprite's sorting order and color.
        /// </summary>
        public static string Describe(Transform t)
        {
            Vector3 e = t.eulerAngles;
            string line = t.name + " at " + Host.F(t.position) + " rot " + Host.F(e.z);
            if (e.x != 0 || e.y != 0)
                line += " (x " + Host.F(e.x) + ", y " + Host.F(e.y) + ")";
            line += " scale (" + Host.F(t.localScale.x) + ", " + Host.F(t.localScale.y) + ")";
            SpriteRenderer sr = t.GetComponent<SpriteRenderer>();
            if (sr != null)
                line += " order " + sr.sortingOrder + " color (" + Host.F(sr.color.r) + ", " + Host.F(sr.color.g) + ", " + Host.F(sr.color.b) + ")";
            return line;
        }

        /// <summary>
        /// The decoration nodes of a decorated object: "Decorations" (SplineDecorator) holds a
        /// node per group, "simple decorations" (QuickDecorator) the decorations themselves.
        /// </summary>
        public static List<Transform> DecorationNodes(GameObject root)
        {
            List<Transform> nodes = new List<Transform>();
            Transform all = root.transform.Find("Decorations");
            if (all != null)
            {
                for (int i = 0; i < all.childCount; i++)
                    nodes.Add(all.GetChild(i));
            }
            Transform simple = root.transform.Find("simple decorations");
            if (simple != null)
                nodes.Add(simple);
            return nodes;
        }

        static void Print(string title, GameObject root)
        {
            Console.WriteLine("== " + title);
            foreach (Transform node in DecorationNodes(root))
            {
                Console.WriteLine(node.name + ": " + node.childCount);
                for (int i = 0; i < node.childCount; i++)
                {
                    Transform deco = node.GetChild(i);
                    Console.WriteLine("  " + Describe(deco));
                    for (int j = 0; j < deco.childCount; j++)
                        Console.WriteLine("    " + Describe(deco.GetChild(j)));
                }
            }
            Console.WriteLine();
        }

        /// <summary>
        /// The x of every decoration, in order, and its flip as a sign on the scale.
        /// </summary>
        public static string Layout(GameObject root)
        {
            List<string> parts = new List<string>();
            foreach (Transform node in DecorationNodes(root))
            {
                for (int i = 0; i < node.childCount; i++)
                {
                    Transform t = node.GetChild(i);
                    parts.Add(Host.F(t.position.x) + (t.localScale.x < 0 ? "-" : "+"));
                }
            }
            return string.Join(" ", parts);
        }
    }
}
