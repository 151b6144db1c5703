namespace PvGUIDotNet
{
    /// <summary>
    /// The ROI handle under the mouse: none, an edge, a corner or the centre (move).
    /// </summary>
    public enum AnchorEnum
    {
        ANCHOR_NONE,
        ANCHOR_N,
        ANCHOR_S,
        ANCHOR_E,
        ANCHOR_W,
        ANCHOR_NE,
        ANCHOR_NW,
        ANCHOR_SE,
        ANCHOR_SW,
        ANCHOR_CENTER
    }
}
