using System;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Plays the host: builds a scene per component, runs it and prints what it made.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            Scene("Terrain2D on the 10 x 5 box", TerrainScenes.BoxTerrain().gameObject);
        }

        static void Scene(string title, GameObject root)
        {
            Console.WriteLine("== " + title);
            Host.Print(root);
            Console.WriteLine();
        }
    }
}
