/*
 * Shows a loading spinner and a text tip on the main canvas through one lazily created,
 * scene-persistent instance. OpenLoading and OpenTips each build their UI on first use and reuse
 * it afterwards.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Profiling;

public class TipsManager : MonoBehaviour
{
    static TipsManager _instance;
    Tips _prefTips;
    Tips _tip;
    public static GameObject LoadingObj;
    public static TipsManager Instance
    {
        get
        {
            // The first access creates the host object, keeps it alive across scene loads and
            // loads the tip prefab through Init.
            if (_instance == null)
            {
                var tipmanager = new GameObject();
                DontDestroyOnLoad(tipmanager);
                _instance = tipmanager.AddComponent<TipsManager>();
                tipmanager.name = _instance.GetType().ToString();
                _instance.Init();
            }
            return _instance;
        }
    }

    void Init()
    {
        _prefTips = Resources.Load<Tips>("Tips");
    }

    public void CloseLoading()
    {
        if (LoadingObj != null)
        {
            LoadingObj.SetActive(false);
        }
    }

    static Tween _loadingT;
    public void OpenLoading()
    {
        // The spinner is built once under MainCanvas and then only shown or hidden.
        if (LoadingObj == null)
        {
            LoadingObj = Instantiate(Resources.Load<GameObject>("loading"), ApplicationController.Instance.MainCanvas.transform);
            LoadingObj.SetActive(false);
            _loadingT.SetAutoKill(false);
            // Spins the first child two full turns per second, looping forever.
            _loadingT = LoadingObj.transform.GetChild(0).DORotate(new Vector3(0, 0, -360 * 2), 1, RotateMode.FastBeyond360).SetLoops(-1);
        }

        // Moving it to last sibling draws it above the canvas's other children.
        LoadingObj.transform.SetAsLastSibling();
        LoadingObj.SetActive(true);
        _loadingT.Restart();
    }

    public void OpenTips(string tipsText)
    {
        // The single tip instance is reused, so later calls only replace its text.
        if (_tip == null)
        {
            _tip = Instantiate(_prefTips, ApplicationController.Instance.MainCanvas.transform);
        }

        _tip.SetTips(tipsText);
    }
}
