/// <summary>
/// One cell of a level, as a "blk" entry of the "stage" config maps onto it with JsonMapper:
/// X is the column from the left, Y the row from the top, BT and CT plain ints (LitJson turns an
/// int into an enum field by itself). IsTmpProp marks a block already picked to become a special
/// for a leftover step at the end of a level.
/// </summary>
public class BlockModel
{
    public int X;
    public int Y;
    public BlockType BT;
    public ColorType CT;
    public bool IsTmpProp;
}
