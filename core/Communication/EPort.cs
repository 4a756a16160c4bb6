namespace MovieMaker.Communication
{
    /// <summary>The engine processes, one per port; the value is the TCP port.</summary>
    public enum EPort
    {
        PORT_PREVIEW = 37001,
        PORT_EXPORT = 37002,
        PORT_ADVANCE = 37003
    }
}
