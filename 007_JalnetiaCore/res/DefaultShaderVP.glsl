// Default vertex shader of DefaultShaderMaterialNode. The node puts its defines (numberOfLights,
// DIFFUSEMAPPING, ...) in front of this text.
varying vec3 normal;
varying vec3 eyePosition;

void main()
{
    vec4 position = gl_ModelViewMatrix * gl_Vertex;
    eyePosition = position.xyz;
    normal = normalize(gl_NormalMatrix * gl_Normal);
    gl_TexCoord[0] = gl_MultiTexCoord0;
    gl_Position = gl_ProjectionMatrix * position;
}
