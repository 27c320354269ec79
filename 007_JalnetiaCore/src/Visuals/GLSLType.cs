namespace Jalnetia.Core.Visuals
{
    /// <summary>
    /// Type of a GLSL uniform. Documents name the members as written here.
    /// </summary>
    public enum GLSLType
    {
        None = 0,
        Void,
        Float,
        Vec2,
        Vec3,
        Vec4,
        Int,
        Ivec2,
        Ivec3,
        Ivec4,
        Bool,
        Bvec2,
        Bvec3,
        Bvec4,
        Mat2,
        Mat3,
        Mat4,
        Sampler1D,
        Sampler2D,
        Sampler3D,
        SamplerCube,
        Sampler1DShadow,
        Sampler2DShadow
    }
}
