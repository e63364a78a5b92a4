namespace Managers
{
    /// <summary>
    /// How background music passes from the current clip to the next one (BackgroundMusic), over
    /// its TransitionDuration.
    /// </summary>
    public enum MusicTransition
    {
        /// <summary>The next clip starts at once; the duration is not used.</summary>
        Swift,
        /// <summary>The current clip fades out, then the next one fades in.</summary>
        LinearFade,
        /// <summary>The current clip fades out while the next one fades in.</summary>
        CrossFade
    }
}
