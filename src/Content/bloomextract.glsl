#ifdef GL_ES
precision mediump float;
#endif

// Bloom, pass 1: keeps only what is brighter than BloomThreshold.
uniform vec4 BloomThreshold;
uniform sampler2D SpriteTexture;

varying vec4 vTexCoord0;

void main()
{
    vec4 c = texture2D(SpriteTexture, vTexCoord0.xy);
    gl_FragColor = clamp((c - BloomThreshold.x) / (1.0 - BloomThreshold.x), 0.0, 1.0);
}
