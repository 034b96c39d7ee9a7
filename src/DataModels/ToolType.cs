namespace lornenor.DataModels
{
    /// <summary>
    /// Tool kind used to split tools into drills and end mills; any other value is ignored by
    /// classification.
    /// </summary>
    public enum ToolType
    {
        Drill, Endmill
    }
}
