using System.Collections.Generic;
using DG.Tweening;
using Managers;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A board cell; the same prefab also serves as goal icon, falling copy, ice overlay and back
/// tile. MainUI owns the rules and reads and changes the state kept here. Pictures come from the
/// "fish" atlas: a colour block by its colour's skin name, any other type by its BlockType name in
/// lower case, the ice as "freeze" and the back tile as "back".
/// </summary>
public class Block : MonoBehaviour
{
    /// <summary>
    /// One Spine skin per colour, indexed by CT - 1: the break effect's skins, and the names of
    /// the colour blocks' sprites.
    /// </summary>
    public static readonly List<string> LstSkinName = new List<string> { "hong", "zi", "huang", "lan", "lv", "jin" };

    [SerializeField]
    private Image _img;
    [SerializeField]
    private Image _imgFreeze;

    public BlockModel _model;
    private bool _isTip;

    /// <summary>
    /// The cell is empty: cleared, or its block fell away. The model keeps the old block's type
    /// and colour until a block lands here.
    /// </summary>
    public bool IsEliminate { get; private set; }
    /// <summary>
    /// Visited by the CheckBlockEliminaty search running now. A search runs within one frame, so the
    /// mark lapses with it (or at StopTip): left standing, the envelope scan's marks hid its group
    /// from the hint scan that follows, which then opened the stuck guide on a board with a move.
    /// </summary>
    public bool IsMark { get { return _markFrame == Time.frameCount; } }
    private int _markFrame = -1;
    /// <summary>
    /// The cell is under ice: it takes no taps, and the ice stays with the cell when its block
    /// falls away, so the next block landing here is frozen too.
    /// </summary>
    public bool IsFreeze { get; private set; }
    public bool IsInUsing { get; set; }
    public bool IsWithRed { get; set; }
    public Vector3 TargetPos { get; set; }

    /// <summary>
    /// A cell outside the board (BlockType None): never filled, blocks fall past it.
    /// </summary>
    public bool IsInback
    {
        get { return _model.BT == BlockType.None; }
    }

    /// <summary>
    /// Lays out a cell from the config, a goal icon or a falling copy, and shows it. A Freeze cell
    /// is a block of colour CT under ice: it becomes Color with IsFreeze set.
    /// </summary>
    public void SetModel(BlockModel model)
    {
        _model = model;
        IsFreeze = model.BT == BlockType.Freeze;
        if (IsFreeze)
        {
            model.BT = BlockType.Color;
        }
        IsEliminate = false;
        StopTip();
        gameObject.SetActive(true);
        Refresh();
    }

    /// <summary>
    /// A fallen block lands here: the cell takes its type, colour and IsTmpProp and keeps its own
    /// position, ice and red envelope.
    /// </summary>
    public void SetLandedModel(BlockModel model)
    {
        _model = new BlockModel { X = _model.X, Y = _model.Y, BT = model.BT, CT = model.CT, IsTmpProp = model.IsTmpProp };
        IsEliminate = false;
        StopTip();
        Refresh();
    }

    /// <summary>
    /// Empties the cell once; later calls do nothing. A clear breaks the ice with the block and
    /// reports a colour or Xz block to GtrDel. With isDrop the block only fell away: the ice stays
    /// with the cell (MainUI covers it with an overlay meanwhile) and nothing is counted.
    /// </summary>
    public void Eliminate(bool isDrop = false)
    {
        if (IsEliminate)
        {
            return;
        }
        IsEliminate = true;
        StopTip();
        Refresh();
        if (isDrop)
        {
            return;
        }
        IsFreeze = false;
        if (_model.BT == BlockType.Color || _model.BT == BlockType.Xz)
        {
            bool isXz = _model.BT == BlockType.Xz;
            GameManager.Instance.GtrDel?.Invoke(isXz ? default(ColorType) : _model.CT, isXz);
        }
    }

    /// <summary>
    /// Marks the cell for the search; isTips also starts the hint, a looping shake of the picture.
    /// </summary>
    public void StartTip(bool isTips)
    {
        _markFrame = Time.frameCount;
        if (isTips && !_isTip)
        {
            _isTip = true;
            _img.transform.DOShakeScale(1, 0.2f, 4, 90, true).SetLoops(-1);
        }
    }

    public void StopTip()
    {
        _markFrame = -1;
        if (_isTip)
        {
            _isTip = false;
            _img.transform.DOKill();
            _img.transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Turns the cell into a special of type bt, showing it again if the tapped cell was just
    /// cleared.
    /// </summary>
    public void ChangeBlockType(BlockType bt)
    {
        _model.BT = bt;
        IsEliminate = false;
        StopTip();
        Refresh();
    }

    /// <summary>
    /// True for a standing colour block, not under ice, not already picked for a leftover step.
    /// </summary>
    public bool Nice()
    {
        return !IsEliminate && !IsFreeze && _model.BT == BlockType.Color && !_model.IsTmpProp;
    }

    /// <summary>
    /// Shows only the ice: the overlay left where a frozen cell's block is falling from or into.
    /// </summary>
    public void SetFreezeMode()
    {
        IsFreeze = true;
        _img.gameObject.SetActive(false);
        ShowIce(true);
    }

    public void SetUnFreeze()
    {
        IsFreeze = false;
        ShowIce(false);
    }

    public void SetBack()
    {
        _img.gameObject.SetActive(true);
        _img.sprite = AssetManager.Instance.GetFishByName("back");
        ShowIce(false);
    }

    void Refresh()
    {
        bool isShow = !IsEliminate && _model.BT != BlockType.None;
        _img.gameObject.SetActive(isShow);
        if (isShow)
        {
            string name = _model.BT == BlockType.Color ? LstSkinName[(int)_model.CT - 1] : _model.BT.ToString().ToLower();
            _img.sprite = AssetManager.Instance.GetFishByName(name);
        }
        ShowIce(IsFreeze && !IsEliminate);
    }

    void ShowIce(bool isShow)
    {
        _imgFreeze.gameObject.SetActive(isShow);
        if (isShow)
        {
            _imgFreeze.sprite = AssetManager.Instance.GetFishByName("freeze");
        }
    }
}
