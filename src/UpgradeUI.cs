/*
 * Shows an app-update prompt. Open binds the button handlers, and SetProperties fills in the URLs,
 * note text, version and continuation callback. The player can download and install a new APK with
 * a progress bar, open the official page, or cancel. In force mode cancelling quits the app;
 * otherwise the form closes and the stored callback continues the normal run. An optional timer
 * quits the app regardless of what the player does.
 */
using System.Collections;
using System.Collections.Generic;
using UIGF;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class UpgradeUI : BaseUIForm
{
    [SerializeField]
    private Image _imgProgress;
    [SerializeField]
    private GameObject _btnExit;
    [SerializeField]
    private Text _txtNotice;
    [SerializeField]
    private GameObject _objProgress;
    [SerializeField]
    private GameObject _btnUpdate;
    [SerializeField]
    private GameObject _btnCancel;
    [SerializeField]
    GameObject _btnSkip;


    private string _officialUrl;

    private string DownloadUrl;

    private System.Action _consumeRunAction;

    private string serverVersion;

    private bool _isForce;

    private bool IsInUpdate;

    public override void Open()
    {
        base.Open();
        BindListener();
    }

    private void BindListener()
    {
        UGUIEventListener.Get(_btnUpdate).onClick = UpdateClick;
        UGUIEventListener.Get(_btnCancel).onClick = CancelClick;
        UGUIEventListener.Get(_btnSkip).onClick = SkipClick;
    }

    public void SetProperties(bool isForce, string url, string note, System.Action callback, string version, string officialNet, bool isAutoExit = false)
    {

        _officialUrl = officialNet;
        DownloadUrl = url;
        _consumeRunAction = callback;
        this._isForce = isForce;
        // Force mode swaps the cancel button for the exit button and, below, moves the update
        // button to x 0 within its parent.
        this._btnExit.gameObject.SetActive(isForce);
        this._btnCancel.gameObject.SetActive(!isForce);
        this._txtNotice.text = note;
        serverVersion = version;

        // The coroutine quits the app once WaitforUtils.WaitForSeconds(300) completes, whatever
        // state the prompt is in.
        if (isAutoExit)
            StartCoroutine(AutoExit());

        if (isForce)
        {
            Vector3 pos = _btnUpdate.transform.localPosition;
            pos.x = 0;
            _btnUpdate.transform.localPosition = pos;
        }
        
        // Rebuilds the notice layout immediately so its size fits the new note text right away.
        LayoutRebuilder.ForceRebuildLayoutImmediate(_txtNotice.rectTransform);
       
    }

    IEnumerator AutoExit()
    {
        yield return WaitforUtils.WaitForSeconds(300);
        Application.Quit();
    }

    void SkipClick(GameObject go)
    {
        UnityEngine.Application.OpenURL(this._officialUrl);
    }

    /// <summary>
    /// 更新按钮点击
    /// </summary>
    /// <param name="go"></param>
    void UpdateClick(GameObject go)
    {
        // Guards against starting a second download while one runs; the flag is cleared only in
        // the download's completion callback.
        if (IsInUpdate)
            return;

        this.IsInUpdate = true;
        this._objProgress.SetActive(true);
        DownloadAPK("20");
    }

    /// <summary>
    /// 取消按钮
    /// </summary>
    /// <param name="go"></param>
    void CancelClick(GameObject go)
    {
        if (_isForce)
        {
            Application.Quit();
            return;
        }
        Close();
        _consumeRunAction?.Invoke();
    }

    /// <summary>
    /// 下载APK
    /// </summary>
    /// <param name="size"></param>
    private void DownloadAPK(string size)
    {
        // Appending the current timestamp gives each download its own file name inside
        // APKFolderPath.
        var apkName = "开心趣消除" + DateUtils.GetCurTimeStamp() + ".apk";
        apkName = apkName.ToLower();
        // Length is the expected size in bytes taken from a megabyte string: 20 gives 20 × 1024 ×
        // 1024 = 20971520.
        var info = new DownloadManager.BundleInfo
        {
            Url = DownloadUrl,
            Path = ConstantUtils.APKFolderPath + apkName,
            Length = (long)(double.Parse(size) * 1024.0 * 1024.0)
        };
        var describe = "正在下载安装包...";
        DownloadManager.Instance.DownloadFileUseThread(info, progress =>
        {
            RefreshUpdateProgress(describe, progress, info.Length);
        }, () =>
        {
            // On completion the flag clears, and the saved file's path goes to the SDK manager for
            // installation.
            IsInUpdate = false;
            ThirdPartySdkManager.Instance.InstallAPP(ConstantUtils.APKFolderPath + apkName);
        });
    }

    /// <summary>
    /// 刷新更新进度
    /// </summary>
    /// <param name="describe"></param>
    /// <param name="progress"></param>
    /// <param name="fileAllLength"></param>
    private void RefreshUpdateProgress(string describe, float progress, long fileAllLength = 0)
    {
        // fillAmount is clamped to 0–1, so progress is read as a fraction of the download.
        this._imgProgress.fillAmount = progress;
    }
}

public class test:MonoBehaviour
{
    /// <summary>
    /// Public, so Unity serializes it and it can be assigned in the Inspector.
    /// </summary>
    public CustomImage ci;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
