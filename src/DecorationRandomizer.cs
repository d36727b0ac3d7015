/*
 * Gives each terrain type its own reproducible stream of random integers. SeedRandomizer keeps a
 * private Unity Random state and swaps it in and out of the global generator around each draw,
 * leaving other users of UnityEngine.Random undisturbed. DecorationGroupRandomizer holds one
 * SeedRandomizer per TerrainType; Initialize or Restart must run before Randomize or the index
 * getters, or their dictionary lookups find no entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using USERT = UnityEngine.Random.State;

namespace Tordavan
{
	[System.Serializable]
	struct SeedRandomizer
	{
		int currentValue;
		int seed;
		USERT seedState;

		public void Randomize()
		{
			seed = UnityEngine.Random.Range(1, Int32.MaxValue);
			Restart();
		}

		public void Restart()
		{
			/// Seed randomizer ------------------------------
			var prevRndState = UnityEngine.Random.state;
			// Seeding from the stored seed makes every Restart replay the same sequence.
			UnityEngine.Random.InitState(seed);
			currentValue = UnityEngine.Random.Range(1, System.Int32.MaxValue);
			seedState = UnityEngine.Random.state;
			UnityEngine.Random.state = prevRndState;
			/// Seed randomizer end ------------------------------
		}

		public int GetNextValue()
		{
			var prevRndState = UnityEngine.Random.state;
			UnityEngine.Random.state = seedState;
			currentValue = UnityEngine.Random.Range(0, System.Int32.MaxValue);
			seedState = UnityEngine.Random.state;
			UnityEngine.Random.state = prevRndState;
			return currentValue;
		}

		public int GetCurrentValue()
		{
			return currentValue;
		}
	}

	[System.Serializable]
	public class DecorationGroupRandomizer
	{
		Dictionary<TerrainType, SeedRandomizer> seeds = new Dictionary<TerrainType, SeedRandomizer>();

		public void Initialize()
		{
			seeds.Clear();

			foreach(TerrainType terrainType in System.Enum.GetValues(typeof(TerrainType)))
			{
				SeedRandomizer sr = new SeedRandomizer();
				sr.Randomize();
				seeds.Add(terrainType, sr);
			}
		}

		public void Randomize()
		{
			foreach (TerrainType terrainType in System.Enum.GetValues(typeof(TerrainType)))
			{
				// SeedRandomizer is a struct, so the entry is copied out, changed and stored back;
				// without the write-back the change would be lost.
				var sr = seeds[terrainType];
				sr.Randomize();
				seeds[terrainType] = sr;
			}
		}

		public void Restart()
		{
			if(seeds.Count == 0)
			{
				Initialize();
			}

			foreach (TerrainType terrainType in System.Enum.GetValues(typeof(TerrainType)))
			{
				var sr = seeds[terrainType];
				sr.Restart();
				seeds[terrainType] = sr;
			}
		}


		/// <summary>
		/// Advances that type's stream and returns a value from 0 to Int32.MaxValue - 1.
		/// </summary>
		public int GetNextIndex(TerrainType type)
		{
			var sr = seeds[type];
			var r = sr.GetNextValue();
			seeds[type] = sr;
			return r;
		}


		public int GetCurrentIndex(TerrainType type)
		{
			var sr = seeds[type];
			var r = sr.GetCurrentValue();
			seeds[type] = sr;
			return r;
		}
	}
}
