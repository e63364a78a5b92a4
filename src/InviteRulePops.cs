/*
 * Rule popup that shows a title and text, growing its first child from zero to full size over 0.3
 * seconds each time Open is called, and hiding itself when the close button is pressed.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class InviteRulePops : MonoBehaviour
{
    [SerializeField] private Text _txtTitle;
    [SerializeField] private Text _txtContent;

    [SerializeField] private GameObject _btnClose;

    void Start()
    {
        UGUIEventListener.Get(_btnClose, true, true).onClick = a => { gameObject.SetActive(false); };
    }

    public void Open(string title, string content)
    {
        transform.GetChild(0).localScale = Vector3.zero;
        gameObject.SetActive(true);
        transform.GetChild(0).DOScale(1, 0.3f);
        _txtTitle.text = title;
        _txtContent.text = content;
    }
}
