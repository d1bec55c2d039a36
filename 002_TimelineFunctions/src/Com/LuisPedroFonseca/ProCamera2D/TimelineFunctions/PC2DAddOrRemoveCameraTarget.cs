namespace Com.LuisPedroFonseca.ProCamera2D
{
    /// <summary>
    /// Add is 0 and Remove is 1, so reordering changes stored values.
    /// </summary>
    public enum PC2DAddOrRemoveCameraTarget
    {
        Add,
        Remove,
    }
}
