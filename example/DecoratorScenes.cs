using System;
using System.Collections.Generic;
using Tordavan;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// A SplineDecorator on the 10 x 5 box terrain (ceiling along the bottom, walls at the sides,
    /// ground along the top, 30 units round) and a QuickDecorator on a plain spline, set up as a
    /// user does in the inspector. Each prints where every decoration went.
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
            Print("SplineDecorator on the box: CONTIGUOUS grass on the ground and moss on the walls, 4 flowers DISTRIBUTED", Box().gameObject);
            Print("QuickDecorator DISTRIBUTED_AND_EDGES 4 along the bend, SORT order of a, b, c", Quick().gameObject);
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
        /// Grass (1 x 0.5) on the ground and moss (0.5 x 1) on the walls, side by side.
        /// </summary>
        public static DecorationGroup Plants()
        {
            DecorationGroup g = Group("Plants", DecorationGroup.DistributionType.CONTIGUOUS);
            g.grounds.Add(g.CreateDecoration(Host.BlankSprite("grass", 100, 50)));
            g.walls.Add(g.CreateDecoration(Host.BlankSprite("moss", 50, 100)));
            return g;
        }

        /// <summary>
        /// Job 6: the plants, and 4 flowers spread over the 30-unit perimeter.
        /// </summary>
        public static SplineDecorator Box()
        {
            DecorationGroup flowers = Group("Flowers", DecorationGroup.DistributionType.DISTRIBUTED);
            Sprite flower = Host.BlankSprite("flower", 20, 20);
            flowers.distributedAmount = 4;
            flowers.grounds.Add(new Decoration(flower));
            flowers.walls.Add(new Decoration(flower));
            flowers.ceilings.Add(new Decoration(flower));
            return DecoratedBox("Decorated box", Plants(), flowers);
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

        public static Decoration[] Letters()
        {
            return new[]
            {
                new Decoration(Host.BlankSprite("a", 50, 50)), new Decoration(Host.BlankSprite("b", 50, 50)),
                new Decoration(Host.BlankSprite("c", 50, 50))
            };
        }

        /// <summary>
        /// Job 7: 4 letters at 0, 6, 12 and 18 units along the bend, in SORT order.
        /// </summary>
        public static QuickDecorator Quick()
        {
            QuickDecorator decorator = QuickBend("Quick", Letters());
            decorator.distributedAmount = 4;
            decorator.order = DecorationGroup.OrderType.SORT;
            decorator.scaleMin = decorator.scaleMax = 1;
            decorator.Refresh(true);
            return decorator;
        }

        /// <summary>
        /// Job 10: the decoration assets' own calls, as the inspector makes them.
        /// </summary>
        static void Assets()
        {
            Console.WriteLine("== Decoration assets");
            DecorationMaterial mat = ScriptableObject.CreateInstance<DecorationMaterial>();
            DecorationGroup rocks = Group("Rocks", DecorationGroup.DistributionType.CONTIGUOUS);
            mat.AddExistingGroup(rocks);
            Decoration a = rocks.CreateDecoration(Host.BlankSprite("a"));
            Decoration b = rocks.CreateDecoration(Host.BlankSprite("b"));
            rocks.grounds.AddRange(new[] { a, b, null, new Decoration() });
            Console.WriteLine("groups " + mat.groupHolders.Count + ", contains Rocks " + mat.ContainsDecorationGroup(rocks) + ", grounds " + Names(rocks.grounds));
            mat.Purge();
            Console.WriteLine("after Purge: grounds " + Names(rocks.grounds));
            rocks.MoveRight(ref rocks.grounds, a);
            Console.WriteLine("MoveRight a: " + Names(rocks.grounds));
            b.allDefault = false;
            b.minScale = 0.2f;
            mat.ResetAllGroupValues();
            Console.WriteLine("after ResetAllGroupValues: b modified " + b.IsModified() + ", minScale " + Host.F(b.minScale));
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
        /// One decoration: name, world position, rotation, scale, and its sprite's sorting order
        /// and color.
        /// </summary>
        static string Describe(Transform t)
        {
            string line = t.name + " at " + Host.F(t.position) + " rot " + Host.F(t.eulerAngles.z);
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
                    Console.WriteLine("  " + Describe(node.GetChild(i)));
            }
            Console.WriteLine();
        }
    }
}
