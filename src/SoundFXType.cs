// Index of an entry in SoundBank.soundFx
public enum SoundFXType
{
    /// <summary>
    /// Each value must match an index in SoundBank.soundFx, so keep the numbers explicit.
    /// </summary>
    explosion = 0
}
