/*
 * Treats two BundleInfo values as equal when their names match ignoring case, hashing the lowered
 * name so equal names hash alike.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets._CrimeStories._Scripts.AssetBundles
{
	internal class BundleInfoComparer : IEqualityComparer<BundleInfo>
	{
		public bool Equals(BundleInfo x, BundleInfo y)
		{
			return x.Name.ToLower() == y.Name.ToLower();
		}

		public int GetHashCode(BundleInfo obj)
		{
			return obj.Name.ToLower().GetHashCode(); 
		}
	}
}
