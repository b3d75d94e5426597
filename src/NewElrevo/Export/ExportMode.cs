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

        // Names the export view models set for the same modes.
        Full = Quality,
        Normal = None,
    }
}
