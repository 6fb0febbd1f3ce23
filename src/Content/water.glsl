#ifdef GL_ES
precision mediump float;
#endif

// Water: shifts the background by a bump map that scrolls with WaterScroll; the shift fades in
// below the horizon so that the sky stays still.
uniform vec4 WaterScroll;
uniform sampler2D SpriteTexture;
uniform sampler2D BumpTexture;

varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
    vec2 uv = vTexCoord0.xy;
    vec2 bump = texture2D(BumpTexture, uv * 2.0 + WaterScroll.xy).xy - 0.5;
    uv += bump * 0.03 * smoothstep(0.55, 0.7, uv.y);
    gl_FragColor = texture2D(SpriteTexture, uv) * vFrontColor;
}
