/*
 * Collects the decoration groups of a material, each wrapped in a GroupHolder that adds an enabled
 * flag and an editor fold state. Lookups compare the wrapped group, and Purge and
 * ResetAllGroupValues pass down to each group's own cleanup and reset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Tordavan
{
	public class DecorationMaterial : ScriptableObject
	{

		[System.Serializable]
		public class GroupHolder
		{
			public DecorationGroup group = null;
			public bool unfolded = true;
			public bool enabled = true;

			public GroupHolder(DecorationGroup g)
			{
				group = g;
			}

			/// <summary>
			/// True only when the holder is enabled, wraps a group, and that group is not disabled
			/// for everyone.
			/// </summary>
			public bool IsEnabledAndActiveForEveryone()
			{
				return enabled && (group != null) && !group.disabledForEveryone;
			}
		}


		[SerializeField]
		public List<GroupHolder> groupHolders = new List<GroupHolder>();

		void Reset()
		{

		}

		public void Purge()
		{
			// Decrementing i after RemoveAt keeps the loop on the element that shifted into the
			// removed slot, so adjacent empty holders are all dropped.
			for(int i = 0; i < groupHolders.Count; i++)
			{
				if (groupHolders[i] == null || groupHolders[i].group == null)
				{
					groupHolders.RemoveAt(i--);
				}
			}

			// After the removal pass, each remaining group purges its own decoration lists.
			foreach(GroupHolder groupHolder in groupHolders)
			{
				if(groupHolder.group != null)
				{
					groupHolder.group.Purge();
				}
			}
		}

		public void ResetAllGroupValues()
		{
			if (groupHolders != null)
			{
				foreach (GroupHolder gh in groupHolders)
				{
					if (gh != null && gh.group != null)
					{
						gh.group.ResetAllDecorationValues();
					}
				}
			}
		}

		/// <summary>
		/// Appends without checking for duplicates, so the same group can be held twice.
		/// </summary>
		public GroupHolder AddExistingGroup(DecorationGroup g)
		{

			var newGroup = new GroupHolder(g);
			groupHolders.Add(newGroup);


			return newGroup;
		}


		public bool ContainsDecorationGroup(DecorationGroup g)
		{
			if (g != null)
			{
				foreach (var gh in groupHolders)
				{
					if (gh != null)
					{
						if (gh.group != null && gh.group == g)
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		public bool ContainsEnabledDecorationGroup(DecorationGroup g)
		{
			if (g != null)
			{
				foreach (var gh in groupHolders)
				{
					if (gh != null)
					{
						if (gh.group != null && gh.enabled && gh.group == g)
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Removes only an enabled holder wrapping g, and only one: when several match, the last
		/// one found.
		/// </summary>
		public void RemoveDecorationGroup(DecorationGroup g)
		{
			GroupHolder toRemove = null;
			if (g != null)
			{
				foreach (var gh in groupHolders)
				{
					if (gh.group != null)
					{
						if (gh.enabled && g == gh.group)
						{
							toRemove = gh;
						}
					}
				}
			}

			if(toRemove != null)
			{
				groupHolders.Remove(toRemove);
			}
		}

		public bool ContainsHolderGroup(GroupHolder h)
		{
			return (h != null) && groupHolders.Contains(h);
		}
	}
}
