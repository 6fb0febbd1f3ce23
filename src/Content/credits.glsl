#ifdef GL_ES
precision mediump float;
#endif

// Credits: distorts the captured screen by the distortion map, moved along by Phase.
uniform vec4 Phase;
uniform sampler2D SpriteTexture;
uniform sampler2D DistortionTexture;

varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
    vec2 uv = vTexCoord0.xy;
    vec2 shift = texture2D(DistortionTexture, uv + Phase.xy).xy - 0.5;
    gl_FragColor = texture2D(SpriteTexture, uv + shift * 0.04) * vFrontColor;
}
