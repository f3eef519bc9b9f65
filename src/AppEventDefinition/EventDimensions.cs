namespace MelraZo.AppEventDefinition
{
    /// <summary>
    /// The byte value is the custom dimension index for GA and, as a decimal string, the dimension
    /// key for BigData.
    /// </summary>
    public enum EventDimensions : byte
    {
        OldVersion = 1,
    }
}
