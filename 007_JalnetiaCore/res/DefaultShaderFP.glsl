// Default fragment shader of DefaultShaderMaterialNode: the material colours lit by the first
// numberOfLights lights, with the diffuse map and alpha when their defines are set.
uniform vec4 materialDiffuse;
uniform vec4 materialSpecular;
uniform vec4 materialAmbient;
uniform float materialShininess;
uniform float materialSpecularity;
uniform float materialOpacity;
#ifdef DIFFUSEMAPPING
uniform sampler2D diffuseTexture1;
#endif

varying vec3 normal;
varying vec3 eyePosition;

void main()
{
    vec3 n = normalize(normal);
    vec3 view = normalize(-eyePosition);
    vec4 diffuse = materialDiffuse;
#ifdef DIFFUSEMAPPING
    diffuse *= texture2D(diffuseTexture1, gl_TexCoord[0].st);
#endif
    vec3 color = materialAmbient.rgb;
    for (int i = 0; i < numberOfLights; ++i)
    {
        vec3 toLight = normalize(gl_LightSource[i].position.xyz - eyePosition * gl_LightSource[i].position.w);
        float lambert = max(dot(n, toLight), 0.0);
        float highlight = pow(max(dot(n, normalize(toLight + view)), 0.0), materialShininess);
        color += diffuse.rgb * gl_LightSource[i].diffuse.rgb * lambert;
        color += materialSpecular.rgb * gl_LightSource[i].specular.rgb * highlight * materialSpecularity;
    }
    float alpha = 1.0;
#ifdef USEALPHA
    alpha = diffuse.a * materialOpacity;
#endif
    gl_FragColor = vec4(color, alpha);
}
