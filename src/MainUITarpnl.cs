/*
 * Shows the level's targets on a panel that drops in, stays three seconds, slides out and hides
 * itself. ShowTar fills the block and text slots in dictionary key order with one colour block
 * each, and puts the Xz target in the next free slot when one is given.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class MainUITarpnl : MonoBehaviour
{
    [SerializeField] private GameObject _objTar;
    [SerializeField] private List<Block> _lstTarBlk;
    [SerializeField] private List<Text> _lstTarTxt;

    [SerializeField] private GameObject _objXz;
    public void ShowTar(Dictionary<ColorType, int> dictTarNum, int curXzTarget)
    {
        // Every slot is hidden first, before the loop below fills the slots for this level.
        for (int j = 0; j < _lstTarBlk.Count; j++)
        {
            _lstTarBlk[j].gameObject.SetActive(false);
        }
        _objXz.SetActive(curXzTarget > 0);
        gameObject.SetActive(true);

        var seq = DOTween.Sequence();
        // Slides in over 0.3 s, stays 3 s, and slides up to 1250; the completion callback hides
        // the panel.
        seq.Append(_objTar.transform.DOLocalMoveY(0, 0.3f).SetEase(Ease.InQuad)).Append(_objTar.transform.DOLocalMoveY(1250, 0.3f).SetEase(Ease.InQuad).SetDelay(3)).onComplete = () =>
        {
            gameObject.SetActive(false);
        };
        int i = 0;
        // _lstTarBlk and _lstTarTxt are indexed together and must each hold at least one entry per
        // colour, plus one more when curXzTarget is above zero.
        foreach (ColorType c in dictTarNum.Keys)
        {
            var m = new BlockModel();
            m.BT = BlockType.Color;
            m.CT = c;
            _lstTarBlk[i].SetModel(m);
            _lstTarTxt[i].text = dictTarNum[c].ToString();
            i++;
        }
        if (curXzTarget > 0)
        {
            var m = new BlockModel();
            m.BT = BlockType.Xz;
            // i now equals the number of colours, so with two colours the Xz target goes into slot
            // 2.
            _lstTarBlk[i].SetModel(m);
            _lstTarTxt[i].text = curXzTarget.ToString();
        }
    }
}
