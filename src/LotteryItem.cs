/*
 * List entry that stores an id and sets its name label at once, then, when a URL is given,
 * downloads the image and shows it at its native size.
 */
using UnityEngine;
using UnityEngine.UI;

public class LotteryItem : MonoBehaviour
{
    [SerializeField] private Image _imgMain;
    [SerializeField] private Text _txtName;

    public int id;
    public void SetData(string url, string name, int id)
    {
        this.id = id;
        if (!string.IsNullOrEmpty(url))
        {
            StartCoroutine(Utils.NetworkUtils.DownloadImage(url, s =>
            {
                // The sprite is set only when the download produced one; otherwise the current
                // image stays.
                if (s)
                {
                    _imgMain.sprite = s;
                    _imgMain.SetNativeSize();
                }
            }));
        }
        _txtName.text = name;
    }
}
