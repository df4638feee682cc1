/*
 * Keeps asset bundles as byte blobs keyed by BundleInfo.Path in a local database file named per
 * version, e.g. version "1.2" gives "assets_1.2.db". It offers the same save, load, exist and
 * delete calls as the file store, plus AllID and Delete by id for walking and pruning stored keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets._CrimeStories._Scripts.Google;
using Assets._CrimeStories._Scripts.LocalDataBase;
using UnityEngine;

namespace Assets._CrimeStories._Scripts.AssetBundles
{
	internal class AssetBundleSQLDB : LocalDB, AssetBundleDB
	{
		public AssetBundleSQLDB(string version) : base($"assets_{version}.db")
		{
			AddTable<byte[], DBTableBlob>();
		}

		public virtual void Delete(BundleInfo bundleInfo)
		{
			var blobTable = GetTable<byte[]>();
			blobTable.Remove(bundleInfo.Path);
		}

		public virtual bool Exist(BundleInfo bundleInfo)
		{
			var blobTable = GetTable<byte[]>();
			return blobTable.Contains(bundleInfo.Path);
		}

		public virtual IEnumerator Load(BundleInfo bundleInfo, Action<AssetBundle> onSuccess, Action<Exception> onFail)
		{
			// A missing key is reported through onFail, and onSuccess is not called.
			if (!Exist(bundleInfo))
			{
				onFail(new FileNotFoundException(bundleInfo.Path));
				yield break;
			}

			var blobTable = GetTable<byte[]>();
			byte[] data = blobTable.Get(bundleInfo.Path);

			// The whole blob is read from the table before Unity builds the bundle from memory.
			AssetBundleCreateRequest createRequest = AssetBundle.LoadFromMemoryAsync(data);
			yield return createRequest;
			onSuccess(createRequest.assetBundle);
		}

		public virtual IEnumerator Load(Stream assetBundle, Action<AssetBundle> onSuccess, uint crc = 0)
		{
			AssetBundleCreateRequest createRequest = AssetBundle.LoadFromStreamAsync(assetBundle, crc);
			yield return createRequest;
			onSuccess(createRequest.assetBundle);
		}

		public virtual IEnumerator Save(BundleInfo bundleInfo, Stream assetBundle, Action onSave, uint buffLength = 4096)
		{
			byte[] buffer = new byte[buffLength];
			List<byte> data = new List<byte>();

			assetBundle.Seek(0, SeekOrigin.Begin);

			int len = 0;

			// Only the len bytes actually read are appended, so a short last chunk adds no stale
			// buffer contents.
			while ((len = assetBundle.Read(buffer, 0, buffer.Length)) > 0)
				data.AddRange(buffer.Take(len));

			// The table Add happens one frame after the coroutine starts, and onSave follows it.
			yield return null;

			GetTable<byte[]>().Add(data.ToArray(), bundleInfo.Path);

			onSave();
		}

		public List<string> AllID()
		{
			return GetTable<byte[]>().AllID();
		}

		public void Delete(string id)
		{
			GetTable<byte[]>().Remove(id);
		}

		public IEnumerator Save(BundleInfo bundleInfo, byte[] assetBundle, Action onSave)
		{
			yield return null;
			GetTable<byte[]>().Add(assetBundle, bundleInfo.Path);
			onSave();
		}
	}
}
