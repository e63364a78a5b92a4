/*
 * Shows five tutorial overlays, each closed by a tap on itself. Steps 1 to 3 chain: closing step 1
 * opens step 2, closing step 2 opens step 3 and marks the main tutorial as done, and closing step
 * 3 opens the newcomer form unless the user has already claimed it. Steps 4 and 5 stand alone.
 */
using UIGF;
using UnityEngine;
using UnityEngine.UI;

public class MainTeach : MonoBehaviour
{
    [SerializeField]
    private GameObject _objTeach1;
    [SerializeField]
    private GameObject _objTeach2;
    [SerializeField]
    private GameObject _objTeach3;
    [SerializeField]
    private GameObject _objTeach5Step;
    [SerializeField]
    private GameObject _objTeachN;

    private void Awake()
    {
        UGUIEventListener.Get(_objTeach1).onClick = (a) => CloseTeach(1);
        UGUIEventListener.Get(_objTeach2).onClick = (a) => CloseTeach(2);
        UGUIEventListener.Get(_objTeach3).onClick = (a) => CloseTeach(3);
        // Overlays 4 and 5 are _objTeach5Step and _objTeachN, so the step numbers do not follow
        // the field names.
        UGUIEventListener.Get(_objTeach5Step).onClick = (a) => CloseTeach(4);
        UGUIEventListener.Get(_objTeachN).onClick = (a) => CloseTeach(5);
    }


    /// <summary>
    /// Numbers outside 1 to 5 show nothing.
    /// </summary>
    public void OpenTeach(int num)
    {
        if (num == 1)
        {
            _objTeach1.SetActive(true);
        }
        else if (num == 2)
        {
            _objTeach2.SetActive(true);
        }
        else if (num == 3)
        {
            _objTeach3.SetActive(true);
        }
        else if(num==4)
        {
            _objTeach5Step.SetActive(true);
        }else if(num==5){
            _objTeachN.SetActive(true);
        }
    }
    public void CloseTeach(int num)
    {
        if (num == 1)
        {
            _objTeach1.SetActive(false);
            OpenTeach(2);
        }
        else if (num == 2)
        {
            _objTeach2.SetActive(false);
            OpenTeach(3);
            // The tutorial is marked done when step 3 opens, before the player closes it.
            PlayDataManager.IsMainTeach = true;//标记教学流程已完成
        }
        else if (num == 3)
        {
             
            _objTeach3.SetActive(false);
            if(!UserInfoModel.Instance.IsGetNewer){
                Debug.LogError("open newer ui ");
                UIManager.Instance.OpenUiForm<NewerUI>();

            }
        }
        else if (num == 4)
        {
            _objTeach5Step.SetActive(false);
        }
        else
        {
            _objTeachN.SetActive(false);
        }
    }

}
