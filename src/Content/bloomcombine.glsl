#ifdef GL_ES
precision mediump float;
#endif

// Bloom, pass 4: mixes the blurred bloom (texture 0) over the scene (texture 1), each with its
// own intensity and saturation.
uniform vec4 BloomIntensity;
uniform vec4 BaseIntensity;
uniform vec4 BloomSaturation;
uniform vec4 BaseSaturation;
uniform sampler2D SpriteTexture;
uniform sampler2D BaseTexture;

varying vec4 vTexCoord0;

vec4 AdjustSaturation(vec4 color, float saturation)
{
    float grey = dot(color.rgb, vec3(0.3, 0.59, 0.11));
    return vec4(mix(vec3(grey), color.rgb, saturation), color.a);
}

void main()
{
    vec4 bloom = AdjustSaturation(texture2D(SpriteTexture, vTexCoord0.xy), BloomSaturation.x) * BloomIntensity.x;
    vec4 base = AdjustSaturation(texture2D(BaseTexture, vTexCoord0.xy), BaseSaturation.x) * BaseIntensity.x;
    // Darken the scene where the bloom is bright, so that it does not burn out.
    base *= (1.0 - clamp(bloom, 0.0, 1.0));
    gl_FragColor = vec4((base + bloom).rgb, 1.0);
}
