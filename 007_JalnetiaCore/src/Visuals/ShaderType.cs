namespace Jalnetia.Core.Visuals
{
    /// <summary>
    /// Program slot of a shader. The values are the shader types the renderer is given.
    /// </summary>
    public enum ShaderType
    {
        Vertex = 1,
        Fragment = 2,
        Primitive = 3
    }
}
