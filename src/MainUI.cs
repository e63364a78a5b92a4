/*
 * Runs the level screen of a tile-matching game: it builds a grid of Block objects from the
 * "stage" JSON, takes clicks, removes four-way connected groups of one colour or fires special
 * blocks, then drops blocks down each column and spawns new ones from the top. A click goes
 * through BlockClick, CheckClickCondition and BlockClickNumer, which removes cells through
 * EliminateBlock or EliminateAbilityEnum and then calls FillInBlank. FillInBlank animates the
 * falls with DropAnim and, after timed delays, collects Xz items, checks targets and steps, and
 * restarts the hint search. _isPreventClick is raised at the start of a click and lowered, in the
 * normal path, by CheckXz once the drop is under way. Pools of hidden blocks and effect objects,
 * built once in Init, serve as falling pieces, tile backs, freeze overlays and explosions. Props,
 * red envelopes, rewards and sign-in are handled alongside through HTTP requests and other UI
 * forms.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using LitJson;
using Managers;
using Spine.Unity;
using UIGF;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;
using Spine;
using Utils;

public class MainUI : BaseUIForm
{
    [SerializeField]
    private Block _pref;
    [SerializeField]
    private Transform _traCenter;
    [SerializeField]
    private RectTransform _traParent;
    [SerializeField]
    private RectTransform _traFreeze;
    [SerializeField]
    private RectTransform _traBack;
    [SerializeField]
    private GameObject _objPropUseBg;
    [SerializeField]
    private Image _imgPropUseBg;
    [SerializeField]
    private Text _txtTargetNumber;
    [SerializeField]
    private Text _txtScore;
    [SerializeField]
    private Text _txtScoreAnima;
    [SerializeField]
    private Text _txtStage;
    [SerializeField]
    private List<Block> _lstTarBlk;
    [SerializeField]
    private List<Text> _lstTarTxt;
    [SerializeField]
    private GameObject _btnVer;
    [SerializeField]
    private GameObject _btnHor;
    [SerializeField]
    private GameObject _btnBomb;
    [SerializeField]
    private GameObject _btnColorBomb;
    [SerializeField]
    private GameObject _btnRedEnlop;
    [SerializeField]
    private GameObject _prefRedEvlop;
    [SerializeField]
    private List<GameObject> _lstObjPropBtnSel;
    [SerializeField]
    private List<GameObject> _lstObjPropBtnAdd;
    [SerializeField]
    private List<Text> _lstPropCount;
    [SerializeField]
    private MainUITarpnl _tarPnl;
    [SerializeField]
    private MainUICongrPnl _congrPnl;
    [SerializeField]
    private ContinuePnl _continuePnl;
    [SerializeField]
    private PropBuyPnl _propBuyPnl;
    [SerializeField]
    private MainUIPad _uipad;
    [SerializeField]
    private MainTeach _teach;
    [SerializeField]
    private FudaiPnl _fdPnl;
    [SerializeField]
    private SkeletonGraphic _propAppearSke;
    [SerializeField]
    private List<SkeletonGraphic> _bombSke;
    [SerializeField]
    private List<SkeletonGraphic> _yhSke;
    [SerializeField]
    private List<SkeletonGraphic> _colorSke;
    [SerializeField]
    private List<SkeletonGraphic> _blockEfc;
    [SerializeField]
    private List<GameObject> _lstSeled;
    [SerializeField]
    private StagePnl _stagePnl;
    [SerializeField]
    private OnlineRewardPnl _onlinePnl;
    //Block方块的宽高间距
    private float _lSpaceX = 0;
    private float _lSpaceY = 0;
    /// <summary>
    /// Grid size in columns and rows, taken from _lstSize in LoadLevel; Clear still reads the
    /// previous level's values because it runs before they are reset.
    /// </summary>
    private int _horCount = 5;
    private int _verCount = 5;
    /// <summary>
    /// Cell size in local units: for a 600-wide parent and 6 columns each cell is 100 wide.
    /// </summary>
    private float _lWidth = 100;
    private float _lHeight = 100;
    /// <summary>
    /// Grid cells indexed [X][Y] with X from the cell's model; Y grows downward on screen, so the
    /// highest Y is the bottom row.
    /// </summary>
    private List<List<Block>> _lstBlocks = new List<List<Block>>();
    /// <summary>
    /// Maps a level's "grid" value to a square size: 0 gives 6×6, 4 gives 10×10; any other value is
    /// out of range.
    /// </summary>
    List<Vector2Int> _lstSize = new List<Vector2Int> { new Vector2Int(6, 6), new Vector2Int(7, 7), new Vector2Int(8, 8), new Vector2Int(9, 9), new Vector2Int(10, 10) };
    /// <summary>
    /// Pool of 400 hidden blocks that carry a block's model during its fall; IsInUsing marks taken
    /// entries.
    /// </summary>
    private List<Block> _lstAnima = new List<Block>();
    private List<Block> _lstFreeze = new List<Block>();
    private List<Block> _lstBack = new List<Block>();
    /// <summary>
    /// Distinct colours found in the level layout; colour bombs pick from it and new blocks spawn
    /// only in these colours.
    /// </summary>
    private List<ColorType> _lstColorRange = new List<ColorType>();
    /// <summary>
    /// Snapshot of _lstColorRange.Count taken by FillInBlank and used as the upper bound when
    /// DropAnim picks a spawn colour.
    /// </summary>
    private int _colorRangeCount;
    /// <summary>
    /// True while a click is being resolved; CheckClickCondition rejects clicks while it is set.
    /// </summary>
    private bool _isPreventClick = false;
    /// <summary>
    /// Seconds a block takes to fall; ConsumeLeftSteps lowers it to 0.1 during the end sequence and
    /// restores 0.3 afterwards.
    /// </summary>
    private float DropDelay = 0.3f;//下落
    /// <summary>
    /// Extra wait before the win and step check after a drop; 0.3 when Xz targets remain, else 0.2.
    /// </summary>
    private float LevelUpDelay = 0.2f;//等级改变延迟

    /// <summary>
    /// Moves left; each click that removes something costs one, and the game refuses clicks at
    /// zero.
    /// </summary>
    private int _curSteps;
    /// <summary>
    /// Xz items still to collect, counted from the layout and lowered by RefreshTar.
    /// </summary>
    private int _curXzTarget;
    /// <summary>
    /// Sum of all colour target counts for the level; Xz items are not part of it.
    /// </summary>
    public static int CurLevelTarget;
    private int _curScore;
    private bool _isInEnding;
    /// <summary>
    /// Successful clicks this level; drives when the red envelope appears and when the random
    /// reward may pop.
    /// </summary>
    private int _curOperationCount;
    /// <summary>
    /// Set once the envelope has been placed this level, so it is placed at most once per level.
    /// </summary>
    private bool IsAppearRed;
    /// <summary>
    /// Integral for the level as returned by the check request, readable by other forms.
    /// </summary>
    public static int CurLevelIntegral;
    public static int CurRndIntegral;
    /// <summary>
    /// Counts how often the continue panel has opened.
    /// </summary>
    private int _continueTimes;

    /// <summary>
    /// Colour targets left, only colours with a positive count in the stage data; RefreshTar lowers
    /// them and never below zero.
    /// </summary>
    Dictionary<ColorType, int> _dictTarNum = new Dictionary<ColorType, int>();

    /// <summary>
    /// Prop armed by the player; None means a click acts as a normal match.
    /// </summary>
    private ProperStat _curStat = ProperStat.None;
    /// <summary>
    /// Whether the random reward popup may still appear; set from the random integral callback and
    /// cleared when it pops.
    /// </summary>
    private bool _isRedPop = false;

    /// <summary>
    /// Four orthogonal neighbours used for colour group searches.
    /// </summary>
    private Vector2Int[] dirs = { new Vector2Int(0, 1), new Vector2Int(0, -1), new Vector2Int(-1, 0), new Vector2Int(1, 0) };
    /// <summary>
    /// Eight neighbours including diagonals, used for bomb blasts.
    /// </summary>
    private Vector2Int[] eightDirs = { new Vector2Int(0, 1), new Vector2Int(0, -1), new Vector2Int(-1, 0), new Vector2Int(1, 0), new Vector2Int(1, 1), new Vector2Int(1, -1), new Vector2Int(-1, 1), new Vector2Int(-1, -1) };
    /// <summary>
    /// Whether the opening tutorial has been shown; LoadLevel shows step 1 once and then sets it.
    /// </summary>
    public bool IsTeach;
    /// <summary>
    /// Cells removed by the current click; becomes the score popup (×10) and is reset at the end of
    /// BlockClickNumer.
    /// </summary>
    private int _curEliminate;
    private int _curEliminateColor;

    #region Init and Operations

    /// <summary>
    /// Walks every ProperStat below None and uses its integer value as the index into the three
    /// prop lists: a count of zero shows the add button and hides the counter. Every selection
    /// highlight is turned off, then RefreshPropStat puts back the one for the armed prop.
    /// </summary>
    void RefreshPropButton()
    {
        foreach (ProperStat s in Enum.GetValues(typeof(ProperStat)))
        {
            if (s < ProperStat.None)
            {
                int count = UserInfoModel.Instance.PropCount[s];
                int index = (int)s;
                _lstObjPropBtnAdd[index].SetActive(count == 0);
                _lstPropCount[index].gameObject.SetActive(count != 0);
                _lstPropCount[index].text = StringUtils.Format("x{0}", count);
                _lstObjPropBtnSel[index].gameObject.SetActive(false);
            }
        }
        RefreshPropStat();
    }

    /// <summary>
    /// Shows the dimmed cancel layer while a prop is armed, fading it from fully transparent to 0.6
    /// alpha over 0.1 seconds, and lights only the selection entry whose index equals the armed
    /// prop's value.
    /// </summary>
    void RefreshPropStat()
    {
        _objPropUseBg.SetActive(_curStat != ProperStat.None);
        if (_curStat != ProperStat.None)
        {
            _imgPropUseBg.color = new Color(0, 0, 0, 0);
            _imgPropUseBg.DOFade(0.6f, 0.1f);
        }

        int index = (int)_curStat;
        for (int i = 0; i < _lstObjPropBtnSel.Count; i++)
        {
            _lstObjPropBtnSel[i].gameObject.SetActive(i == index);
        }
    }

    /// <summary>
    /// Tapping the dim layer disarms the prop without spending it.
    /// </summary>
    void CancelPropUseClick(GameObject go)
    {
        _curStat = ProperStat.None;
        RefreshPropStat();
    }

    /// <summary>
    /// With stock the prop is armed for the next block click. Without stock the buy panel opens
    /// only when today's count is below the daily maximum and the stored PropTime timestamp has
    /// passed; otherwise a tip shows either the seconds left (PropTime minus now) or the daily
    /// limit.
    /// </summary>
    void ProperClick(ProperStat s)
    {
        ThirdPartySdkManager.Instance.UmengCollect(Anlytics.Click_props);
        if (UserInfoModel.Instance.PropCount[s] > 0)
        {
            _curStat = s;
            RefreshPropStat();
        }
        else
        {
            // The daily limit is checked before the cooldown, so at the limit the cooldown message
            // never shows.
            if ((UserInfoModel.Instance.PropGetToday < UserInfoModel.Instance.PropGetMax))
            {
                if (PlayDataManager.PropTime <= DateUtils.GetCurTimeStamp())
                {
                    _propBuyPnl.Open(s);
                }
                else
                {
                    TipsManager.Instance.OpenTips(StringUtils.Format("下次视频 {0}秒后可观看", PlayDataManager.PropTime - DateUtils.GetCurTimeStamp()));
                }
            }
            else
            {
                TipsManager.Instance.OpenTips("今日获取道具次数已达上限");
            }
            
        }
    }

    /// <summary>
    /// Tells the server one prop was spent; the type sent is the enum value plus one, so the prop
    /// with value 2 goes out as "3".
    /// </summary>
    void SendRequestUseProp(ProperStat s)
    {
        Dictionary<string, string> dict = new Dictionary<string, string>();
        dict.Add("uid", UserInfoModel.Instance.UserId);
        dict.Add("op", "dec");
        dict.Add("type", ((int)s + 1).ToString());
        NetworkUtils.SendHttpPostRequest(NetConstant.CS_Prop, NetworkUtils.GetParamSrc(dict), null, false);
    }

    void VerClick(GameObject go)
    {
        ProperClick(ProperStat.Ver);
    }

    void HorClick(GameObject go)
    {
        ProperClick(ProperStat.Hor);
    }

    void BombClick(GameObject go)
    {
        ProperClick(ProperStat.Bomb);
    }

    void ColorBombClick(GameObject go)
    {
        ProperClick(ProperStat.ColorBomb);
    }

    /// <summary>
    /// Order matters here: the block pools must exist before LoadLevel, which resizes them and
    /// takes tile backs from them. Level 1 starts at once and stamps the reward start time; any
    /// other level opens the stage panel first and waits for StartLevel.
    /// </summary>
    public override void Init()
    {
        base.Init();
        // Sign-in status is fetched first; SignIndexCallback decides whether the sign-in form
        // opens.
        NetworkUtils.SendHttpPostRequest(NetConstant.CS_SignIndex,NetworkUtils.GetParamSrc("uid",UserInfoModel.Instance.UserId), SignIndexCallback);
        UGUIEventListener.Get(_btnVer, true, true).onClick = VerClick;
        UGUIEventListener.Get(_btnHor, true, true).onClick = HorClick;
        UGUIEventListener.Get(_btnBomb, true, true).onClick = BombClick;
        UGUIEventListener.Get(_btnColorBomb, true, true).onClick = ColorBombClick;
        UGUIEventListener.Get(_objPropUseBg, true, true).onClick = CancelPropUseClick;
        UGUIEventListener.Get(_btnRedEnlop, true, true).onClick = RedEnlopClick;
        // Prop buttons redraw whenever the user model reports a prop change.
        UserInfoModel.Instance.RefreshProp+=new UserInfoModel.UserPropDel(RefreshPropButton);
        IsTeach= PlayDataManager.IsMainTeach;
        // Each target hit reported by GameManager reaches RefreshTar.
        GameManager.Instance.GtrDel += RefreshTar;

        AllocateTmp();
        if (UserInfoModel.Instance.UserCurLevel==1)
        {
            LoadLevel(UserInfoModel.Instance.UserCurLevel);
            StagePnl.RewardStartStamp = DateUtils.GetCurTimeStamp();
        }
        else
        {
            _stagePnl.Open(false);

        }
        _onlinePnl.SendRequestOnlineInfo();
        RefreshPropButton();
        _stagePnl.Initialize();
    }

    /// <summary>
    /// Complete handler for the prop-appear animation; it only hides the effect object.
    /// </summary>
    void HidePropAppear(TrackEntry entry)
    {
        _propAppearSke.gameObject.SetActive(false);
    }

    /// <summary>
    /// Called from outside (the stage panel flow) to load the current level and redraw prop
    /// buttons.
    /// </summary>
    public void StartLevel()
    {
        LoadLevel(UserInfoModel.Instance.UserCurLevel);
        RefreshPropButton();
    }


    /// <summary>
    /// The button is hidden at once so one envelope can't be claimed twice while the request is
    /// out.
    /// </summary>
    void RedEnlopClick(GameObject go)
    {
        _btnRedEnlop.gameObject.SetActive(false);
        NetworkUtils.SendHttpPostRequest(NetConstant.CS_GameRedEvlop, NetworkUtils.GetParamSrc("uid", UserInfoModel.Instance.UserId), RedEnlopCallback);
    }

    /// <summary>
    /// Callback from RedEpGetUI; only when it reports completion is the claim sent again with the
    /// stored rp_id, whose answer comes back to RedEnlopCallback.
    /// </summary>
    void DoubleRedEnlop(bool isCom)
    {
        if (isCom)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("uid", UserInfoModel.Instance.UserId);
            dict.Add("rp_id", _redEnlopId);
            NetworkUtils.SendHttpPostRequest(NetConstant.CS_GameRedEvlop, NetworkUtils.GetParamSrc(dict), RedEnlopCallback);
        }
    }
    /// <summary>
    /// rp_id from the last envelope answer; DoubleRedEnlop sends it back for the second claim.
    /// </summary>
    string _redEnlopId;
    /// <summary>
    /// A positive integral is always added to cash. With an rp_id the reward form opens and offers
    /// the doubling step; without one only a short tip is shown, which is the path the second,
    /// rp_id-less answer takes. Parse errors are logged and nothing is credited.
    /// </summary>
    void RedEnlopCallback(UnityWebRequest uwr)
    {
        string str = uwr.downloadHandler.text;
        try
        {
            JsonData dt = JsonMapper.ToObject(str);
            if (NetworkUtils.ValidateResponse(ref dt))
            {
                dt = dt["data"];
                int integ = dt.TryGetInt("integral", 0);
                _redEnlopId = dt.TryGetString("rp_id", "");
                if (integ > 0)
                {
                    if (!string.IsNullOrEmpty(_redEnlopId))
                    {
                        UserInfoModel.Instance.AddCash(integ);
                        UIManager.Instance.OpenUiForm<RedEpGetUI>().SetProp(integ, UserInfoModel.Instance.UserCash, false, DoubleRedEnlop);
                    }
                    else
                    {
                        TipsManager.Instance.OpenTips("获得翻倍奖励");
                        UserInfoModel.Instance.AddCash(integ);
                    }
                }
            }
        }
        catch (Exception e)
        {
            LogUtils.LogError(e.Message);
        }
    }

    /// <summary>
    /// Spends one of the user's remaining envelopes and parents the button to the chosen cell;
    /// SetAsLastSibling draws that cell above its neighbours so the button isn't hidden under them.
    /// IsWithRed lets DropAnim move the button along when the cell falls.
    /// </summary>
    private void AppearRedEnvlop(int x,int y)
    {
        if (UserInfoModel.Instance.LeftRedEvlopCount > 0)
        {
            UserInfoModel.Instance.LeftRedEvlopCount--;
            _lstBlocks[x][y].transform.SetAsLastSibling();
            _lstBlocks[x][y].IsWithRed = true;
            _btnRedEnlop.gameObject.SetActive(true);
            _btnRedEnlop.transform.SetParent(_lstBlocks[x][y].transform);
            _btnRedEnlop.transform.localPosition = Vector3.zero;
            _btnRedEnlop.GetComponent<SkeletonGraphic>().AnimationState.SetAnimation(0, "animation", true);
        }
    }
    #endregion
    /// <summary>
    /// On each open, pending fudai info is fetched, the privacy form appears until it has been
    /// accepted, and the task red point is refreshed.
    /// </summary>
    public override void Open()
    {
        base.Open();
        if (!string.IsNullOrEmpty(UserInfoModel.Instance.Fh_id))
        {
            GetFhcs();
        }
        if (!PlayDataManager.PopPrivacy)
        {
            UIManager.Instance.OpenUiForm<AgreeUI>();
        }
        if (UserInfoModel.Instance.redPointRefresh_task != null)
            UserInfoModel.Instance.redPointRefresh_task.Invoke(false);
    }
    /// <summary>
    /// Reads data.data.today into IsTodaySign. The sign-in form opens only when today isn't signed
    /// and the privacy prompt has already been shown; after a parse failure the earlier IsTodaySign
    /// value decides.
    /// </summary>
    void SignIndexCallback(UnityWebRequest uwr)
    {
        string str = uwr.downloadHandler.text;
        try
        {
            JsonData dt = JsonMapper.ToObject(str);
            if (NetworkUtils.ValidateResponse(ref dt))
            {
                dt = dt["data"]["data"];
                UserInfoModel.Instance.IsTodaySign = dt.TryGetBool("today");
            }
        }
        catch (Exception e)
        {
            LogUtils.LogError(e.Message);
        }
        if (!UserInfoModel.Instance.IsTodaySign&& PlayDataManager.PopPrivacy)
        {
            UIManager.Instance.OpenUiForm<SignUI>();
        }
    }

    /// <summary>
    /// Called once per removed target block. A colour target drops by one, stopping at zero; an Xz
    /// hit lowers _curXzTarget and writes into slot _dictTarNum.Count, the slot LoadLevel gave the
    /// Xz target after the colour ones. Every call adds 10 points.
    /// </summary>
    public void RefreshTar(ColorType ct, bool isxz)
    {
        if (_dictTarNum.ContainsKey(ct))
        {
            _dictTarNum[ct] = Mathf.Max(0, _dictTarNum[ct]-1);
        }

        if (isxz)
        {
            _curXzTarget -=1;
            _lstTarTxt[_dictTarNum.Count].text = _curXzTarget.ToString();
        }
        _curScore += 10;
        _txtScore.text = _curScore.ToString();
    }

    /// <summary>
    /// Creates _verCount empty column lists; LoadLevel then appends cells to list model.X in the
    /// order the stage data lists them.
    /// </summary>
    public void AllocateBlock()
    {
        for (int i = 0; i < _verCount; i++)
        {
            _lstBlocks.Add(new List<Block>());
        }
    }

    /// <summary>
    /// Hides target icons, destroys every grid cell and returns all tile backs to the pool. It
    /// iterates with the current counts, which still describe the level being cleared.
    /// </summary>
    void Clear()
    {
        for (int i = 0; i < _lstTarBlk.Count; i++)
        {
            _lstTarBlk[i].gameObject.SetActive(false);
        }
        if (_lstBlocks.Count>0)
        {
            for (int i = 0; i < _verCount; i++)
            {
                for (int j = 0; j < _horCount; j++)
                {
                    Destroy(_lstBlocks[i][j].gameObject);
                }
            }
            _lstBlocks.Clear();
        }
        ReturnBackBlock();
    }

    /// <summary>
    /// Grants five extra moves; handed to the continue panel as its continue action.
    /// </summary>
    void AddSteps()
    {
        _curSteps += 5;
        _txtTargetNumber.text = StringUtils.Format("{0}步", _curSteps);
    }

    /// <summary>
    /// Reports a failed level to analytics and reloads the same level.
    /// </summary>
    public void Restart()
    {
        ThirdPartySdkManager.Instance.FailLevel(StringUtils.Format("level{0}", UserInfoModel.Instance.UserCurLevel));
        LoadLevel(UserInfoModel.Instance.UserCurLevel);
    }

    public void GetFhcs()
    {
        _uipad.GetFhcs();
    }

    /// <summary>
    /// Builds 400 falling-block carriers, 400 tile backs and 30 freeze overlays, all inactive.
    /// ResizeAnimBlock indexes _lstBack with _lstAnima's index, so these two pools must stay the
    /// same length.
    /// </summary>
    private void AllocateTmp()
    {
        for (int i = 0; i < 400; i++)
        {
            Block tmp = Instantiate(_pref, _traParent);
            tmp.gameObject.name = "tmp";
            tmp.gameObject.SetActive(false);
            _lstAnima.Add(tmp);
            Block back = Instantiate(_pref, _traBack);
            back.gameObject.name = "back";
            back.gameObject.SetActive(false);
            _lstBack.Add(back);
        }
        for (int i = 0; i < 30; i++)
        {
            Block tmp = Instantiate(_pref, _traFreeze);
            tmp.gameObject.name = "tmp";
            tmp.gameObject.SetActive(false);
            _lstFreeze.Add(tmp);
        }
    }

    void ResizeAnimBlock(Vector2 size)
    {
        for (int i = 0; i < _lstAnima.Count; i++)
        {
            _lstAnima[i].transform.GetComponent<RectTransform>().sizeDelta = size;
            _lstBack[i].transform.GetComponent<RectTransform>().sizeDelta = size;
        }
        for (int i = 0; i < _lstFreeze.Count; i++)
        {
            _lstFreeze[i].transform.GetComponent<RectTransform>().sizeDelta = size;
        }
    }

    /// <summary>
    /// Reports the finish, then the congratulations panel calls OpenRedEnvlop, which starts the end
    /// sequence.
    /// </summary>
    void GameWin()
    {
        ThirdPartySdkManager.Instance.FinishLevel(StringUtils.Format("level{0}", UserInfoModel.Instance.UserCurLevel));
        _congrPnl.Open(OpenRedEnvlop);
    }

    /// <summary>
    /// End sequence: each leftover move turns a random cell into a special block, then every
    /// special block is fired until none is left, then the reward form opens. _isInEnding blocks
    /// player clicks and the prop spawn rule in BlockClickNumer for the whole run.
    /// </summary>
    IEnumerator ConsumeLeftSteps(bool isV)
    {
        Vector3 startPos = _txtTargetNumber.transform.position;
        _isInEnding = true;
        bool norestBlock = false;
        int rndy;
        int curTime;
        while (_curSteps > 0)
        {
            // Up to 30 random picks per move look for a cell whose Nice() is true; if all 30 fail
            // the remaining moves are dropped and the loop ends.
            curTime = 30;
            int rndx;
            do
            {
                rndx = UnityEngine.Random.Range(0, _horCount);
                rndy = UnityEngine.Random.Range(0, _verCount);
                curTime--;
                if (curTime <= 0)
                {
                    norestBlock = true;
                    _curSteps = 0;
                    _txtTargetNumber.text = StringUtils.Format("{0}步", Math.Max(0, _curSteps));
                    break;
                } 
            } while (!_lstBlocks[rndx][rndy].Nice());
            if (norestBlock)
            {
                break;
            }

            EffectManager.Instance.PlayTrail(startPos, _lstBlocks[rndx][rndy].transform.position);

            // IsTmpProp is set before the 0.2 second wait so the cell is flagged while the trail
            // flies to it.
            _lstBlocks[rndx][rndy]._model.IsTmpProp = true;
            yield return WaitforUtils.WaitForSeconds(0.2f);
            // Random.Range(1, 5) with int bounds yields 1 to 4, so one of the four block types
            // with those values is chosen.
            _lstBlocks[rndx][rndy].ChangeBlockType((BlockType)UnityEngine.Random.Range(1, 5));
            _curSteps--;
            _txtTargetNumber.text = StringUtils.Format("{0}步", Math.Max(0, _curSteps));
        }


        // Falls run at 0.1 seconds during the chain so it finishes quicker; each pass waits 0.4
        // seconds for the previous drop to settle.
        DropDelay = 0.1f;
        bool isaddpro;
        // Scans for the first unremoved ColorBomb, Bomb, Ver or Hor, fires it through
        // BlockClickNumer directly (skipping CheckClickCondition, which would refuse during the
        // ending), then rescans from the top; the loop stops on a scan that finds none.
        do
        {
            yield return WaitforUtils.WaitForSeconds(DropDelay + 0.3f);

            isaddpro = false;
            for (rndy = 0; rndy < _verCount; rndy++)
            {
                for (int rndx = 0; rndx < _horCount; rndx++)
                {
                    if (!_lstBlocks[rndy][rndx].IsEliminate)
                    {
                        if (_lstBlocks[rndy][rndx]._model.BT == BlockType.ColorBomb || _lstBlocks[rndy][rndx]._model.BT == BlockType.Bomb || _lstBlocks[rndy][rndx]._model.BT == BlockType.Ver || _lstBlocks[rndy][rndx]._model.BT == BlockType.Hor)
                        {
                            yield return StartCoroutine(BlockClickNumer(rndy, rndx));
                            isaddpro = true;
                            break;
                        }
                    }
                }
                if (isaddpro) break;
            }
        } while (isaddpro);

        DropDelay = 0.3f;
        yield return WaitforUtils.WaitForSeconds(1f);

        // isV is passed through from the congratulations panel to the reward form.
        UIManager.Instance.OpenUiForm<RewardUI>().SetMissionReward(isV);
    }

    /// <summary>
    /// Optionally advances the stored level before reopening the stage panel.
    /// </summary>
    public void OpenStage(bool isUpLevel)
    {
        if (isUpLevel)
        {
            UserInfoModel.Instance.UserCurLevel++;
            if (UserInfoModel.Instance.redPointRefresh_task != null)
                UserInfoModel.Instance.redPointRefresh_task.Invoke(false);
        }
        _stagePnl.Open(false);
    }

    void OpenRedEnvlop(bool isV)
    {
        StartCoroutine(ConsumeLeftSteps(isV));
    }

    /// <summary>
    /// On a fudai level the fudai panel opens first and loads the next level when it is done;
    /// otherwise the next level loads at once.
    /// </summary>
    public void UpLevel()
    {
        if (_uipad.IsThisFhLevel)
        {
            _fdPnl.Open(FdPnlOpenMs.Open, LoadLevelAction);
        }
        else
        {
            LoadLevelAction();
        }
    }

    public void LoadLevelAction()
    {
        UserInfoModel.Instance.UserCurLevel++;
        StartLevel();
    }

    /// <summary>
    /// Reports whether clicking (x, y) would remove something, starting each counted cell's hint
    /// when isTips is true. A breadth-first search spreads over four-way neighbours of the same
    /// colour that are neither marked nor removed. Bomb and ColorBomb always count; None, removed
    /// cells and every other non-colour type do not.
    /// </summary>
    bool CheckBlockEliminaty(int x,int y,bool isTips)
    {
        BlockType curBt = _lstBlocks[x][y]._model.BT;
        if (curBt == BlockType.None || _lstBlocks[x][y].IsEliminate)
        {
            return false;
        }
        int colorCount = 0;
        if (curBt == BlockType.Color)
        {
            ColorType ct = _lstBlocks[x][y]._model.CT;
            Queue<Vector2Int> queue = new Queue<Vector2Int>();
            queue.Enqueue(new Vector2Int(x, y));
            bool isFrist = true;
            while (queue.Count > 0)
            {
                Vector2Int po = queue.Dequeue();
                for (int i = 0; i < dirs.Length; i++)
                {
                    var temp = new Vector2Int(po.x + dirs[i].x, po.y + dirs[i].y);
                    if (temp.x >= 0 && temp.y >= 0 && temp.x < _horCount && temp.y < _verCount)
                    {
                        if (!_lstBlocks[temp.x][temp.y].IsMark && !_lstBlocks[temp.x][temp.y].IsEliminate)
                        {
                            if (_lstBlocks[temp.x][temp.y]._model.BT == BlockType.Color && _lstBlocks[temp.x][temp.y]._model.CT == ct)
                            {
                                queue.Enqueue(temp);
                            }
                        }
                    }
                }
                // The start cell counts only if it has a matching neighbour; each later cell
                // counts always. One matching neighbour: start counts 1, the neighbour makes 2, so
                // the result is true. An isolated cell leaves the queue empty, counts 0 and
                // returns false.
                if (isFrist)
                {
                    if (queue.Count > 0)
                    {
                        colorCount++;
                        _lstBlocks[po.x][po.y].StartTip(isTips);
                    }
                }
                else
                {
                    colorCount++;
                    _lstBlocks[po.x][po.y].StartTip(isTips);
                }
                isFrist = false;
            }
        }
        else if (curBt == BlockType.Bomb || curBt == BlockType.ColorBomb)
        {
            return true;
        }

        if (colorCount > 1)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Two seconds after the fifth successful click, scans the grid one cell per frame and puts the
    /// red envelope on the first unfrozen colour cell that belongs to a removable group. isTips
    /// false keeps hints off while scanning.
    /// </summary>
    IEnumerator GenerateEvlop()
    {
        //先等2秒
        yield return WaitforUtils.WaitForSeconds(2);
        //从左上角开始找能消除的块
        bool isCanEliminate = false;
        for (int x = 0; x < _verCount; x++)
        {
            for (int y = 0; y < _horCount; y++)
            {
                yield return WaitforUtils.WaitFrame;
                if (_lstBlocks[x][y]._model.BT == BlockType.Color && !_lstBlocks[x][y].IsFreeze)
                {
                    if (CheckBlockEliminaty(x, y, false))
                    {
                        AppearRedEnvlop(x, y);
                        isCanEliminate = true;
                        yield break;
                    }
                }
            }
            if (isCanEliminate)
            {
                yield break;
            }
        }
    }

    /// <summary>
    /// Two seconds after a drop, scans one cell per frame for any removable cell, starting its hint
    /// as it goes; if the scan ends without a find, tutorial step 5 shows the stuck guide. It is
    /// started by name so FillInBlank can stop the previous run with StopCoroutine(string).
    /// </summary>
    IEnumerator CheckGamePossible()
    {
        //先关闭已打开
        for (int x = 0; x < _verCount; x++)
        {
            for (int y = 0; y < _horCount; y++)
            {
                _lstBlocks[x][y].StopTip();
            }
        }
        //先等2秒
        yield return WaitforUtils.WaitForSeconds(2);
        //从左上角开始找能消除的块
        bool isCanEliminate = false;
        for (int x = 0; x < _verCount; x++)
        {
            for (int y = 0; y < _horCount; y++)
            {
                yield return WaitforUtils.WaitFrame;
                if (CheckBlockEliminaty(x,y,true))
                {
                    isCanEliminate = true;
                    yield break;
                }
            }
            if (isCanEliminate)
            {
                yield break;
            }
        }
        //卡死指引
        if (!isCanEliminate)
        {
            _teach.OpenTeach(5);
        }
    }

    /// <summary>
    /// Only levels up to 10 call this. Two requests go out: the level integral and the random
    /// integral. _isRedPop is cleared right away and can only come back through
    /// RequestLvRndCallback.
    /// </summary>
    void CheckLevelIntegral(int levelNum)
    {
        Dictionary<string, string> dic = new Dictionary<string, string>();
        dic.Add("uid", UserInfoModel.Instance.UserId);
        dic.Add("level", levelNum.ToString());
        NetworkUtils.SendHttpPostRequest(NetConstant.CS_CheckIntegral, NetworkUtils.GetParamSrc(dic), CheckIntegralCallback, false);

        {
            Dictionary<string, string> rndDic = new Dictionary<string, string>();
            rndDic.Add("uid", UserInfoModel.Instance.UserId);
            rndDic.Add("level", levelNum.ToString());
            NetworkUtils.SendHttpPostRequest(NetConstant.CS_CheckRndIntegral, NetworkUtils.GetParamSrc(rndDic), RequestLvRndCallback, false);
        }
        _isRedPop = false;
    }

    private void CheckIntegralCallback(UnityWebRequest uwr)
    {
        string str = uwr.downloadHandler.text;
        try
        {
            JsonData dt = JsonMapper.ToObject(str);
            if (NetworkUtils.ValidateResponse(ref dt))
            {
                dt = dt["data"];
                CurLevelIntegral = dt.TryGetInt("integral");
            }
        }
        catch (Exception e)
        {
            LogUtils.LogError(e.Message);
        }
    }

    /// <summary>
    /// An already received random integral reads as 0 and keeps the popup off; otherwise its amount
    /// is stored and the popup is allowed.
    /// </summary>
    private void RequestLvRndCallback(UnityWebRequest uwr)
    {
        string str = uwr.downloadHandler.text;
        try
        {
            JsonData dt = JsonMapper.ToObject(str);
            if (NetworkUtils.ValidateResponse(ref dt))
            {
                dt = dt["data"];
                bool rece = dt.TryGetBool("received");
                CurRndIntegral = rece ? 0 : dt.TryGetInt("integral");
                _isRedPop = !rece;
            }
        }
        catch (Exception e)
        {
            LogUtils.LogError(e.Message);
        }
    }

    /// <summary>
    /// Called by the reward form; sends the claim only when the form reports completion.
    /// </summary>
    void RequestGetRndRed(bool isCom)
    {
        if (isCom)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("uid", UserInfoModel.Instance.UserId);
            NetworkUtils.SendHttpPostRequest(NetConstant.CS_RecvRndIntegral, NetworkUtils.GetParamSrc(dic), GetRndRedBack, false);
        }
    }


    /// <summary>
    /// The result form opens only when the server accepts the claim and shows the amount stored by
    /// RequestLvRndCallback.
    /// </summary>
    void GetRndRedBack(UnityWebRequest uwr)
    {
        string str = uwr.downloadHandler.text;
        bool iscom = false;
        try
        {
            JsonData dt = JsonMapper.ToObject(str);
            if (NetworkUtils.ValidateResponse(ref dt))
            {
                iscom = true;
            }
        }
        catch (Exception e)
        {
            LogUtils.LogError(e.Message);
        }
        if (iscom)
        {
            UIManager.Instance.OpenUiForm<RedEpGetUI>().SetResult(
                CurRndIntegral, UserInfoModel.Instance.UserCash);
        }
    }

    /// <summary>
    /// Rebuilds the whole board for levelNum. Stage data, previous board cleanup, grid size, cell
    /// layout, tile backs and targets are handled in that order, and Clear must run before the new
    /// grid size replaces _horCount and _verCount.
    /// </summary>
    public void LoadLevel(int levelNum)
    {
        //读取文件
        JsonData j = AssetManager.Instance.GetCommonJsonByPath("stage");
        // A level past the end of the stage list is lowered by exactly one and saved: with 50
        // stages, level 51 becomes 50.
        if (levelNum > j.Count)
        {
            levelNum -= 1;
            UserInfoModel.Instance.UserCurLevel = levelNum;
        }
        if (levelNum<=10)
        {
            CheckLevelIntegral(levelNum);
        }
        // A fresh envelope button is created per level under the freeze layer, in place of the
        // last level's. The click handler is attached again because it is a new instance.
        Destroy(_btnRedEnlop);
        // Destroying the old button also drops any envelope still on the last board.
        _btnRedEnlop = Instantiate(_prefRedEvlop, _traFreeze);
        UGUIEventListener.Get(_btnRedEnlop).onClick = RedEnlopClick;
        ThirdPartySdkManager.Instance.StartLevel(StringUtils.Format("level{0}", levelNum));
        IsAppearRed = false;
        _curOperationCount = 0;
        _isInEnding = false;
        Clear();

        _uipad.RefreshFhInfo();
        _lstColorRange.Clear();
        _txtStage.text = StringUtils.Format("{0}", levelNum);

        j = j[levelNum - 1];
        int red = j.TryGetInt("r");
        int purple = j.TryGetInt("p");
        int yellow = j.TryGetInt("y");
        int blue = j.TryGetInt("b");
        int green = j.TryGetInt("g");
        int gold = j.TryGetInt("gold");
        _curSteps = j.TryGetInt("num");
        int index = j.TryGetInt("grid");
        _curXzTarget = 0;
        _dictTarNum.Clear();
        _horCount = _lstSize[index].x;
        _verCount = _lstSize[index].y;
        // Cell size is the parent size split evenly: a 700-wide parent on a 7-column grid gives
        // 100.
        _lWidth = _traParent.sizeDelta.x / _horCount;
        _lHeight = _traParent.sizeDelta.y / _verCount;
        AllocateBlock();
        //如果偶数则偏移半块
        float halfwidth = _horCount % 2 == 0 ? (_lWidth + _lSpaceX) / 2 : 0;
        // With 6 columns, width 100 and no spacing: halfwidth 50, firstPosX = cx − 3×100 + 50 = cx
        // − 250, so columns sit at −250…250 around the centre. With 7 columns, halfwidth is 0 and
        // columns run from −300 to 300. Rows start at firstPosY and go down by spaceY per Y.
        float firstPosX = _traCenter.localPosition.x - _horCount / 2 * (_lWidth + _lSpaceX) + halfwidth;
        float firstPosY = _traCenter.localPosition.y + _verCount / 2 * (_lHeight + _lSpaceY) - halfwidth;
        float spaceX = _lSpaceX + _lWidth;
        float spaceY = _lSpaceY + _lHeight;
        Vector2 size = new Vector2(_lWidth, _lHeight);

        ResizeAnimBlock(size);

        foreach (JsonData cell in j["blk"])
        {
            // Each cell's JSON has its double backslashes stripped before it is mapped to a
            // BlockModel.
            BlockModel model = JsonMapper.ToObject<BlockModel>(cell.ToJson().Replace(@"\\", ""));
            //颜色
            if (model.BT == BlockType.Color)
            {
                if (!_lstColorRange.Contains(model.CT))
                {
                    _lstColorRange.Add(model.CT);
                }
            }
            else if (model.BT == BlockType.Xz)
            {
                _curXzTarget++;
            }

            Block temp = Instantiate(_pref, _traParent);
            temp.transform.GetComponent<RectTransform>().sizeDelta = size;
            temp.transform.localPosition = new Vector3(firstPosX + model.X * spaceX, firstPosY - model.Y * spaceY);
            temp.SetModel(model);
            _lstBlocks[model.X].Add(temp);
            // Copies of X and Y are captured so each cell's click handler keeps its own
            // coordinates.
            var tpx = model.X;
            var tpy = model.Y;
            UGUIEventListener.Get(temp.gameObject, false, false).onClick = (GameObject a) =>
            {
                BlockClick(tpx, tpy);
            };
            // Only cells with a block get a tile back from the pool, placed at the same position
            // and size.
            if (model.BT != BlockType.None)
            {
                Block back = GetBackBlock();
                back.gameObject.SetActive(true);
                back.transform.GetComponent<RectTransform>().sizeDelta = size;
                back.transform.localPosition = new Vector3(firstPosX + model.X * spaceX, firstPosY - model.Y * spaceY);
                back.SetBack();
            }
        }

        // Colour targets are added in a fixed order (red, purple, yellow, blue, green, gold) and
        // only when positive; each takes the next icon slot.
        CurLevelTarget = 0;
        if (red > 0)
        {
            _dictTarNum.Add(ColorType.Red, red);
        }
        if (purple > 0)
        {
            _dictTarNum.Add(ColorType.Purple, purple);
        }
        if (yellow > 0)
        {
            _dictTarNum.Add(ColorType.Yellow, yellow);
        }
        if (blue > 0)
        {
            _dictTarNum.Add(ColorType.Blue, blue);
        }
        if (green > 0)
        {
            _dictTarNum.Add(ColorType.Green, green);
        }
        if (gold > 0)
        {
            _dictTarNum.Add(ColorType.Gold, gold);
        }
        int tarIndex = 0;
        foreach (ColorType item in _dictTarNum.Keys)
        {
            CurLevelTarget += _dictTarNum[item];
            BlockModel model = new BlockModel { BT = BlockType.Color, CT = item };
            _lstTarBlk[tarIndex].SetModel(model);
            _lstTarTxt[tarIndex].text = _dictTarNum[item].ToString();
            tarIndex++;
        }
        // The Xz target uses slot tarIndex, right after the last colour target, which is where
        // RefreshTar writes its count.
        if (_curXzTarget > 0)
        {
            BlockModel model = new BlockModel { BT = BlockType.Xz };
            _lstTarBlk[tarIndex].SetModel(model);
            _lstTarTxt[tarIndex].text = _curXzTarget.ToString();
        }
        _txtTargetNumber.text = StringUtils.Format("{0}步", _curSteps);
        _tarPnl.ShowTar(_dictTarNum, _curXzTarget);
        if (!IsTeach)
        {
            _teach.OpenTeach(1);
            IsTeach = true;
        }
    }

    /// <summary>
    /// A click is refused on frozen, Rock or None cells, while a click is being resolved, with no
    /// moves left, or during the end sequence.
    /// </summary>
    bool CheckClickCondition(int x,int y)
    {
        if (_lstBlocks[x][y].IsFreeze || _lstBlocks[x][y]._model.BT == BlockType.Rock || _lstBlocks[x][y]._model.BT == BlockType.None)
        {
            return false;
        }
        if (_isPreventClick)
        {
            return false;
        }
        if (_curSteps <= 0)
        {
            return false;
        }
        if (_isInEnding)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Resolves one click: uses an armed prop, or removes a colour group, or fires a special block;
    /// then removes nearby rocks, may spawn a prop, updates targets, spends a move, shows the score
    /// and starts the drop.
    /// </summary>
    IEnumerator BlockClickNumer(int x, int y)
    {
        _isPreventClick = true;

        //get prop use
        BlockType curBt = _lstBlocks[x][y]._model.BT;
        // Prop branch: on a colour cell not in the back layer, the armed prop turns the cell into
        // the matching special block. No move is spent and no drop follows; the player clicks the
        // new special block next.
        if (_curStat != ProperStat.None && curBt == BlockType.Color && !_lstBlocks[x][y].IsInback)
        {
            if (UserInfoModel.Instance.PropCount[_curStat] > 0)
            {
                ThirdPartySdkManager.Instance.UmengCollect(Anlytics.use_props);
                UserInfoModel.Instance.UseProp(_curStat);

                if (_curStat == ProperStat.Ver)
                {
                    _lstBlocks[x][y].ChangeBlockType(BlockType.Ver);
                }
                else if (_curStat == ProperStat.Hor)
                {
                    _lstBlocks[x][y].ChangeBlockType(BlockType.Hor);
                }
                else if (_curStat == ProperStat.Bomb)
                {
                    _lstBlocks[x][y].ChangeBlockType(BlockType.Bomb);
                }
                else if (_curStat == ProperStat.ColorBomb)
                {
                    _lstBlocks[x][y].ChangeBlockType(BlockType.ColorBomb);
                }

                SendRequestUseProp(_curStat);

                _curStat = ProperStat.None;
                RefreshPropStat();
                _isPreventClick = false;
            }
            yield break;
        }
        bool _isClickAbility = false;
        List<Vector2Int> rockLst = new List<Vector2Int>();
        int eliColorCount = 0;

        #region 点击方块 预检查
        // StartCoroutine runs EliminateBlock at once up to its first yield, and for a colour cell
        // there is no yield before Eliminate, so a cell has been removed before the next dequeue.
        // The IsEliminate checks on dequeue keep a cell queued by two neighbours from being
        // counted twice.
        if (curBt == BlockType.Color)
        {
            ColorType curCt = _lstBlocks[x][y]._model.CT;
            Queue<Vector2Int> queue = new Queue<Vector2Int>();
            //从中心往四个方向找到相同颜色的
            queue.Enqueue(new Vector2Int(x, y));
            bool isFrist = true;
            while (queue.Count > 0)
            {
                Vector2Int po = queue.Dequeue();
                for (int i = 0; i < dirs.Length; i++)
                {
                    var temp = new Vector2Int(po.x + dirs[i].x, po.y + dirs[i].y);
                    if (temp.x >= 0 && temp.y >= 0 && temp.x < _horCount && temp.y < _verCount)
                    {
                        if (!_lstBlocks[temp.x][temp.y].IsEliminate)
                        {
                            if (_lstBlocks[temp.x][temp.y]._model.BT == BlockType.Color)
                            {
                                if (_lstBlocks[temp.x][temp.y]._model.CT == curCt)
                                {
                                    queue.Enqueue(temp);
                                }
                            }
                            else if (_lstBlocks[temp.x][temp.y]._model.BT == BlockType.Rock)
                            {
                                // Rocks next to any cell of the group are gathered; they break
                                // only if the group has at least two cells.
                                rockLst.Add(temp);
                            }
                        }
                    }
                }
                // Same counting as CheckBlockEliminaty: a lone cell removes nothing, so
                // eliColorCount stays 0 and _curEliminate stays 0, which later skips the move
                // cost.
                if (isFrist)
                {
                    if (queue.Count > 0 && !_lstBlocks[po.x][po.y].IsEliminate)
                    {
                        eliColorCount++;
                        _curEliminate++;
                        _curEliminateColor++;
                        StartCoroutine(EliminateBlock(po.x, po.y));
                    }
                }
                else if (!_lstBlocks[po.x][po.y].IsEliminate)
                {
                    eliColorCount++;
                    _curEliminate++;
                    _curEliminateColor++;
                    StartCoroutine(EliminateBlock(po.x, po.y));
                }
                isFrist = false;
            }
        }
        else
        {
            _isClickAbility = true;
            yield return StartCoroutine(EliminateAbilityEnum(x, y));
        }
        #endregion

        if (eliColorCount > 1)
        {
            for (int i = 0; i < rockLst.Count; i++)
            {
                yield return StartCoroutine(EliminateBlock(rockLst[i].x, rockLst[i].y));
                _curEliminate++;
            }
        }

        #region 检查道具生成条件
        // Group size picks the prop left on the clicked cell: 5 gives Ver or Hor at even odds, 6
        // gives a Bomb, 7 or more a ColorBomb. Special-block clicks and the end sequence never
        // spawn props.
        if (!_isClickAbility && eliColorCount > 4 && !_isInEnding)
        {
            _propAppearSke.transform.localPosition = _lstBlocks[x][y].transform.localPosition;
            _propAppearSke.gameObject.SetActive(true);
            _propAppearSke.AnimationState.SetAnimation(0, "chuxian", false);
            // The Complete handler hides the effect object; it is taken off before it is added
            // again, so spawns don't pile handlers up.
            _propAppearSke.AnimationState.Complete -= HidePropAppear;
            _propAppearSke.AnimationState.Complete += HidePropAppear;
            //生成道具的音效
            AudioManager.Instance.PlayOneShot("getprop");
            if (eliColorCount == 5)
            {
                _lstBlocks[x][y].ChangeBlockType(UnityEngine.Random.Range(0, 2) == 0 ? BlockType.Ver : BlockType.Hor);
            }
            else if (eliColorCount == 6)
            {
                _lstBlocks[x][y].ChangeBlockType(BlockType.Bomb);
            }
            else
            {
                _lstBlocks[x][y].ChangeBlockType(BlockType.ColorBomb);
            }
        }
        #endregion

        #region 目标刷新
        // Redraws colour target counters in the same dictionary order LoadLevel used for the
        // slots.
        int index = 0;
        foreach (ColorType item in _dictTarNum.Keys)
        {
            _lstTarTxt[index].text = _dictTarNum[item].ToString();
            index++;
        }
        #endregion

        if (_curEliminate>0)
        {
            #region 计数检查是否弹红包
            _curOperationCount++;
            // The envelope search starts on exactly the fifth successful click, once per level.
            if (_curOperationCount == 5 && !IsAppearRed)
            {
                IsAppearRed = true;
                StartCoroutine(GenerateEvlop());
            }
            // After more than three successful clicks, each further one has a one-in-four chance
            // (Random.Range(0, 4) == 0) to show the random reward form, which then stays off.
            if (_curOperationCount > 3 && _isRedPop && UnityEngine.Random.Range(0, 4) == 0)
            {
                _isRedPop = false;
                UIManager.Instance.OpenUiForm<RewardUI>().SetRedEnvlop(RequestGetRndRed);
            }
            #endregion

            #region//消除判定成功

            AudioManager.Instance.PlayOneShot("blockclick");
            _curSteps--;
            _txtTargetNumber.text = StringUtils.Format("{0}步", Math.Max(0, _curSteps));

            // DOKill stops a previous score float so a quick second click restarts it; six removed
            // cells show "+60".
            _txtScoreAnima.transform.DOKill(false);
            _txtScoreAnima.transform.localPosition = _lstBlocks[x][y].transform.localPosition;
            _txtScoreAnima.text = StringUtils.Format("+{0}", _curEliminate * 10);
            float py = _txtScoreAnima.transform.localPosition.y + 50;
            _txtScoreAnima.gameObject.SetActive(true);
            _txtScoreAnima.transform.DOLocalMoveY(py, 0.5f).onComplete = () =>
                {
                    _txtScoreAnima.gameObject.SetActive(false);
                };
            _curEliminate = 0;
            #endregion
        }
        
        //等待消除完成开始下落
        yield return WaitforUtils.WaitForSeconds(0.1f);
        // Runs after every click, successful or not, so CheckXz always lowers _isPreventClick for
        // a normal click.
        FillInBlank();
    }

    /// <summary>
    /// Removes one cell and plays its effect. Colour and Rock cells break at once with a particle
    /// effect; Hor and Ver break and play a rocket ("baozha2" for Hor, "baozha" for Ver); Bomb
    /// breaks, plays its blast and waits 0.1 seconds. A ColorBomb spins for 0.3 seconds before it
    /// breaks, so callers that wait on this see the delay.
    /// </summary>
    IEnumerator EliminateBlock(int x, int y)
    {
        BlockType bt = _lstBlocks[x][y]._model.BT;
        if (_lstBlocks[x][y]._model.BT == BlockType.Color)
        {
            _curEliminateColor++;
            _lstBlocks[x][y].Eliminate();
            BlockElinateEfct(x, y);
        }
        else if (_lstBlocks[x][y]._model.BT == BlockType.Rock)
        {
            _lstBlocks[x][y].Eliminate();
            BlockElinateEfct(x, y);
        }
        else if (bt == BlockType.Hor)
        {
            _lstBlocks[x][y].Eliminate();
            // With all rocket effects busy GetEffect returns -1 and the cell still breaks, only
            // without the effect.
            int yhsi = GetEffect();
            if (yhsi >= 0)
            {
                _yhSke[yhsi].Skeleton.SetToSetupPose();//重设动画
                _yhSke[yhsi].AnimationState.ClearTracks();
                _yhSke[yhsi].transform.localPosition = _lstBlocks[x][y].transform.localPosition;
                _yhSke[yhsi].AnimationState.SetAnimation(0, "baozha2", true);
                _yhSke[yhsi].AnimationState.Complete += delegate(TrackEntry entry)
                {
                    _yhSke[yhsi].gameObject.SetActive(false);
                };
            }
            AudioManager.Instance.PlayOneShot("rocket");
        }
        else if (bt == BlockType.Ver)
        {
            _lstBlocks[x][y].Eliminate();
            int yhsi = GetEffect();
            if (yhsi >= 0)
            {
                _yhSke[yhsi].Skeleton.SetToSetupPose();//重设动画
                _yhSke[yhsi].AnimationState.ClearTracks();
                _yhSke[yhsi].transform.localPosition = _lstBlocks[x][y].transform.localPosition;
                _yhSke[yhsi].AnimationState.SetAnimation(0, "baozha", true);
                _yhSke[yhsi].AnimationState.Complete += delegate(TrackEntry entry)
                {
                    _yhSke[yhsi].gameObject.SetActive(false);
                };
            }
            AudioManager.Instance.PlayOneShot("rocket");
        }
        else if (bt == BlockType.ColorBomb)
        {
            int cole = GetColorEffect();
            if (cole >= 0)
            {
                _colorSke[cole].Skeleton.SetToSetupPose();//重设动画
                _colorSke[cole].AnimationState.ClearTracks();
                _colorSke[cole].transform.localPosition = _lstBlocks[x][y].transform.localPosition;
                _colorSke[cole].AnimationState.SetAnimation(0, "xuanzhuan", true);
            }
            yield return WaitforUtils.WaitForSeconds(0.3f);
            AudioManager.Instance.PlayOneShot("colorbom");
            _lstBlocks[x][y].Eliminate();
        }
        else if (bt == BlockType.Bomb)
        {
            _lstBlocks[x][y].Eliminate();
            int bom = GetBombEffect();
            if (bom >= 0)
            {
                _bombSke[bom].Skeleton.SetToSetupPose();//重设动画
                _bombSke[bom].AnimationState.ClearTracks();
                _bombSke[bom].transform.localPosition = _lstBlocks[x][y].transform.localPosition;
                _bombSke[bom].AnimationState.SetAnimation(0, "baozha", true);
                _bombSke[bom].AnimationState.Complete += delegate(TrackEntry entry)
                {
                    _bombSke[bom].gameObject.SetActive(false);
                };
            }
            //播放爆炸效果
            AudioManager.Instance.PlayOneShot("bomb");
            yield return WaitforUtils.WaitForSeconds(0.1f);

        }
    }

    /// <summary>
    /// Fires the special block at (x, y): an Xz block is never removed here. Each block it clears
    /// is counted in _curEliminate, and any special block it reaches is fired in turn and waited
    /// for, so chains resolve one after another.
    /// </summary>
    IEnumerator EliminateAbilityEnum(int x, int y)
    {
        BlockType bt = _lstBlocks[x][y]._model.BT;
        if (bt != BlockType.Xz)
        {
            yield return StartCoroutine(EliminateBlock(x, y));
            _curEliminate++;
        }

        // Hor varies the first index (X) at fixed Y, clearing the row; Ver varies the second index
        // at fixed X, clearing the column. Both loop to _verCount, which equals _horCount on the
        // square grids of _lstSize.
        if (bt == BlockType.Hor)
        {
            for (int i = 0; i < _verCount; i++)
            {
                if (_lstBlocks[i][y]._model.BT != BlockType.None && _lstBlocks[i][y]._model.BT != BlockType.Xz && !_lstBlocks[i][y].IsEliminate)
                {
                    yield return StartCoroutine(EliminateBlock(i, y));
                    _curEliminate++;
                    if (_lstBlocks[i][y]._model.BT != BlockType.Color)
                    {
                        yield return StartCoroutine(EliminateAbilityEnum(i, y));
                    }
                }
            }
        }
        else if (bt == BlockType.Ver)
        {
            for (int i = 0; i < _verCount; i++)
            {
                if (_lstBlocks[x][i]._model.BT != BlockType.None && _lstBlocks[x][i]._model.BT != BlockType.Xz && !_lstBlocks[x][i].IsEliminate)
                {
                    yield return StartCoroutine(EliminateBlock(x, i));
                    _curEliminate++;
                    if (_lstBlocks[x][i]._model.BT != BlockType.Color)
                    {
                        yield return StartCoroutine(EliminateAbilityEnum(x, i));
                    }
                }
            }
        }
        else if (bt == BlockType.ColorBomb)
        {
            //随机挑一个颜色消除
            ColorType curCt = _lstColorRange[UnityEngine.Random.Range(0, _lstColorRange.Count)];
            for (int i = 0; i < _verCount; i++)
            {
                for (int j = 0; j < _horCount; j++)
                {
                    if (_lstBlocks[i][j]._model.BT == BlockType.Color && _lstBlocks[i][j]._model.CT == curCt && !_lstBlocks[i][j].IsEliminate)
                    {
                        var selo = GetSeledObj();
                        selo.transform.localPosition = _lstBlocks[i][j].transform.localPosition;
                        selo.transform.DOShakeScale(0.2f, 0.5f, 4, 90, true);
                        yield return WaitforUtils.WaitFrame;
                    }
                }
            }
            DisableColorEffect();
            yield return WaitforUtils.WaitForSeconds(0.2f);

            for (int i = 0; i < _verCount; i++)
            {
                for (int j = 0; j < _horCount; j++)
                {
                    if (_lstBlocks[i][j]._model.BT == BlockType.Color && _lstBlocks[i][j]._model.CT == curCt && !_lstBlocks[i][j].IsEliminate)
                    {
                        StartCoroutine(EliminateBlock(i, j));
                        _curEliminate++;
                    }
                }
            }
            HideSeledObj();
        }
        else if (bt == BlockType.Bomb)
        {
            // Counts colour bombs among the eight neighbours first; the first one reached in the
            // blast is waited for and the count is reset, so any later ones fire without waiting
            // and run alongside the rest of the blast.
            int count = 0;
            //检查周围是否有彩炸
            foreach (Vector2Int item in eightDirs)
            {
                var temy = x + item.x;
                var temx = y + item.y;
                if (temy >= 0 && temy < _verCount && temx >= 0 && temx < _horCount)
                {
                    if (_lstBlocks[temy][temx]._model.BT == BlockType.ColorBomb)
                    {
                        count++;
                    }
                }
            }
            foreach (Vector2Int item in eightDirs)
            {
                var tempy = x + item.x;
                var tempx = y + item.y;
                if (tempy >= 0 && tempy < _verCount && tempx >= 0 && tempx < _horCount)
                {
                    if (_lstBlocks[tempy][tempx]._model.BT != BlockType.None && _lstBlocks[tempy][tempx]._model.BT != BlockType.Xz && !_lstBlocks[tempy][tempx].IsEliminate)
                    {
                        yield return StartCoroutine(EliminateBlock(tempy, tempx));
                        _curEliminate++;
                        if (_lstBlocks[tempy][tempx]._model.BT == BlockType.ColorBomb)
                        {
                            if (count != 0)
                            {
                                count = 0;
                                yield return StartCoroutine(EliminateAbilityEnum(tempy, tempx));
                            }
                            else
                            {
                                StartCoroutine(EliminateAbilityEnum(tempy, tempx));
                            }
                        }
                        else if (_lstBlocks[tempy][tempx]._model.BT != BlockType.Color)
                        {
                            yield return StartCoroutine(EliminateAbilityEnum(tempy, tempx));
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Entry for cell click handlers; isCheckCond false would skip CheckClickCondition.
    /// </summary>
    void BlockClick(int x, int y, bool isCheckCond = true)//点击的时候开始遍历所有块找出能消除的块
    {
        //验证单击是否成立
        if (isCheckCond && !CheckClickCondition(x, y))
        {
            return;
        }

        StartCoroutine(BlockClickNumer(x, y));
    }

    /// <summary>
    /// Takes the first inactive rocket effect and activates it, or returns -1 when all are in use.
    /// </summary>
    int GetEffect()
    {
        for (int i = 0; i < _yhSke.Count; i++)
        {
            if (!_yhSke[i].gameObject.activeSelf)
            {
                _yhSke[i].gameObject.SetActive(true);
                return i;
            }
        }
        return -1;
    }

    int GetColorEffect()
    {
        for (int i = 0; i < _colorSke.Count; i++)
        {
            if (!_colorSke[i].gameObject.activeSelf)
            {
                _colorSke[i].gameObject.SetActive(true);
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Hides every colour bomb spin; called once the chosen colour's cells have been flashed.
    /// </summary>
    void DisableColorEffect()
    {
        for (int i = 0; i < _colorSke.Count; i++)
        {
            if (_colorSke[i].gameObject.activeSelf)
            {
                _colorSke[i].gameObject.SetActive(false);
            }
        }
    }

    int GetBombEffect()
    {
        for (int i = 0; i < _bombSke.Count; i++)
        {
            if (!_bombSke[i].gameObject.activeSelf)
            {
                _bombSke[i].gameObject.SetActive(true);
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Plays a break effect only for Colour and Rock cells, using the first free effect object;
    /// with none free nothing plays. Rock uses the "shitou" skin; a colour's value minus one
    /// indexes Block.LstSkinName, so colour value 1 takes the first skin. i is captured by the
    /// handler, but the method returns right after, so it still names the slot that was started.
    /// </summary>
    void BlockElinateEfct(int x, int y)
    {
        if (_lstBlocks[x][y]._model.BT != BlockType.Color && _lstBlocks[x][y]._model.BT != BlockType.Rock)
        {
            return;
        }
        for (int i = 0; i < _blockEfc.Count; i++)
        {
            if (!_blockEfc[i].gameObject.activeSelf)
            {
                _blockEfc[i].gameObject.SetActive(true);

                ColorType ct = _lstBlocks[x][y]._model.CT;
                _blockEfc[i].transform.localPosition = _lstBlocks[x][y].transform.localPosition;
                if (_lstBlocks[x][y]._model.BT == BlockType.Rock)
                {
                    _blockEfc[i].initialSkinName = "shitou";
                }
                else
                {
                    _blockEfc[i].initialSkinName = Block.LstSkinName[(int) ct - 1];
                }
                _blockEfc[i].Initialize(true);
                _blockEfc[i].AnimationState.SetAnimation(0, "animation", false);
                _blockEfc[i].AnimationState.Complete += delegate (TrackEntry entry)
                {
                    _blockEfc[i].gameObject.SetActive(false);
                };
                return;
            }
        }
    }


    /// <summary>
    /// Instant form of EliminateAbilityEnum: the same row, column, colour and bomb rules, with
    /// effects and sound but no waits, so every removal and chained special block happens within
    /// one call.
    /// </summary>
    void EliminateAbility(int x, int y)
    {
        BlockType bt = _lstBlocks[x][y]._model.BT;
        if (bt != BlockType.Xz)
        {
            _lstBlocks[x][y].Eliminate();
            _curEliminate++;
        }

        if (bt == BlockType.Hor)
        {
            int yhsi = GetEffect();
            if (yhsi >= 0)
            {
                _yhSke[yhsi].Skeleton.SetToSetupPose();//重设动画
                _yhSke[yhsi].AnimationState.ClearTracks();
                _yhSke[yhsi].transform.localPosition = _lstBlocks[x][y].transform.localPosition;
                _yhSke[yhsi].AnimationState.SetAnimation(0, "baozha2", true);
                _yhSke[yhsi].AnimationState.Complete += delegate(TrackEntry entry)
                {
                    _yhSke[yhsi].gameObject.SetActive(false);
                };
            }
            AudioManager.Instance.PlayOneShot("rocket");
            for (int i = 0; i < _verCount; i++)
            {
                if (_lstBlocks[i][y]._model.BT != BlockType.None && _lstBlocks[i][y]._model.BT != BlockType.Xz && !_lstBlocks[i][y].IsEliminate)
                {
                    if (_lstBlocks[i][y]._model.BT == BlockType.Color)
                    {
                        BlockElinateEfct(i, y);
                    }
                    _lstBlocks[i][y].Eliminate();
                    _curEliminate++;
                    if (_lstBlocks[i][y]._model.BT != BlockType.Color)
                    {
                        EliminateAbility(i, y);
                    }
                }
            }
        }
        else if (bt == BlockType.Ver)
        {
            int yhsi = GetEffect();
            if (yhsi >= 0)
            {
                _yhSke[yhsi].Skeleton.SetToSetupPose();//重设动画
                _yhSke[yhsi].AnimationState.ClearTracks();
                _yhSke[yhsi].transform.localPosition = _lstBlocks[x][y].transform.localPosition;
                _yhSke[yhsi].AnimationState.SetAnimation(0, "baozha", true);
                _yhSke[yhsi].AnimationState.Complete += delegate(TrackEntry entry)
                {
                    _yhSke[yhsi].gameObject.SetActive(false);
                };
            }
            AudioManager.Instance.PlayOneShot("rocket");
            for (int i = 0; i < _verCount; i++)
            {
                if (_lstBlocks[x][i]._model.BT != BlockType.None && _lstBlocks[x][i]._model.BT != BlockType.Xz && !_lstBlocks[x][i].IsEliminate)
                {
                    if (_lstBlocks[x][i]._model.BT == BlockType.Color)
                    {
                        BlockElinateEfct(x, i);
                    }
                    _curEliminate++;
                    _lstBlocks[x][i].Eliminate();
                    if (_lstBlocks[x][i]._model.BT != BlockType.Color)
                    {
                        EliminateAbility(x, i);
                    }
                }
            }
        }
        else if (bt == BlockType.ColorBomb)
        {
            AudioManager.Instance.PlayOneShot("colorbom");

            //随机挑一个颜色消除
            ColorType curCt = _lstColorRange[UnityEngine.Random.Range(0, _lstColorRange.Count)];
            for (int i = 0; i < _verCount; i++)
            {
                for (int j = 0; j < _horCount; j++)
                {
                    if (_lstBlocks[i][j]._model.BT == BlockType.Color && _lstBlocks[i][j]._model.CT == curCt && !_lstBlocks[i][j].IsEliminate)
                    {
                        BlockElinateEfct(i, j);
                        _curEliminate++;
                        _lstBlocks[i][j].Eliminate();
                    }
                }
            }
        }
        else if (bt == BlockType.Bomb)
        {
            int bom = GetBombEffect();
            if (bom >= 0)
            {
                _bombSke[bom].Skeleton.SetToSetupPose();//重设动画
                _bombSke[bom].AnimationState.ClearTracks();
                _bombSke[bom].transform.localPosition = _lstBlocks[x][y].transform.localPosition;
                _bombSke[bom].AnimationState.SetAnimation(0, "baozha", true);
                _bombSke[bom].AnimationState.Complete += delegate(TrackEntry entry)
                {
                    _bombSke[bom].gameObject.SetActive(false);
                };
            }
            AudioManager.Instance.PlayOneShot("bomb");
            foreach (Vector2Int item in eightDirs)
            {
                var yy = x + item.x;
                var xx = y + item.y;
                if (yy >= 0 && yy < _verCount && xx >= 0 && xx < _horCount)
                {
                    if (_lstBlocks[yy][xx]._model.BT != BlockType.None && _lstBlocks[yy][xx]._model.BT != BlockType.Xz && !_lstBlocks[yy][xx].IsEliminate)
                    {
                        if (_lstBlocks[yy][xx]._model.BT == BlockType.Color)
                        {
                            BlockElinateEfct(yy, xx);
                        }
                        _curEliminate++;
                        _lstBlocks[yy][xx].Eliminate();
                        if (_lstBlocks[yy][xx]._model.BT != BlockType.Color)
                        {
                            EliminateAbility(yy, xx);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the first free carrier, moved to the end of its siblings so it draws over the grid,
    /// or null when all 400 are taken.
    /// </summary>
    Block GetTmpBlock()
    {
        for (int i = 0; i < _lstAnima.Count; i++)
        {
            if (!_lstAnima[i].IsInUsing)
            {
                _lstAnima[i].transform.SetAsLastSibling();
                _lstAnima[i].IsInUsing = true;
                return _lstAnima[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Marker pool: a free marker is an inactive one; it is activated and brought to the front.
    /// </summary>
    GameObject GetSeledObj()
    {
        for (int i = 0; i < _lstSeled.Count; i++)
        {
            if (!_lstSeled[i].activeSelf)
            {
                _lstSeled[i].transform.SetAsLastSibling();
                _lstSeled[i].SetActive(true);
                return _lstSeled[i];
            }
        }
        return null;
    }

    void HideSeledObj()
    {
        for (int i = 0; i < _lstSeled.Count; i++)
        {
            if (_lstSeled[i].activeSelf)
            {
                _lstSeled[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Tile back pool; ReturnBackBlock releases every back at once when a board is cleared.
    /// </summary>
    Block GetBackBlock()
    {
        for (int i = 0; i < _lstBack.Count; i++)
        {
            if (!_lstBack[i].IsInUsing)
            {
                _lstBack[i].transform.SetAsLastSibling();
                _lstBack[i].IsInUsing = true;
                return _lstBack[i];
            }
        }
        return null;
    }

    void ReturnBackBlock()
    {
        for (int i = 0; i < _lstBack.Count; i++)
        {
            if (_lstBack[i].IsInUsing)
            {
                _lstBack[i].gameObject.SetActive(false);
                _lstBack[i].IsInUsing = false;
            }
        }
    }

    /// <summary>
    /// Returns the first free of the 30 freeze overlays, or null when all are taken.
    /// </summary>
    Block GetFreezeBlk()
    {
        for (int i = 0; i < _lstFreeze.Count; i++)
        {
            if (!_lstFreeze[i].IsInUsing)
            {
                _lstFreeze[i].transform.SetAsLastSibling();
                _lstFreeze[i].IsInUsing = true;
                return _lstFreeze[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Per column, looks at the lowest cell not in the back layer: if it holds an unremoved Xz
    /// item, the item is removed and the column drops to fill it. Only that one cell per column is
    /// checked. Clicks are allowed again at the end.
    /// </summary>
    void CheckXz()
    {
        for (int x = 0; x < _horCount; x++)
        {
            for (int y = _verCount - 1; y >= 0; y--)
            {
                if (!_lstBlocks[x][y].IsInback)
                {
                    if (_lstBlocks[x][y]._model.BT != BlockType.Xz || _lstBlocks[x][y].IsEliminate ) {break;}
                    _lstBlocks[x][y].Eliminate();
                    DropAnim(x, y);
                    break;
                }
            }
        }
        _isPreventClick = false;
    }

    /// <summary>
    /// Starts the drop after a click and schedules follow-ups relative to DropDelay: CheckXz at
    /// DropDelay + 0.2 (0.5 s normally) and the win and move check at DropDelay + LevelUpDelay (0.5
    /// or 0.6 s). The hint search restarts, then each column drops from its lowest empty cell.
    /// </summary>
    void FillInBlank()//下落逻辑
    {
        if (_curXzTarget > 0)
        {
            LevelUpDelay = 0.3f;
        }
        else
        {
            LevelUpDelay = 0.2f;
        }
        UIUtils.DelayExeAction(DropDelay + 0.2f, CheckXz);

        UIUtils.DelayExeAction(DropDelay + LevelUpDelay, () =>
        {
            if (!_isInEnding)
            {
                // Remaining work is all colour targets plus Xz items: targets {red 2, blue 0} and
                // 1 Xz give 3. At 0 the level is won; otherwise at zero moves the continue panel
                // offers Restart or AddSteps.
                int left = 0;
                foreach (KeyValuePair<ColorType, int> item in _dictTarNum)
                {
                    left += item.Value;
                }
                left += _curXzTarget;

                if (left <= 0)
                {
                    GameWin();
                }
                else if (_curSteps <= 0)
                {
                    _continueTimes++;
                    _continuePnl.Open(Restart, AddSteps);
                }
                // Shown once ever: the five-moves warning when at most 5 moves remain and no more
                // moves than remaining targets.
                if (!PlayDataManager.Is5StepTip && _curSteps <= 5 && _curSteps <= left)
                {
                    PlayDataManager.Is5StepTip = true;
                    _teach.OpenTeach(4);
                }
            }
        }
     );

        if (!_isInEnding)
        {
            StopCoroutine("CheckGamePossible");
            StartCoroutine("CheckGamePossible");
        }
        // The spawn colour bound is snapshotted here for the DropAnim calls that follow.
        _colorRangeCount = _lstColorRange.Count;
        for (int x = 0; x < _horCount; x++)
        {
            // Scanning from the bottom, the first removed cell in a column starts its drop;
            // DropAnim handles the rest of the column above it.
            for (int y = _verCount - 1; y >= 0; y--)
            {
                if (_lstBlocks[x][y].IsEliminate && !_lstBlocks[x][y].IsInback)
                {
                    DropAnim(x, y);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Fills empty cell ty in column tx from above and then moves on to the next empty cell above
    /// it. Example on rows 0–5 with 5 and 3 empty: row 4 falls into 5; once Eliminate(true) leaves
    /// 4 empty the search finds it, row 2 falls into 4, then 1 into 3, then 0 into 2, and rows 1
    /// and 0 get new blocks.
    /// </summary>
    private void DropAnim(int tx, int ty)
    {
        int lastYPos = ty;
        bool isSend = false;
        for (int ppy = ty - 1; ppy >= 0; ppy--)
        {
            if (!_lstBlocks[tx][ppy].IsEliminate && !_lstBlocks[tx][ppy].IsInback)
            {
                // A rock never falls and stops anything from passing it: ty stays empty this time,
                // and the search carries on from the first empty cell above the rock.
                if (_lstBlocks[tx][ppy]._model.BT == BlockType.Rock)
                {
                    isSend = true;
                    for (int ppcc = ppy - 1; ppcc >= 0; ppcc--)
                    {
                        if (_lstBlocks[tx][ppcc].IsEliminate && !_lstBlocks[tx][ppcc].IsInback)
                        {
                            DropAnim(tx, ppcc);
                            break;
                        }
                    }
                    break;
                }
                else
                {
                    // The source cell is emptied at once and a pooled carrier flies its model from
                    // the source position to ty; the cell at ty only gets the model when the tween
                    // completes.
                    _lstBlocks[tx][ppy].Eliminate(true);

                    Block tmp = GetTmpBlock();

                    tmp.SetModel(_lstBlocks[tx][ppy]._model);
                    tmp.SetUnFreeze();
                    tmp.gameObject.SetActive(true);
                    tmp.transform.localPosition = _lstBlocks[tx][ppy].transform.localPosition;
                    tmp.TargetPos = _lstBlocks[tx][lastYPos].transform.localPosition;
                    // The envelope button moves with the falling block: first onto the carrier,
                    // then, on landing, onto the destination cell.
                    if (_lstBlocks[tx][ppy].IsWithRed)
                    {
                        _lstBlocks[tx][ppy].IsWithRed = false;
                        if (_btnRedEnlop.activeSelf)
                        {
                            tmp.IsWithRed = true;
                            _btnRedEnlop.transform.SetParent(tmp.transform);
                            _btnRedEnlop.transform.localPosition = Vector3.zero;
                        }
                    }


                    Block tmpFreeze = null;
                    // A frozen source shows a freeze overlay at its old position for the length of
                    // the fall; the overlay is returned when the tween completes.
                    if (_lstBlocks[tx][ppy].IsFreeze)
                    {
                        tmpFreeze = GetFreezeBlk();

                        tmpFreeze.transform.localPosition = _lstBlocks[tx][ppy].transform.localPosition;
                        tmpFreeze.gameObject.SetActive(true);
                        tmpFreeze.SetFreezeMode();
                    }
                    // Falls over DropDelay with InQuad easing after a 0.03 s delay, bounces up 8
                    // units for 0.05 s and settles back for 0.05 s: about 0.43 s in total at the
                    // normal DropDelay.
                    Sequence tween = DOTween.Sequence();
                    tween.Append(tmp.transform.DOLocalMoveY(tmp.TargetPos.y, DropDelay).SetEase(Ease.InQuad).SetDelay(0.03f));
                    tween.Append(tmp.transform.DOLocalMoveY(tmp.TargetPos.y + 8, 0.05f));
                    tween.Append(tmp.transform.DOLocalMoveY(tmp.TargetPos.y, 0.05f));
                    tween.onComplete = () =>
                    {
                        int interLastYpos = lastYPos;
                        _lstBlocks[tx][interLastYpos].SetLandedModel(tmp._model);
                        tmp.gameObject.SetActive(false);
                        tmp.IsInUsing = false;
                        if (tmpFreeze != null)
                        {
                            tmpFreeze.gameObject.SetActive(false);
                            tmpFreeze.IsInUsing = false;
                        }
                        if (tmp.IsWithRed)
                        {
                            tmp.IsWithRed = false;
                            _btnRedEnlop.transform.SetParent(_lstBlocks[tx][interLastYpos].transform);
                            _btnRedEnlop.transform.localPosition = Vector3.zero;
                            _lstBlocks[tx][interLastYpos].transform.SetAsLastSibling();
                            _lstBlocks[tx][interLastYpos].IsWithRed = true;
                        }

                    };
                    isSend = true;
                    // The search for the next empty cell starts right above ty and so reaches the
                    // source cell just emptied.
                    for (int ppcc = lastYPos - 1; ppcc >= 0; ppcc--)
                    {
                        if (_lstBlocks[tx][ppcc].IsEliminate && !_lstBlocks[tx][ppcc].IsInback)
                        {
                            DropAnim(tx, ppcc);
                            break;
                        }
                    }
                    break;
                }
            }
        }
        // Nothing above could fill ty, so a new block spawns; isSend also stays false when ty
        // itself is in the back layer, and then nothing spawns.
        if (!isSend && !_lstBlocks[tx][lastYPos].IsInback)
        {

            Block tmpFreeze = null;
            if (_lstBlocks[tx][lastYPos].IsFreeze)
            {
                tmpFreeze = GetFreezeBlk();

                tmpFreeze.transform.localPosition = _lstBlocks[tx][ty].transform.localPosition;
                tmpFreeze.gameObject.SetActive(true);
                tmpFreeze.SetFreezeMode();
            }


            Block tmp = GetTmpBlock();

            BlockModel model = new BlockModel();
            model.BT = BlockType.Color;
            // Random.Range with int bounds excludes the upper bound, so the index stays within the
            // first _colorRangeCount colours.
            model.CT = _lstColorRange[UnityEngine.Random.Range(0, _colorRangeCount)];
            tmp.SetModel(model);
            tmp.gameObject.SetActive(true);
            // A new block starts four cell heights above its target and falls into place with the
            // same tween as a moving block.
            tmp.transform.localPosition = _lstBlocks[tx][ty].transform.localPosition + new Vector3(0, (_lSpaceY + _lHeight) * 4);
            tmp.TargetPos = _lstBlocks[tx][lastYPos].transform.localPosition;
            if (_lstBlocks[tx][ty].IsWithRed)
            {
                _lstBlocks[tx][ty].IsWithRed = false;
                if (_btnRedEnlop.activeSelf)
                {
                    tmp.IsWithRed = true;
                    _btnRedEnlop.transform.SetParent(tmp.transform, true);
                    _btnRedEnlop.transform.localPosition = Vector3.zero;

                }
            }
            Sequence tween = DOTween.Sequence();
            tween.Append(tmp.transform.DOLocalMoveY(tmp.TargetPos.y, DropDelay).SetEase(Ease.InQuad).SetDelay(0.03f));
            tween.Append(tmp.transform.DOLocalMoveY(tmp.TargetPos.y + 8, 0.05f));
            tween.Append(tmp.transform.DOLocalMoveY(tmp.TargetPos.y, 0.05f));
            tween.onComplete = () =>
            {
                int interLastYpos = lastYPos;
                _lstBlocks[tx][interLastYpos].SetLandedModel(tmp._model);
                tmp.gameObject.SetActive(false);
                tmp.IsInUsing = false;
                if (tmpFreeze != null)
                {
                    tmpFreeze.gameObject.SetActive(false);
                    tmpFreeze.IsInUsing = false;
                }
                if (tmp.IsWithRed)
                {
                    tmp.IsWithRed = false;
                    _btnRedEnlop.transform.SetParent(_lstBlocks[tx][interLastYpos].transform, true);
                    _btnRedEnlop.transform.localPosition = Vector3.zero;
                    _lstBlocks[tx][interLastYpos].transform.SetAsLastSibling();
                    _lstBlocks[tx][interLastYpos].IsWithRed = true;
                }
            };

            // At row 0 there is nothing above; otherwise the next empty cell above is filled the
            // same way, one spawn at a time.
            if (lastYPos > 0)
            {
                for (int ppcc = lastYPos - 1; ppcc >= 0; ppcc--)
                {
                    if (_lstBlocks[tx][ppcc].IsEliminate && !_lstBlocks[tx][ppcc].IsInback)
                    {
                        DropAnim(tx, ppcc);
                        break;
                    }
                }
            }
        }
    }
}
