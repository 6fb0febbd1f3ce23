#ifdef GL_ES
precision mediump float;
#endif

// Bloom, passes 2 and 3: a weighted sum of 15 taps along one axis.
uniform vec4 SampleOffsets[15];
uniform vec4 SampleWeights[15];
uniform sampler2D SpriteTexture;

varying vec4 vTexCoord0;

void main()
{
    vec4 c = vec4(0.0);
    for (int i = 0; i < 15; i++)
        c += texture2D(SpriteTexture, vTexCoord0.xy + SampleOffsets[i].xy) * SampleWeights[i].x;
    gl_FragColor = c;
}
