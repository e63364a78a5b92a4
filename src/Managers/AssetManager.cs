/*
 * Loads a JSON index of Addressables addresses, then loads every listed asset into one cache per
 * kind and serves lookups from those caches. Init starts the index load; once it succeeds, five
 * loaders start together, one per index section (UI, Config, CommonRes, Audio, CommonText), each
 * with its own completion counter. Every loader fires ResourcesInitCompleted when its own list
 * finishes, or at once if the list is empty, so a listener is called five times after a successful
 * index load. The ByPath lookups return null until the matching asset's load has completed.
 */
using Spine.Unity;
using System.Collections.Generic;
using UGCFramework;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.AddressableAssets;
using System;
using LitJson;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.U2D;

namespace Managers
{
    public class AssetManager : MonoBehaviour
    {
        private static AssetManager _instance;
        /// <summary>
        /// Every cache is keyed by the file name alone, lowercased, with folder and extension cut
        /// off; the getters lowercase their argument to match.
        /// </summary>
        private Dictionary<string, GameObject> _cachedFormsDict = new Dictionary<string, GameObject>();
        private Dictionary<string, JsonData> _cachedConfigDict = new Dictionary<string, JsonData>();
        private Dictionary<string, GameObject> _cachedGameEntityDict = new Dictionary<string, GameObject>();
        private Dictionary<string, SpriteAtlas> _cachedSpriteDict = new Dictionary<string, SpriteAtlas>();
        private Dictionary<string, AudioClip> _cachedAudioDict = new Dictionary<string, AudioClip>();
        /// <summary>
        /// Holds a copy of each text, so the text asset's handle can be released once it is read.
        /// </summary>
        private Dictionary<string, string> _cachedText = new Dictionary<string, string>();
        /// <summary>
        /// Holds the parsed index; its UI, Config, CommonRes, Audio and CommonText arrays list the
        /// addresses each loader fetches.
        /// </summary>
        private JsonData _bundleInfoJson = new JsonData();
        public Action ResourcesInitCompleted;
        /// <summary>
        /// Unity's overloaded == treats a destroyed component as null, so the getter then builds a
        /// new holder object; the holder survives scene loads and is named after the type.
        /// </summary>
        public static AssetManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject();
                    DontDestroyOnLoad(go);

                    _instance = go.AddComponent<AssetManager>();
                    go.name = _instance.GetType().ToString();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Call once: a second call reloads every list, and Dictionary.Add throws on each name
        /// already cached.
        /// </summary>
        public void Init()
        {
            ApplicationController.Instance.BundleRootJsonConfig.LoadAssetAsync<TextAsset>().Completed += LoadBundleConfigCompleted;
        }



        /// <summary>
        /// If the index fails to load, nothing else is requested and ResourcesInitCompleted never
        /// fires.
        /// </summary>
        private void LoadBundleConfigCompleted(AsyncOperationHandle<TextAsset> op)
        {
            if (op.Status == AsyncOperationStatus.Succeeded)
            {
                Debug.Log(op.Result.ToString());
                _bundleInfoJson = JsonMapper.ToObject(op.Result.ToString());
                // The five loads are started back to back without waiting, so their completions,
                // and the event calls, can arrive in any order.
                LoadUIRes();

                LoadCommonConfig();
                LoadCommonSprite();
                LoadCommonAudio();
                LoadCommonText();
            }
        }

        private void LoadUIRes()
        {
            // With no entries the event fires here, and the loop below then registers nothing.
            JsonData _uiBundleJson = _bundleInfoJson["UI"];
            int _count = _uiBundleJson.Count;
            if (_count <= 0)
            {
                ResourcesInitCompleted?.Invoke();
            }
            foreach (JsonData adr in _uiBundleJson)
            {
                // _count is shared by every callback of this list, so the last load, failed or
                // not, brings it to zero.
                Addressables.LoadAssetAsync<GameObject>(adr.ToString()).Completed += gop =>
                 {
                     if (gop.Status == AsyncOperationStatus.Succeeded)
                     {
                         string name = adr.ToString();
                         // Example: "Assets/UI/ShopForm.prefab" becomes "shopform.prefab" here and
                         // "shopform" on the next line; with no '/', LastIndexOf gives -1 and
                         // nothing is cut.
                         name = name.Remove(0, name.LastIndexOf('/') + 1).ToLower();
                         // An address with no '.' makes LastIndexOf return -1, and Remove(-1)
                         // throws ArgumentOutOfRangeException.
                         name = name.Remove(name.LastIndexOf('.'));
                         // Two addresses with the same file name give the same key, and Add throws
                         // on the second.
                         // The handle is kept: releasing it would unload the cached prefab.
                         _cachedFormsDict.Add(name, gop.Result);
                     }
                     // A failed load still counts down, so the event can fire with entries
                     // missing; callers then see only a null lookup.
                     if (--_count <= 0)
                     {
                         Debug.Log("加载ui完毕");
                         ResourcesInitCompleted?.Invoke();
                     }
                 };
            }
        }

        /// <summary>
        /// Same naming and counting as LoadUIRes, but each text is parsed into JsonData and its
        /// handle released, since only the parsed copy is kept.
        /// </summary>
        private void LoadCommonConfig()
        {
            JsonData _configInfoJson = _bundleInfoJson["Config"];
            int _count = _configInfoJson.Count;
            if (_count <= 0)
            {
                ResourcesInitCompleted?.Invoke();
            }
            foreach (JsonData adr in _configInfoJson)
            {
                Addressables.LoadAssetAsync<TextAsset>(adr.ToString()).Completed += gop =>
                {
                    if (gop.Status == AsyncOperationStatus.Succeeded)
                    {
                        string name = adr.ToString();
                        name = name.Remove(0, name.LastIndexOf('/') + 1).ToLower();
                        name = name.Remove(name.LastIndexOf('.'));
                        // Malformed JSON makes JsonMapper throw here, before Add and Release, so
                        // that entry never counts down and this section's event call is not
                        // reached.
                        var json = JsonMapper.ToObject<JsonData>(gop.Result.text);
                        _cachedConfigDict.Add(name, json);
                        Addressables.Release(gop);
                    }
                    if (--_count <= 0)
                    {
                        Debug.Log("加载config完毕");
                        ResourcesInitCompleted?.Invoke();
                    }
                };
            }
        }
        /// <summary>
        /// Same naming and counting as LoadUIRes, for sprite atlases; the handle is kept too.
        /// </summary>
        private void LoadCommonSprite()
        {
            JsonData _commonJson = _bundleInfoJson["CommonRes"];
            int _count = _commonJson.Count;
            if (_count <= 0)
            {
                ResourcesInitCompleted?.Invoke();
            }
            foreach (JsonData adr in _commonJson)
            {
                Addressables.LoadAssetAsync<SpriteAtlas>(adr.ToString()).Completed += gop =>
                {
                    if (gop.Status == AsyncOperationStatus.Succeeded)
                    {
                        string name = adr.ToString();
                        name = name.Remove(0, name.LastIndexOf('/') + 1).ToLower();
                        name = name.Remove(name.LastIndexOf('.'));
                        _cachedSpriteDict.Add(name, gop.Result);
                    }
                    if (--_count <= 0)
                    {
                        Debug.Log("加载sprite完毕");
                        ResourcesInitCompleted?.Invoke();
                    }
                };
            }
        }
        /// <summary>
        /// Same naming and counting as LoadUIRes, for audio clips; the handle is kept too.
        /// </summary>
        private void LoadCommonAudio()
        {
            JsonData _commonJson = _bundleInfoJson["Audio"];
            int _count = _commonJson.Count;
            if (_count <= 0)
            {
                ResourcesInitCompleted?.Invoke();
            }
            foreach (JsonData adr in _commonJson)
            {
                Addressables.LoadAssetAsync<AudioClip>(adr.ToString()).Completed += gop =>
                {
                    if (gop.Status == AsyncOperationStatus.Succeeded)
                    {
                        string name = adr.ToString();
                        name = name.Remove(0, name.LastIndexOf('/') + 1).ToLower();
                        name = name.Remove(name.LastIndexOf('.'));
                        _cachedAudioDict.Add(name, gop.Result);
                    }
                    if (--_count <= 0)
                    {
                        Debug.Log("加载audio完毕");
                        ResourcesInitCompleted?.Invoke();
                    }
                };
            }
        }
        /// <summary>
        /// Same naming and counting as LoadUIRes; the string is copied out and the handle released.
        /// Unlike the other loaders, it logs nothing when done.
        /// </summary>
        private void LoadCommonText()
        {
            JsonData _commonJson = _bundleInfoJson["CommonText"];
            int _count = _commonJson.Count;
            if (_count <= 0)
            {
                ResourcesInitCompleted?.Invoke();
            }
            foreach (JsonData adr in _commonJson)
            {
                Addressables.LoadAssetAsync<TextAsset>(adr.ToString()).Completed += gop =>
                {
                    if (gop.Status == AsyncOperationStatus.Succeeded)
                    {
                        string name = adr.ToString();
                        name = name.Remove(0, name.LastIndexOf('/') + 1).ToLower();
                        name = name.Remove(name.LastIndexOf('.'));
                        _cachedText.Add(name, gop.Result.text);
                        Addressables.Release(gop);
                    }
                    if (--_count <= 0)
                    {
                        ResourcesInitCompleted?.Invoke();
                    }
                };
            }
        }


        /// <summary>
        /// The argument is the bare cached name in any case: "ShopForm" and "shopform" both find
        /// "shopform". Null means not loaded yet, failed, or never listed.
        /// </summary>
        public GameObject GetUiBundleByPath(string path)
        {
            path = path.ToLower();
            if (!_cachedFormsDict.ContainsKey(path))
            {
                return null;
            }
            return _cachedFormsDict[path];
        }

        /// <summary>
        /// Returns the cached JsonData object itself; edits made through it are seen by later
        /// callers until UpdateConfig replaces the entry.
        /// </summary>
        public JsonData GetCommonJsonByPath(string path)
        {
            path = path.ToLower();
            if (!_cachedConfigDict.ContainsKey(path))
            {
                return null;
            }
            return _cachedConfigDict[path];
        }

        public SpriteAtlas GetCommonSpriteByPath(string path)
        {
            path = path.ToLower();
            if (!_cachedSpriteDict.ContainsKey(path))
            {
                return null;
            }
            return _cachedSpriteDict[path];
        }

        /// <summary>
        /// Reads the atlas cached as "fish" with no key check, so before that atlas loads the
        /// indexer throws KeyNotFoundException; an unknown sprite name gives null from GetSprite.
        /// </summary>
        public Sprite GetFishByName(string name)
        {
            return _cachedSpriteDict["fish"].GetSprite(name);
        }

        public string GetCommonTextByPath(string path)
        {
            path = path.ToLower();
            if (!_cachedText.ContainsKey(path))
            {
                return null;
            }
            return _cachedText[path];
        }

        /// <summary>
        /// Only replaces a config that is already cached; an unknown name is ignored, so this
        /// cannot add configs. Invalid JSON throws before the entry is touched.
        /// </summary>
        public void UpdateConfig(string name, string json)
        {
            name = name.ToLower();
            if (_cachedConfigDict.ContainsKey(name))
            {
               var newJson= JsonMapper.ToObject(json);
                _cachedConfigDict[name] = newJson;
            }
        }
        /// <summary>
        /// Same unchecked indexing as GetFishByName, on the atlas cached as "icon".
        /// </summary>
        public Sprite GetShareThumb()
        {
            return _cachedSpriteDict["icon"].GetSprite("icon2");
        }

        /// <summary>
        /// Same lowercase lookup as the other ByPath getters, for audio clips.
        /// </summary>
        public AudioClip GetAudioByPath(string name)
        {
            name = name.ToLower();
            if (!_cachedAudioDict.ContainsKey(name))
            {
                return null;
            }
            return _cachedAudioDict[name];
        }
    }
}
