namespace Slipways.General.Audio
{
    /// <summary>
    /// Exclusion groups shared by sounds of one kind: a sound played in a group cuts off the
    /// group's earlier one (see SoundRequest.Exclude).
    /// </summary>
    public static class AudioChannel
    {
        public const string Interface = "ui";
    }
}
