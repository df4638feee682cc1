/*
 * Loads sprites, prefabs, audio, particles and localization out of asset bundles for the current
 * book. OnLoadBook fills a table that maps lowercased bundle names to versions. Most loaders build
 * a bundle name, check it against that table, wrap it in a BundleInfo and start the generic Load
 * coroutine. That coroutine takes the bundle from AssetBundleManager and loads the named asset
 * asynchronously into the caller's callback. A name missing from the table stops every running
 * load and returns the player to the shop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ResourceManager : ManagerBase, FlowManager.ILoadBook, Assets._CrimeStories._Scripts.Managers.ShopConfigManager.IDownloadConfigEnd
{
	public Assets._CrimeStories._Scripts.AssetBundles.LocalAsset UILight;

	public Assets._CrimeStories._Scripts.AssetBundles.LocalAsset UIDark;

	public BookComponent TEMPBookChI;

	public BookComponent TEMPBookChII;

	/// <summary>
	/// Fixed name parts are joined with actor or book IDs to form bundle and asset names, e.g.
	/// actor "det" with Dialog gives bundle "det_dialog".
	/// </summary>
	public static string Custom
	{
		get
		{
			return "custom";
		}
	}

	public static string Dialog
	{
		get
		{
			return "dialog";
		}
	}

	public static string Vars
	{
		get
		{
			return "vars";
		}
	}

	public static string Items
	{
		get
		{
			return "items";
		}
	}

	public static string Audio
	{
		get
		{
			return "audio";
		}
	}

	public static string Particle
	{
		get
		{
			return "particle";
		}
	}

	private string UnicBookID { get; set; }

	private string BookID { get; set; }

	private Assets._CrimeStories._Scripts.Model.Bundle UI { get; set; }

	private Assets._CrimeStories._Scripts.AssetBundles.BundleInfo Shop { get; set; }

	/// <summary>
	/// Maps lowercased bundle names to versions for the loaded book. OnLoadBook replaces it
	/// wholesale, and it is the only source of versions for the name-based loaders.
	/// </summary>
	private Dictionary<string, string> Assets = new Dictionary<string, string>();

	private List<Assets._CrimeStories._Scripts.AssetBundles.BundleInfo> SceneBundle = new List<Assets._CrimeStories._Scripts.AssetBundles.BundleInfo>();

	private List<Assets._CrimeStories._Scripts.AssetBundles.BundleInfo> SceneAnimBundle = new List<Assets._CrimeStories._Scripts.AssetBundles.BundleInfo>();

	private List<Assets._CrimeStories._Scripts.AssetBundles.BundleInfo> ParticleBundle = new List<Assets._CrimeStories._Scripts.AssetBundles.BundleInfo>();

	private List<Assets._CrimeStories._Scripts.AssetBundles.BundleInfo> AudioBundle = new List<Assets._CrimeStories._Scripts.AssetBundles.BundleInfo>();

	public static ResourceManager Instance { get; private set; }

	public override IEnumerator Init()
	{
		InitializationState.Value = EManagerInitState.Initialized;
		yield return null;
	}

	/// <summary>
	/// Synchronous: takes the sprite from the light or dark local atlas and hands it straight to
	/// the callback, with no coroutine.
	/// </summary>
	public void LoadUIMenu(string spriteName, bool isLight, Action<Sprite> onLoad)
	{
		onLoad(isLight ? UILight.atlas.GetSprite(spriteName) : UIDark.atlas.GetSprite(spriteName));
	}

	public void LoadBookFromAssets(Assets._CrimeStories._Scripts.AssetBundles.BundleInfo bundleInfo, Action<BookComponent> onLoad)
	{
		StartCoroutine(Load(bundleInfo.Name, bundleInfo, onLoad));
	}

	/// <summary>
	/// Uses the shop bundle info stored by OnDownloadConfigEnd, so the shop config must have been
	/// downloaded first.
	/// </summary>
	public void LoadShopImage(string name, Action<Sprite> onLoad)
	{
		LoadShopImage(name, Shop, onLoad);
	}

	public void LoadShopImage(string name, Assets._CrimeStories._Scripts.AssetBundles.BundleInfo bundleInfo, Action<Sprite> onLoad)
	{
		StartCoroutine(Load(name, bundleInfo, onLoad));
	}

	public void LoadScene(string sceneName, Action<Assets._CrimeStories._Scripts.AssetBundles.SceneBundle> onLoad)
	{
		// The lookup key is lowercased while the BundleInfo keeps the caller's spelling, so
		// "Intro" and "intro" find the same entry.
		if (CheckBundlesExist(sceneName.ToLower()))
		{
			LoadScene(new Assets._CrimeStories._Scripts.AssetBundles.BundleInfo
			{
				Name = sceneName,
				Version = Assets[sceneName.ToLower()],
				Type = global::Assets._CrimeStories._Scripts.AssetBundles.BundleType.Assets
			}, onLoad);
		}
	}

	public void LoadScene(Assets._CrimeStories._Scripts.AssetBundles.BundleInfo bundleInfo, Action<Assets._CrimeStories._Scripts.AssetBundles.SceneBundle> onLoad)
	{
		StartCoroutine(UnloadUnused(bundleInfo, SceneBundle));
		// The loaded asset is a GameObject; the callback receives its SceneBundle component.
		StartCoroutine(Load(bundleInfo.Name, bundleInfo, delegate(GameObject gameObject)
		{
			onLoad(gameObject.GetComponent<Assets._CrimeStories._Scripts.AssetBundles.SceneBundle>());
		}));
	}

	public void LoadParticle(string particleName, Action<ParticleSystem> onLoad)
	{
		if (CheckBundlesExist(particleName.ToLower()))
		{
			Assets._CrimeStories._Scripts.AssetBundles.BundleInfo bundleInfo = new Assets._CrimeStories._Scripts.AssetBundles.BundleInfo
			{
				Name = particleName,
				Version = Assets[particleName.ToLower()],
				Type = global::Assets._CrimeStories._Scripts.AssetBundles.BundleType.Assets
			};
			StartCoroutine(UnloadUnused(bundleInfo, ParticleBundle));
			StartCoroutine(Load(particleName, bundleInfo, delegate(GameObject particle)
			{
				onLoad(particle.GetComponent<ParticleSystem>());
			}));
		}
	}

	public void LoadAudio(string audioName, Action<AudioClip> onLoad)
	{
		if (CheckBundlesExist(audioName.ToLower()))
		{
			Assets._CrimeStories._Scripts.AssetBundles.BundleInfo bundleInfo = new Assets._CrimeStories._Scripts.AssetBundles.BundleInfo
			{
				Name = audioName,
				Version = Assets[audioName.ToLower()],
				Type = global::Assets._CrimeStories._Scripts.AssetBundles.BundleType.Assets
			};
			StartCoroutine(UnloadUnused(bundleInfo, AudioBundle));
			StartCoroutine(Load(audioName, bundleInfo, onLoad));
		}
	}

	public void LoadDialogImage(string actorID, string imageName, Action<Sprite> onLoad)
	{
		// Dialog images live in a per-actor bundle, e.g. actor "det" gives "det_dialog", and
		// imageName is the asset inside it.
		string bundleName = $"{actorID}_{Dialog}";
		if (CheckBundlesExist(bundleName.ToLower()))
		{
			StartCoroutine(Load(imageName, new Assets._CrimeStories._Scripts.AssetBundles.BundleInfo
			{
				Name = bundleName,
				Version = Assets[bundleName.ToLower()],
				Type = global::Assets._CrimeStories._Scripts.AssetBundles.BundleType.Assets
			}, onLoad));
		}
	}

	/// <summary>
	/// Loads from the actor's custom bundle. With customizatiom false the asset name gains the
	/// dialog suffix, e.g. "face" becomes "face_dialog".
	/// </summary>
	public void LoadCustomImage(string actorID, string imageName, int layer, Action<Sprite> onLoad, bool customizatiom = true)
	{
		string bundleName = $"{actorID}_{Custom}";
		if (!customizatiom)
		{
			imageName = $"{imageName}_{Dialog}";
		}
		if (CheckBundlesExist(bundleName.ToLower()))
		{
			StartCoroutine(Load(imageName, new Assets._CrimeStories._Scripts.AssetBundles.BundleInfo
			{
				Name = bundleName,
				Version = Assets[bundleName.ToLower()],
				Type = global::Assets._CrimeStories._Scripts.AssetBundles.BundleType.Assets
			}, onLoad));
		}
	}

	public void LoadCustomImage(string actorID, string imageName, PixelCrushers.DialogueSystem.Humor humor, Action<Sprite> onLoad)
	{
		string bundleName = $"{actorID}_{Custom}";
		// The humor value's enum name becomes the suffix, so "face" with a value named X loads
		// "face_X".
		imageName = $"{imageName}_{humor}";
		if (CheckBundlesExist(bundleName.ToLower()))
		{
			StartCoroutine(Load(imageName, new Assets._CrimeStories._Scripts.AssetBundles.BundleInfo
			{
				Name = bundleName,
				Version = Assets[bundleName.ToLower()],
				Type = global::Assets._CrimeStories._Scripts.AssetBundles.BundleType.Assets
			}, onLoad));
		}
	}

	/// <summary>
	/// Takes bundle name and version directly instead of from the book table, so it skips
	/// CheckBundlesExist and does not depend on OnLoadBook.
	/// </summary>
	public void LoadUIElements(string name, string bundleName, string version, Action<Sprite> onLoad)
	{
		StartCoroutine(Load(name, new Assets._CrimeStories._Scripts.AssetBundles.BundleInfo
		{
			Name = bundleName,
			Version = version,
			Type = global::Assets._CrimeStories._Scripts.AssetBundles.BundleType.UI
		}, onLoad));
	}

	public void LoadUIElements(string name, Action<Sprite> onLoad)
	{
		StartCoroutine(Load(name, new Assets._CrimeStories._Scripts.AssetBundles.BundleInfo(UI, global::Assets._CrimeStories._Scripts.AssetBundles.BundleType.UI), onLoad));
	}

	/// <summary>
	/// The bundle name is built from the Items prefix and the BookID set by OnLoadBook, e.g. BookID
	/// "B7" gives "items_B7", looked up as "items_b7".
	/// </summary>
	public void LoadItemImage(string projectID, string imageName, Action<Sprite> onLoad)
	{
		string bundleName = $"{Items}_{BookID}";
		if (CheckBundlesExist(bundleName.ToLower()))
		{
			StartCoroutine(Load(imageName, new Assets._CrimeStories._Scripts.AssetBundles.BundleInfo
			{
				Name = bundleName,
				Version = Assets[bundleName.ToLower()],
				Type = global::Assets._CrimeStories._Scripts.AssetBundles.BundleType.Assets
			}, onLoad));
		}
	}

	public void LoadItemImage(string imageName, Action<Sprite> onLoad)
	{
		LoadItemImage(UnicBookID, imageName, onLoad);
	}

	/// <summary>
	/// Forwards the current BookID, so it only finds bundles for the book most recently passed to
	/// OnLoadBook.
	/// </summary>
	public void LoadVarImage(string imageName, Action<Sprite> onLoad)
	{
		LoadVarImage(BookID, imageName, onLoad);
	}

	public void LoadVarImage(string bookID, string imageName, Action<Sprite> onLoad)
	{
		string bundleName = $"{Vars}_{bookID}";
		if (CheckBundlesExist(bundleName.ToLower()))
		{
			StartCoroutine(Load(imageName, new Assets._CrimeStories._Scripts.AssetBundles.BundleInfo
			{
				Name = bundleName,
				Version = Assets[bundleName.ToLower()],
				Type = global::Assets._CrimeStories._Scripts.AssetBundles.BundleType.Assets
			}, onLoad));
		}
	}

	public void LoadPromoArtImage(Assets._CrimeStories._Scripts.Model.Bundle bundle, string imageName, Action<Sprite> onLoad)
	{
		StartCoroutine(Load(imageName, new Assets._CrimeStories._Scripts.AssetBundles.BundleInfo(bundle, global::Assets._CrimeStories._Scripts.AssetBundles.BundleType.PromoArt), onLoad));
	}

	public void LoadLocalization(Assets._CrimeStories._Scripts.AssetBundles.BundleInfo bundleInfo, Action<Assets._CrimeStories._Scripts.Localizations.Localization> onLoad)
	{
		StartCoroutine(Load(bundleInfo.Name, bundleInfo, onLoad));
	}

	/// <summary>
	/// AssetBundleManager must already hold the bundle. The asset is loaded asynchronously and cast
	/// with as, so a missing asset or one of another type reaches the callback as null. A missing
	/// bundle throws inside the coroutine, which ends it without calling the callback.
	/// </summary>
	private IEnumerator Load<T>(string name, Assets._CrimeStories._Scripts.AssetBundles.BundleInfo bundleInfo, Action<T> onLoad) where T : UnityEngine.Object
	{
		AssetBundle bundle = global::Assets._CrimeStories._Scripts.Managers.AssetBundleManager.GetAssetBundle(bundleInfo);
		if (bundle)
		{
			AssetBundleRequest bundleRequest = bundle.LoadAssetAsync<T>(name);
			yield return bundleRequest;
			onLoad(bundleRequest.asset as T);
			yield break;
		}
		throw new Exception("Bundle not loaded: " + bundleInfo.Path);
	}

	/// <summary>
	/// On a miss, OnException stops every coroutine on this manager, including other loads in
	/// flight, and returns to the shop; callers then skip their own load.
	/// </summary>
	private bool CheckBundlesExist(string name)
	{
		string value;
		if (Assets.TryGetValue(name, out value))
		{
			return true;
		}
		OnException(name);
		return false;
	}

	private void OnException(string assetName)
	{
		StopAllCoroutines();
		Debug.LogError($"Bundle ({assetName}) not exist on the server but you want to access it from articy.");
		FlowManager.Instance.BackToShopAction();
	}

	/// <summary>
	/// Instance is set before base.Awake runs, so code reached from it can already use the static
	/// property.
	/// </summary>
	protected override void Awake()
	{
		Instance = this;
		base.Awake();
	}

	private IEnumerator UnloadUnused(Assets._CrimeStories._Scripts.AssetBundles.BundleInfo newBundle, List<Assets._CrimeStories._Scripts.AssetBundles.BundleInfo> unused)
	{
		yield break;
	}

	/// <summary>
	/// Clears the table rather than merging, so names from the previous book stop resolving.
	/// Dictionary.Add throws if two bundles share a name ignoring case.
	/// </summary>
	public void OnLoadBook(string unicID, string bookID, List<Assets._CrimeStories._Scripts.Model.Bundle> assets, Assets._CrimeStories._Scripts.Model.Bundle ui)
	{
		UnicBookID = unicID;
		BookID = bookID;
		UI = ui;
		Assets.Clear();
		foreach (Assets._CrimeStories._Scripts.Model.Bundle asset in assets)
		{
			Assets.Add(asset.Name.ToLower(), asset.Version);
		}
	}

	public void OnDownloadConfigEnd(Assets._CrimeStories._Scripts.Model.ShopConfig shopConfig)
	{
		Shop = shopConfig.ShopBundleInfo();
	}
}
