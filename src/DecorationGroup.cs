/*
 * Holds one editor-configured set of decorations, split into ground, wall and ceiling lists, plus
 * the settings that apply to the whole set: distribution, order, margins, offsets, scale, render
 * order and layer. Lookups by terrain type go through GetListFromType, which picks one of the
 * three lists, and then return either a random entry or an entry at a wrapped index. Purge,
 * ResetValues and ResetAllDecorationValues maintain the lists, and MoveLeft and MoveRight reorder
 * a list in place.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Tordavan
{
	[System.Serializable]
	public class DecorationGroup : ScriptableObject
	{
		[SerializeField]
		public enum OrderType
		{
			SORT,
			RANDOM
		}

		[SerializeField]
		public enum DistributionType
		{
			CONTIGUOUS,
			DISTRIBUTED_AND_EDGES,
			DISTRIBUTED,
			DISTRIBUTED_FOR_LOOP,
			RANDOM,
		}

		[System.Serializable]
		public class SortingLayerOptions
		{
			public int sortingLayerId;
			public int orderInLayerMin;
			public int orderInLayerMax;
		}

		public enum RenderOrderType
		{
			LAYERS_2D,
			Z_DEPTH_3D
		}

		/*
		 * 
		 * GENERAL INFORMATION
		 * 
		 */
		[SerializeField]
		public bool disabledForEveryone = true;

		/*
		 * 
		 * DISTRIBUTION & SEPERATION
		 * 
		 */
		[SerializeField]
		public int maxObjects = 100;
		[SerializeField]
		public float density = 0.5f;
		[SerializeField]
		public int distributedAmount = 10;
		[SerializeField]
		public bool distributionPerSegment = true;
		[SerializeField]
		public DistributionType distributionType;
		[SerializeField]
		public OrderType orderType;
		[SerializeField]
		public float margin;
		[SerializeField]
		public float offsetMin;
		[SerializeField]
		public float offsetMax;

		/*
		 * 
		 * SCALE CONTROLLER
		 * 
		 */
		[SerializeField]
		public float constantScale = 1.0f;
		[SerializeField]
		public float minScale = 0.5f;
		[SerializeField]
		public float maxScale = 2.0f;
		[SerializeField]
		public bool randomizeScales;

		/*
		 * 
		 *  RENDER ORDER CONTROLLER
		 *  
		 */
		[SerializeField]
		public SortingLayerOptions sortingLayerOptions = new SortingLayerOptions();
		public bool setGameObjectLayer;
		[SerializeField]
		[Layer]
		public int layer;

		/*
		 * 
		 * EDITOR STUFF
		 * 
		 */
		[SerializeField]
		public UnityEngine.Object[] DraggedObjectsFromInspector;

		/*
		 * 
		 * Z DEPTH FOR 3D PERSPECTIVE
		 * 
		 */
		public RenderOrderType renderOrderType;
		public float renderZDepthDelta;
		public float renderZDepthMin;
		public float renderZDepthMax;

		/// <summary>
		/// The constructor runs ResetValues, so a fresh instance gets new empty lists and
		/// disabledForEveryone false, overriding the field initializer of true.
		/// </summary>
		public DecorationGroup()
		{
			ResetValues();
		}


		[SerializeField]
		public List<Decoration> grounds = new List<Decoration>();
		[SerializeField]
		public List<Decoration> ceilings = new List<Decoration>();
		[SerializeField]
		public List<Decoration> walls = new List<Decoration>();


		/// <summary>
		/// Checks only the list for the given type, and a missing list counts as empty; any type
		/// other than GROUND, WALL or CEILING falls back to asking whether all three lists are
		/// empty.
		/// </summary>
		public bool IsEmpty(TerrainType type)
		{
			switch (type)
			{
				case TerrainType.GROUND: return grounds == null || grounds.Count == 0;
				case TerrainType.WALL: return walls == null || walls.Count == 0;
				case TerrainType.CEILING: return ceilings == null || ceilings.Count == 0;
				default: return IsEmpty();
			}
		}

		/// <summary>
		/// True only when each of the three lists is null or has no entries.
		/// </summary>
		public bool IsEmpty()
		{
			if (grounds == null || grounds.Count == 0)
			{
				if (ceilings == null || ceilings.Count == 0)
				{
					if (walls == null || walls.Count == 0)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Maps a terrain type to its list; any other type gives null, which the lookups below
		/// treat like an empty list.
		/// </summary>
		List<Decoration> GetListFromType(TerrainType type)
		{
			switch (type)
			{
				case TerrainType.GROUND: return grounds;
				case TerrainType.WALL: return walls;
				case TerrainType.CEILING: return ceilings;
				default: return null;
			}
		}

		public Decoration GetRandomDecorationByTerrainType(TerrainType type)
		{
			var list = GetListFromType(type); 
			if (list != null && list.Count > 0)
			{
				// Unity's integer Range excludes its upper bound, so this always yields an index
				// from 0 to Count - 1.
				return list[UnityEngine.Random.Range(0, list.Count)];
			}

			return null;
		}


		public Decoration GetDecorationByTypeAndIndex(TerrainType type, int index)
		{
			var list = GetListFromType(type);
			if (list != null && list.Count > 0)
			{
				// Wraps the index around the list length, so a growing counter cycles through the
				// entries; with 3 entries, index 7 selects entry 1.
				index %= list.Count;
				return list[index];
			}

			return null;
		}


		/// <summary>
		/// Restores the default settings and replaces all three lists with new empty ones, dropping
		/// every decoration the group held.
		/// </summary>
		public void ResetValues()
		{
			grounds = new List<Decoration>();
			ceilings = new List<Decoration>();
			walls = new List<Decoration>();

			constantScale = 1.0f;
			randomizeScales = false;
			minScale = 0.5f;
			maxScale = 2.0f;

			disabledForEveryone = false;

			//Distribution ---------------
			distributionType = DistributionType.CONTIGUOUS;
			orderType = OrderType.SORT;
			margin = 0;
			offsetMin = 0;
			offsetMax = 0;

			maxObjects = 100;
			density = 0.5f;
		}

		/// <summary>
		/// Rebuilds each list keeping only entries that are non-null and pass IsValid, in their
		/// original order; the fields then refer to the new lists.
		/// </summary>
		public void Purge()
		{
			List<Decoration> decos = new List<Decoration>();
			foreach (var dc in grounds)
			{
				if (dc != null && dc.IsValid())
				{
					decos.Add(dc);
				}
			}

			grounds = decos;

			decos = new List<Decoration>();
			foreach (var dc in walls)
			{
				if (dc != null && dc.IsValid())
				{
					decos.Add(dc);
				}
			}

			walls = decos;

			decos = new List<Decoration>();
			foreach (var dc in ceilings)
			{
				if (dc != null && dc.IsValid())
				{
					decos.Add(dc);
				}
			}

			ceilings = decos;
		}

		/// <summary>
		/// Resets the settings of every non-null decoration in all three lists without removing any
		/// of them.
		/// </summary>
		public void ResetAllDecorationValues()
		{
			foreach (Decoration d in grounds)
			{
				if (d != null)
				{
					d.ResetValues();
				}
			}

			foreach (Decoration d in walls)
			{
				if (d != null)
				{
					d.ResetValues();
				}
			}

			foreach (Decoration d in ceilings)
			{
				if (d != null)
				{
					d.ResetValues();
				}
			}
		}

		public Decoration CreateDecoration(Sprite s)
		{
			Decoration d = new Decoration(s, "deco - " + s.name);
			return d;
		}

		public Decoration CreateDecoration(ref GameObject obj)
		{
			Decoration d = new Decoration(obj, "deco - " + obj.name);
			return d;
		}

		/// <summary>
		/// Moves d one place toward the front; an element already at the front, or not in the list,
		/// stays put. For [a, b, c] with d = c, index is 2, removal gives [a, b], and inserting at
		/// 1 gives [a, c, b].
		/// </summary>
		public void MoveLeft(ref List<Decoration> list, Decoration d)
		{
			//Get index of element we are moving
			var index = list.IndexOf(d);
		
			if (index > 0)
			{
				//move it
				list.Remove(d);
				list.Insert(index - 1, d);
			}
		}


		/// <summary>
		/// Moves d one place toward the back, leaving the last element where it is. For [a, b, c]
		/// with d = a, removal gives [b, c] and inserting at 1 gives [b, a, c].
		/// </summary>
		public void MoveRight(ref List<Decoration> list, Decoration d)
		{
			//Get index of element we are moving
			var index = list.IndexOf(d);
			if (index < (list.Count - 1))
			{
				//move it
				list.Remove(d);
				list.Insert(index + 1, d);
			}
		}
	}




}
