/// <summary>
/// Block colours. Values start at 1, since the colour skins in Block.LstSkinName are indexed by
/// CT - 1; 0 is left for "no colour". The stage config's goal keys r, p, y, b, g and gold are the
/// members in this order.
/// </summary>
public enum ColorType
{
    Red = 1,
    Purple,
    Yellow,
    Blue,
    Green,
    Gold,
}
