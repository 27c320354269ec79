namespace Jalnetia.Core.Visuals
{
    /// <summary>
    /// Comparison that decides whether a fragment passes the depth test.
    /// </summary>
    public enum DepthFunction
    {
        NEVER = 0,
        LESS,
        EQUAL,
        LEQUAL,
        GREATER,
        NOTEQUAL,
        GEQUAL,
        ALWAYS
    }
}
