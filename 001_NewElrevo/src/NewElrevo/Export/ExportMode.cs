namespace NewElrevo.Export
{
    /// <summary>
    /// None is the default value, so an unset mode reads as None.
    /// </summary>
    public enum ExportMode
    {
        None,

        Demo,

        Quality,
    }
}
