/// <summary>
/// Lazily created singleton exposing a GtrDel delegate taking a ColorType and a flag; assigning
/// null to Instance makes the next read create another.
/// </summary>
public class GameManager
{
    private static GameManager instance;

    public GameTargetRefresh GtrDel;

    public static GameManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameManager();
            }
            return instance;
        }
        set
        {
            instance = value;
        }
    }

    public void Init()
    {

    }

    public delegate void GameTargetRefresh(ColorType ct, bool isXz);
}
