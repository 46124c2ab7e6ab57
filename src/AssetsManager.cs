using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;

/// <summary>
/// Loads art, Spine data and sounds out of the asset bundles and keeps each loaded bundle until
/// BundleUnloader. The bundles themselves are not in the sources: an asset is read through
/// Asset.Load at "bundle/asset" (a blank placeholder unless one is provided there) and takes the
/// asset's name. A load answers on the next frame, as a bundle load does, so callbacks never run
/// at once.
/// </summary>
public class AssetsManager : MVCElement
{
    public static AssetsManager instance;

    private Dictionary<string, Dictionary<string, UnityEngine.Object>> m_bundles = new Dictionary<string, Dictionary<string, UnityEngine.Object>>();
    private JSONObject m_bundlesVersion;

    void Awake()
    {
        if (!instance)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    /// <summary>
    /// Reads the bundle versions from the server ({bundle: version}).
    /// </summary>
    public void LoadBundlesVersion(Action loadedCB, Action<string> errorCB = null)
    {
        BundlesVersionDB.GetJson(json =>
        {
            if (!string.IsNullOrEmpty(json))
            {
                m_bundlesVersion = JSONObject.Create(json);
            }
            loadedCB();
        }, errorCB);
    }

    public void AssignPet(PetType petType, SkeletonAnimation skeleton, string initialSkinName, Action assignCB)
    {
        StartCoroutine(Co_Load(() =>
        {
            skeleton.SwitchPetDataAssetAndReset(LoadAsset<SkeletonDataAsset>("pets", petType.ToString()), initialSkinName, petType);
        }, assignCB));
    }

    public void AssignEmoji(PetType petType, SkeletonAnimation skeleton, string initialSkinName, Action assignCB)
    {
        StartCoroutine(Co_Load(() =>
        {
            skeleton.SwitchDataAssetAndReset(LoadAsset<SkeletonDataAsset>("emojis", petType.ToString()), initialSkinName);
        }, assignCB));
    }

    public void AssignChest(PetType petType, SkeletonAnimation skeleton, string initialSkinName, Action assignCB)
    {
        StartCoroutine(Co_Load(() =>
        {
            skeleton.SwitchDataAssetAndReset(LoadAsset<SkeletonDataAsset>("petchests", petType.ToString()), initialSkinName);
        }, assignCB));
    }

    public void AssignImage(Image image, string bundle, string assetName, Action assignCB)
    {
        StartCoroutine(Co_Load(() =>
        {
            image.sprite = LoadAsset<Sprite>(bundle, assetName);
        }, assignCB));
    }

    /// <summary>
    /// The prefab itself is handed over, not a copy: callers read and change its Island.
    /// </summary>
    public void AssignIsland(int islandNumber, Action<GameObject> islandCB)
    {
        StartCoroutine(Co_Load(() =>
        {
            islandCB(LoadAsset<GameObject>("islands", "island" + islandNumber));
        }, null));
    }

    public void AssignLocution(Action<SFXData> locutionCB)
    {
        StartCoroutine(Co_Load(() =>
        {
            locutionCB(LoadAsset<SFXData>("locutions", "locutions"));
        }, null));
    }

    public void GetSprites(string bundle, string[] assetNames, Action<List<Sprite>> spritesCB)
    {
        StartCoroutine(Co_Load(() =>
        {
            List<Sprite> sprites = new List<Sprite>();
            for (int i = 0; i < assetNames.Length; i++)
            {
                sprites.Add(LoadAsset<Sprite>(bundle, assetNames[i]));
            }
            spritesCB(sprites);
        }, null));
    }

    public IEnumerator GetAllSpritesFromBundle(string bundle, Action<Sprite[]> spritesCB)
    {
        yield return null;

        string[] assetNames = GetBundleSpriteNames(bundle);
        Sprite[] sprites = new Sprite[assetNames.Length];
        for (int i = 0; i < assetNames.Length; i++)
        {
            sprites[i] = LoadAsset<Sprite>(bundle, assetNames[i]);
        }
        spritesCB(sprites);
    }

    /// <summary>
    /// Pictures (feed, popups) are downloaded, not bundled. A failed download leaves the image as
    /// it was.
    /// </summary>
    public void AssignDownloadImage(Image image, string url)
    {
        StartCoroutine(Co_DownloadImage(image, url));
    }

    /// <summary>
    /// Drops the loaded bundles; assets already handed out stay in use.
    /// </summary>
    public void BundleUnloader()
    {
        m_bundles.Clear();
    }

    IEnumerator Co_Load(Action load, Action loadedCB)
    {
        yield return null;

        load();

        if (loadedCB != null)
            loadedCB();
    }

    IEnumerator Co_DownloadImage(Image image, string url)
    {
        WWW www = new WWW(url);
        yield return www;

        if (string.IsNullOrEmpty(www.error))
        {
            Texture2D tex = www.texture;
            image.sprite = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), Vector2.zero);
        }
        else
        {
            Debug.LogWarning(www.error);
        }
    }

    private T LoadAsset<T>(string bundle, string assetName) where T : UnityEngine.Object
    {
        Dictionary<string, UnityEngine.Object> assets;
        if (!m_bundles.TryGetValue(bundle, out assets))
        {
            Debug.Log("AssetsManager: loading bundle " + bundle + " version " + GetBundleVersion(bundle));
            assets = new Dictionary<string, UnityEngine.Object>();
            m_bundles.Add(bundle, assets);
        }

        UnityEngine.Object asset;
        if (!assets.TryGetValue(assetName, out asset))
        {
            asset = Asset.Load<T>(bundle + "/" + assetName);
            asset.name = assetName;
            assets.Add(assetName, asset);
        }
        return (T)asset;
    }

    private int GetBundleVersion(string bundle)
    {
        if (m_bundlesVersion != null && JMng._JMng.HasField(bundle, m_bundlesVersion))
        {
            return JMng._JMng.GetIntField(bundle, m_bundlesVersion);
        }
        return 0;
    }

    /// <summary>
    /// The bundles are not in the sources, so a bundle's sprites are the ones the game reads from
    /// it by name: the wheel art of "world&lt;N&gt;" (RouletteView.SetRouletteSpritePerWorld) and
    /// one picture per island of the game config's TotalIslands in "idleislands"
    /// (IdleScrollManager.PopulateScroll).
    /// </summary>
    private string[] GetBundleSpriteNames(string bundle)
    {
        if (bundle.StartsWith("world"))
        {
            return new string[] { "slice_a", "slice_b", "cashkingFrame" };
        }

        if (bundle == "idleislands")
        {
            string[] islands = new string[app.serverJsonManager.GetIntField("TotalIslands")];
            for (int i = 0; i < islands.Length; i++)
            {
                islands[i] = "island" + i + "CompleteIdle";
            }
            return islands;
        }

        return new string[0];
    }
}
