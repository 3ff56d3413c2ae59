namespace UltraNightmare
{
    /// <summary>
    /// How a run may be saved. The run panel casts the SaveType dropdown index to it, so the order
    /// is the order of the dropdown's options.
    /// </summary>
    public enum SaveTypeEnum
    {
        NO_SAVE,
        PER_ACT,
        PER_LAYER
    }
}
