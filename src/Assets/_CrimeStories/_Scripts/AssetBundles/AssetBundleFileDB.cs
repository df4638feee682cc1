/*
 * Stores asset bundles as plain files under a root folder, each at SavePath combined with its
 * BundleInfo.Path, inside BundleInfo.Directory. Save writes the bytes from a stream or an array,
 * Exist and Delete check or remove the file, and Load opens it asynchronously as an AssetBundle.
 * Load and Save are coroutines that report through callbacks, so a caller has to run them, for
 * example with StartCoroutine.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;

namespace Assets._CrimeStories._Scripts.AssetBundles
{
    internal class AssetBundleFileDB : AssetBundleDB
    {
        /// <summary>
        /// Creates the root folder up front, so later Save calls only need to add the bundle's
        /// subfolder.
        /// </summary>
        public AssetBundleFileDB(string savePath)
        {
            SavePath = savePath;
            if(!Directory.Exists(savePath))
            {
                Directory.CreateDirectory(savePath);
            }
        }

        private string SavePath { get; set; }

        public bool Exist(BundleInfo bundleInfo)
        {
            string path = Path.Combine(SavePath, bundleInfo.Path);
            return File.Exists(path);
        }
        
        public virtual IEnumerator Load(BundleInfo bundleInfo, Action<AssetBundle> onSuccess, Action<Exception> onFail)
        {
            string path = Path.Combine(SavePath, bundleInfo.Directory);
            // A missing folder or file is reported to onFail, and the coroutine ends without
            // calling onSuccess.
            if(!Directory.Exists(path))
            {
	            onFail(new FileNotFoundException(path));
	            yield break;
            }

            path = Path.Combine(SavePath, bundleInfo.Path);
            if (!File.Exists(path))
            {
	            onFail(new FileNotFoundException(path));
	            yield break;
            }
            // Opened with the bundle's Crc, so Unity rejects a file whose content does not match
            // it.
            AssetBundleCreateRequest createRequest = AssetBundle.LoadFromFileAsync(path, bundleInfo.Crc);
            yield return createRequest;
            onSuccess(createRequest.assetBundle);
        }
        
		public virtual IEnumerator Save(BundleInfo bundleInfo, Stream assetBundle, Action onSave, uint buffLength = 1024 * 1024)
        {
            string path = Path.Combine(SavePath, bundleInfo.Directory);
            if(!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            path = Path.Combine(SavePath, bundleInfo.Path);
            // Rewinding first means the whole stream is copied even after an earlier read; the
            // stream must support seeking.
            assetBundle.Seek(0, SeekOrigin.Begin);

            // FileMode.Create replaces any existing file; the copy goes in chunks of buffLength
            // bytes, 1 MiB by default, so a 2.5 MiB bundle takes three reads.
            using (FileStream stream = File.Open(path, FileMode.Create))
            {
	            Byte[] buffer = new Byte[buffLength];
                int len = 0;
                while((len = assetBundle.Read(buffer, 0, buffer.Length)) > 0)
                {
                    stream.Write(buffer, 0, len);
                }
            }
            // The file is already written when this yield is reached; onSave runs one frame later.
            yield return null;
            onSave();
        }

        public virtual IEnumerator Load(Stream assetBundle , Action<AssetBundle> onSuccess, uint crc = 0)
        {
            AssetBundleCreateRequest createRequest = AssetBundle.LoadFromStreamAsync(assetBundle, crc);
            yield return createRequest;
            onSuccess(createRequest.assetBundle);
        }


        public virtual void Delete(BundleInfo bundleInfo)
        {
            string path = Path.Combine(SavePath, bundleInfo.Path);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        public IEnumerator Save(BundleInfo bundleInfo, byte[] assetBundle,  Action onSave)
        {
            string path = Path.Combine(SavePath, bundleInfo.Directory);
            if(!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            path = Path.Combine(SavePath, bundleInfo.Path);

            using (FileStream stream = File.Open(path, FileMode.Create))
            {
                stream.Write(assetBundle, 0, assetBundle.Length);

            }
            yield return null;
            onSave();
        }
    }
}
