/*
 * A share form that places the player's invite QR code, nickname and avatar over one of two
 * switchable share pictures, and sends a screenshot of the _imgShare area to a WeChat scene. Init
 * builds the QR code and head image once and caches the camera and parent matrix that
 * CalcuAdViewRect uses for the capture area. Open sets PhoneUI.IsInWeb and Close clears it.
 * Without a WeChat OpenId, Open opens CashUI in bind mode and closes this form right away.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UIGF;
using UnityEngine.Networking;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class ShareUI : BaseUIForm
{
    [SerializeField]
    private GameObject _btnWX;
    [SerializeField]
    private GameObject _btnPYQ;
    [SerializeField]
    private Image _imgShare;
    [SerializeField]
    private Image _imgQRCode;
    [SerializeField]
    private Text _txtName;
    [SerializeField]
    private Image _imgHead;
    [SerializeField]
    private GameObject _ObjSp1;
    [SerializeField]
    private GameObject _ObjSp2;
    [SerializeField]
    private GameObject _btnLeft;
    [SerializeField]
    private GameObject _btnRight;
    /// <summary>
    /// True shows _ObjSp1, false shows _ObjSp2; both arrow buttons simply flip it.
    /// </summary>
    private bool _firstSpActive=true;
    private Matrix4x4 _matrix;
    private Camera _mainCamera;

    /// <summary>
    /// Pixel size of the QR texture, read only in Init, so later changes do not alter the existing
    /// sprite.
    /// </summary>
    public int QRCodeWidth = 200;      //宽度
    public int QRCodeHeight = 200;       //高度

    public override void Init()
    {
        base.Init();
        UGUIEventListener.Get(_btnWX).onClick = WXShareClick;
        UGUIEventListener.Get(_btnPYQ).onClick = PYQShareClick;

        UGUIEventListener.Get(_btnLeft).onClick = ChangeSharePictureClick;
        UGUIEventListener.Get(_btnRight).onClick = ChangeSharePictureClick;

        _mainCamera = Camera.main;
        // Cached once here and used by every capture, so the capture area follows the parent's
        // placement at Init.
        _matrix = _imgShare.transform.parent.localToWorldMatrix;

        if (!string.IsNullOrEmpty(UserInfoModel.Instance.InviteUrl))
        {
            Sprite qrCodeSpr = MiscUtils.TextureToSprite(MiscUtils.EncodeString2QRCode(
                UserInfoModel.Instance.InviteUrl, QRCodeWidth, QRCodeHeight));
            _imgQRCode.sprite = qrCodeSpr;
        }
        _txtName.text = UserInfoModel.Instance.WxNick;

        // The head sprite is cached on UserInfoModel by SetHeadImage, so the avatar is downloaded
        // only while no cached sprite exists.
        if (UserInfoModel.Instance.HeadSpr == null)
        {
            StartCoroutine(Utils.NetworkUtils.DownloadImage(UserInfoModel.Instance.WxAvtar,SetHeadImage));
        }
        else
        {
            _imgHead.sprite = UserInfoModel.Instance.HeadSpr;
        }
    }

    public override void Open()
    {
        base.Open();
        PhoneUI.IsInWeb = true;
        if (string.IsNullOrEmpty(UserInfoModel.Instance.WxOpenId))
        {
            UIManager.Instance.OpenUiForm<CashUI>().IsBindWx = true;
            Close();
        }
    }

    private void ChangeSharePictureClick(GameObject go)
    {
        _firstSpActive = !_firstSpActive;
        _ObjSp1.SetActive(_firstSpActive);
        _ObjSp2.SetActive(!_firstSpActive);
    }

    private void SetHeadImage(Sprite spr)
    {
        if (spr != null)
        {
            _imgHead.sprite = spr;
            UserInfoModel.Instance.HeadSpr = spr;
        }
    }

    private void SetShareImage(Sprite spr)
    {
        if (spr!=null)
        {
            _imgShare.sprite = spr;
        }
    }


    private void WXShareClick(GameObject go)
    {
        StartCoroutine(Share(2));
    }

    private void PYQShareClick(GameObject go)
    {
        StartCoroutine(Share(1));
    }

    /// <summary>
    /// Waits 0.5 seconds, then captures the next frame inside the _imgShare area; type 1 shares to
    /// FriendRound, type 2 to Friend, and any other value shares nothing. The capture rect is
    /// computed when the call is made, before the capture frame.
    /// </summary>
    private IEnumerator Share(int type)
    {
        yield return WaitforUtils.WaitForSeconds(0.5f);
        ShareManager.shareComponent = "1";
        UIUtils.PrintScreenNextFrame(delegate (Texture2D texture2d) {
            switch (type)
            {
                case 1:
                    ShareManager.Instance.WechatShareImage(ShareManager.WechatShareScene.FriendRound, texture2d);
                    break;
                case 2:
                    ShareManager.Instance.WechatShareImage(ShareManager.WechatShareScene.Friend, texture2d);
                    break;
            }
        }, CalcuAdViewRect(_imgShare.rectTransform));
    }

    /// <summary>
    /// Returns a screen rect with a bottom-left origin as x, y, width and height; for example,
    /// screen corners (100, 300) and (600, 900) give Rect(100, 300, 500, 600).
    /// </summary>
    public Rect CalcuAdViewRect(RectTransform trans)
    {
        Vector2 min = new Vector2(trans.localPosition.x
            - trans.rect.width / 2, trans.localPosition.y - trans.rect.height * 0.5f);
        Vector2 max = new Vector2(trans.localPosition.x
            + trans.rect.width / 2, trans.localPosition.y + trans.rect.height / 2);
        min = _mainCamera.WorldToScreenPoint(_matrix.MultiplyPoint(min));
        max = _mainCamera.WorldToScreenPoint(_matrix.MultiplyPoint(max));
        return new Rect
            ((int)min.x, (min.y), (int)max.x - min.x, max.y - min.y);
    }

    public override void Close()
    {
        base.Close();
        // Clears the flag that Open set, whichever way the form is closed.
        PhoneUI.IsInWeb = false;
    }


}
