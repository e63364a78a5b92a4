/*
 * One unclaimed level-reward icon: SetData picks the icon for the reward kind and stores whether
 * claiming needs an ad, and SetCanReceive adds a spinning light and the claim marker.
 */
using DG.Tweening;
using UnityEngine;

public class StageReward : MonoBehaviour
{

    [SerializeField] GameObject _objred;
    [SerializeField] GameObject _objItem;
    [SerializeField] GameObject _objcolor;

    [SerializeField] GameObject _objLight;
    [SerializeField] GameObject _objRec;

    int _stageNum;

    public bool IsNeedVideo;
    public void SetData(int stage, StageRewardEnum srnum, bool isCanRec,bool video)
    {
        IsNeedVideo = video;
        _stageNum = stage;
        _objItem.SetActive(srnum == StageRewardEnum.Item);
        _objred.SetActive(srnum == StageRewardEnum.Red);
        // Relies on enum order: Hor and every value declared after it share the color icon.
        _objcolor.SetActive(srnum >= StageRewardEnum.Hor);
        if (isCanRec)
        {
            SetCanReceive();
        }
    }
    public void SetCanReceive()
    {
        _objLight.SetActive(true);
        Vector3 endVect = new Vector3(0, 0, 720);
        _objLight.transform.DORotate(endVect, 10, RotateMode.FastBeyond360).SetLoops(-1);
        _objRec.SetActive(true);
    }


    public void OnDisable()
    {
        // Stops the light's looping rotation when the icon is hidden.
        _objLight.transform.DOKill(false);
    }
}
