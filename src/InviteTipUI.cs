/*
 * A form that shows a web page in a UniWebView and sets PhoneUI.IsInWeb while the page is open.
 * Open loads and shows the page, then registers a close scheme and two handlers. A message with
 * that scheme, or a close request from the view, runs Release. Release removes the scheme and
 * handlers, destroys the web view and closes the form, which clears the flag again.
 */
using UnityEngine;
using UIGF;

public class InviteTipUI : BaseUIForm
{
    [SerializeField] private UniWebView _webMain;

    public const string CloseSchema = "closeschema";
    public override void Init()
    {
        base.Init();
    }

    public override void Open()
    {
        base.Open();
        PhoneUI.IsInWeb = true;
        _webMain.Load(NetConstant.CS_InviteTips);
        _webMain.Show();
        _webMain.OnMessageReceived += this.ReceiveMessage;
        _webMain.AddUrlScheme(CloseSchema);
        // OnShouldClose expects a bool, and Release always returns true.
        _webMain.OnShouldClose += Release;
    }

    private void ReceiveMessage(UniWebView webView, UniWebViewMessage message)
    {
        if (webView != null)
        {
            // The scheme is compared without regard to case.
            if (message.Scheme.ToLower() == CloseSchema.ToLower())
            {
                Release(webView);
            }
        }
    }

    private bool Release(UniWebView web)
    {
        _webMain.RemoveUrlScheme(CloseSchema);
        _webMain.OnMessageReceived -= this.ReceiveMessage;
        _webMain.OnShouldClose -= Release;
        _webMain.CleanCache();
        Destroy(_webMain.gameObject);
        Destroy(_webMain);
        // The field is cleared after the view object is destroyed.
        _webMain = null;
        Close();
        return true;
    }

    public override void Close()
    {
        base.Close();
        PhoneUI.IsInWeb = false;
    }

}
