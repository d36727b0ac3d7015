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
            TerrainScenes.Run();
            DecoratorScenes.Run();
            TextureScenes.Run();
            WaterScenes.Run();
        }

        public static void Scene(string title, GameObject root)
        {
            Console.WriteLine("== " + title);
            Host.Print(root);
            Console.WriteLine();
        }
    }
}
