namespace Managers
{
    /// <summary>
    /// How background music passes from the current clip to the next one. BackgroundMusic only
    /// declares a field of this type, so no kinds are listed.
    /// </summary>
    public enum MusicTransition
    {
    }
}
