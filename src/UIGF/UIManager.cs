/*
 * Keeps at most one instance of each form type, keyed by the type's name, and opens, finds and
 * closes them on the main canvas. A form missing from the cache is made by cloning the prefab
 * AssetManager cached under the lowercased type name. The clone is renamed to the type name, which
 * is the key BaseUIForm passes back to RemoveForm on destroy. Init must run first so the canvas
 * transform is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
namespace UIGF
{
    public class UIManager : MonoBehaviour
    {
        private static UIManager _instance;
        private Canvas _mainCanvas;
        private Transform _mainCanvasTrans;
        private List<BaseUIForm> _cachedFormsList = new List<BaseUIForm>();

        private Dictionary<string, BaseUIForm> _cachedFormsDict = new Dictionary<string, BaseUIForm>();

        public void CloseAll()
        {
            // Keys are copied first because Close without an animation calls RemoveForm at once,
            // and changing the dictionary while enumerating it throws.
            List<string> _tempNameList = new List<string>();
            foreach (var item in _cachedFormsDict.Keys)
            {
                _tempNameList.Add(item);
            }
            for (int i = 0; i < _tempNameList.Count; i++)
            {
                _cachedFormsDict[_tempNameList[i]].CloseMode = UiCloseMode.Destroy;
                _cachedFormsDict[_tempNameList[i]].Close();
            }
            // Forms still shrinking are dropped from the cache here; their later RemoveForm then
            // finds nothing.
            _cachedFormsDict.Clear();
        }


        public static UIManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject();
                    DontDestroyOnLoad(go);

                    _instance = go.AddComponent<UIManager>();
                    go.name = _instance.GetType().ToString();
                }
                return _instance;
            }
        }

        public Transform MainCanvasTrans => _mainCanvasTrans;

        public void Init()
        {
            _mainCanvas = ApplicationController.Instance.MainCanvas;
            if (_mainCanvas != null)
            {
                _mainCanvasTrans = _mainCanvas.transform;
            }
            else
            {
                LogUtils.LogError("OpenUIForm MainCanvas isNull,");
            }
        }

        public BaseUIForm GetLastUI()
        {
            // Walks the canvas children from the top sibling down and returns the first active one
            // with a BaseUIForm, or null.
            for (int i = _mainCanvasTrans.childCount - 1; i >= 0; i--)
            {
                if (_mainCanvasTrans.GetChild(i).gameObject.activeSelf && _mainCanvasTrans.GetChild(i).GetComponent<BaseUIForm>() != null)
                {
                    return (_mainCanvasTrans.GetChild(i)).GetComponent<BaseUIForm>();
                }
            }
            return null;
        }



        public void CloseUiForm<T>() where T : BaseUIForm
        {
            BaseUIForm t = GetExistsUiForm<T>();
            // A live form keeps its entry: a hidden one is reused, and a destroyed one removes
            // itself through RemoveForm.
            if (t)
                t.Close();
            else
                _cachedFormsDict.Remove(typeof(T).Name);
        }

        public void RemoveForm(string name)
        {

            _cachedFormsDict.Remove(name);
        }

        public T OpenUiForm<T>() where T : BaseUIForm
        {
            // If no prefab is cached under the type name, form is null and Open throws
            // NullReferenceException.
            var form = GetUiForm<T>();
            form.Open();
            return (T)form;
        }


        public T GetExistsUiForm<T>() where T : BaseUIForm
        {
            // Never creates: returns the cached form, or null when the type has no entry.
            var form = GetUiForm<T>(false);
            return form?.GetComponent<T>();
        }


        private BaseUIForm CreateUiFormFromBundle<T>() where T : BaseUIForm
        {
            #region 资源路径

            string _uiFormName = typeof(T).Name;

            #endregion
            GameObject _cloneObjectFromBundle = Managers.AssetManager.Instance.GetUiBundleByPath(_uiFormName.ToLower());

            if (_cloneObjectFromBundle != null)
            {
                GameObject _nodeform = GameObject.Instantiate(_cloneObjectFromBundle, _mainCanvasTrans);
                // The name must equal the cache key so that BaseUIForm's
                // RemoveForm(gameObject.name) removes the right entry.
                _nodeform.name = _uiFormName;
                // The prefab must carry a T component; without one, render is null and Init
                // throws.
                BaseUIForm render = _nodeform.GetComponent<T>();
                render.Init();
                if (!_cachedFormsDict.ContainsKey(_uiFormName))
                {
                    _cachedFormsDict.Add(_uiFormName, render);
                }
                return render;
            }
            return null;
        }

        private BaseUIForm GetUiForm<T>(bool isDefaultCreate = true) where T : BaseUIForm
        {
            string uiFormName = typeof(T).Name;
            ///缓存字典里有 直接返回
            if (_cachedFormsDict.ContainsKey(uiFormName))
            {
                return _cachedFormsDict[uiFormName];
            }

            ///缓存字典没有 需要从Assetbundle中加载克隆体 并且把克隆体加入到缓存字典中 然后返回克隆的功能整体是加载卸载
            if (isDefaultCreate)
            {
                return CreateUiFormFromBundle<T>();
            }
            return null;
        }

        void Trash()
        {
            for (int i = 0; i < 10; i++)
            {
            }
        }

    }
}
