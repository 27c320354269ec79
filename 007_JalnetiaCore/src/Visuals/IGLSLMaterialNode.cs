namespace Jalnetia.Core.Visuals
{
    /// <summary>
    /// A GLSL program material: its uniforms by name and the last log the renderer gave.
    /// </summary>
    public interface IGLSLMaterialNode
    {
        void SetUniformValue(string name, object value);

        object GetUniformValue(string name);

        string LastLog { get; }
    }
}
