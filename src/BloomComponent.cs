using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Jewels
{
    /// <summary>
    /// Post-processes what has been drawn to the back buffer so far: the parts brighter than
    /// BloomThreshold are kept, blurred and mixed back over the scene, each part with its own
    /// intensity and saturation.
    /// </summary>
    public class BloomComponent : DrawableGameComponent
    {
        // Taps of the blur filter; must match the array size in gaussianblur.glsl.
        const int SAMPLE_COUNT = 15;

        ContentManager content;
        SpriteBatch spriteBatch;

        Effect bloomExtractEffect;
        Effect bloomCombineEffect;
        Effect gaussianBlurEffect;

        ResolveTexture2D resolveTarget;
        RenderTarget2D renderTarget1;
        RenderTarget2D renderTarget2;

        BloomSettings settings = new BloomSettings("Default", 0.25f, 4, 1.25f, 1, 1, 1);

        public BloomComponent(Game game)
            : base(game)
        {
            content = new ContentManager(game.Services, Jewels.Game.CONTENT_DIR);
        }

        public BloomSettings Settings
        {
            get { return settings; }
            set { settings = value; }
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            bloomExtractEffect = content.Load<Effect>("bloomextract");
            bloomCombineEffect = content.Load<Effect>("bloomcombine");
            gaussianBlurEffect = content.Load<Effect>("gaussianblur");
        }

        /// <summary>
        /// Sizes the buffers to the back buffer; called on every display change, the first time
        /// from Game.LoadContent. The bloom is worked out at half size, which also widens the blur.
        /// </summary>
        public void PrepareDisplay()
        {
            PresentationParameters pp = GraphicsDevice.PresentationParameters;
            int width = pp.BackBufferWidth;
            int height = pp.BackBufferHeight;
            SurfaceFormat format = pp.BackBufferFormat;

            UnloadContent();
            resolveTarget = new ResolveTexture2D(GraphicsDevice, width, height, 1, format);
            renderTarget1 = new RenderTarget2D(GraphicsDevice, width / 2, height / 2, false, format, DepthFormat.None);
            renderTarget2 = new RenderTarget2D(GraphicsDevice, width / 2, height / 2, false, format, DepthFormat.None);
        }

        protected override void UnloadContent()
        {
            if (resolveTarget != null)
            {
                resolveTarget.Dispose();
                renderTarget1.Dispose();
                renderTarget2.Dispose();
            }
        }

        public override void Draw(GameTime gameTime)
        {
            GraphicsDevice.ResolveBackBuffer(resolveTarget);

            // Pass 1: keep what is brighter than the threshold.
            bloomExtractEffect.Parameters["BloomThreshold"].SetValue(settings.BloomThreshold);
            DrawFullscreenQuad(resolveTarget, renderTarget1, bloomExtractEffect);

            // Passes 2 and 3: blur horizontally, then vertically.
            SetBlurEffectParameters(1.0f / renderTarget1.Width, 0);
            DrawFullscreenQuad(renderTarget1, renderTarget2, gaussianBlurEffect);
            SetBlurEffectParameters(0, 1.0f / renderTarget1.Height);
            DrawFullscreenQuad(renderTarget2, renderTarget1, gaussianBlurEffect);

            // Pass 4: mix the bloom with the scene.
            EffectParameterCollection parameters = bloomCombineEffect.Parameters;
            parameters["BloomIntensity"].SetValue(settings.BloomIntensity);
            parameters["BaseIntensity"].SetValue(settings.BaseIntensity);
            parameters["BloomSaturation"].SetValue(settings.BloomSaturation);
            parameters["BaseSaturation"].SetValue(settings.BaseSaturation);
            parameters["BaseTexture"].SetValue(resolveTarget);
            DrawFullscreenQuad(renderTarget1, null, bloomCombineEffect);
        }

        void DrawFullscreenQuad(Texture2D texture, RenderTarget2D renderTarget, Effect effect)
        {
            GraphicsDevice.SetRenderTarget(renderTarget);
            Viewport viewport = GraphicsDevice.Viewport;

            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.LinearClamp, null, null, effect);
            spriteBatch.Draw(texture, new Rectangle(0, 0, viewport.Width, viewport.Height), Color.White);
            spriteBatch.End();
        }

        /// <summary>
        /// Gaussian weights for the blur, with offsets one texel apart along (dx, dy); the
        /// offsets between texels let linear filtering read two texels in one tap.
        /// </summary>
        void SetBlurEffectParameters(float dx, float dy)
        {
            float[] sampleWeights = new float[SAMPLE_COUNT];
            Vector2[] sampleOffsets = new Vector2[SAMPLE_COUNT];

            sampleWeights[0] = ComputeGaussian(0);
            float totalWeights = sampleWeights[0];

            for (int i = 0; i < SAMPLE_COUNT / 2; i++)
            {
                float weight = ComputeGaussian(i + 1);
                sampleWeights[i * 2 + 1] = weight;
                sampleWeights[i * 2 + 2] = weight;
                totalWeights += weight * 2;

                Vector2 delta = new Vector2(dx, dy) * (i * 2 + 1.5f);
                sampleOffsets[i * 2 + 1] = delta;
                sampleOffsets[i * 2 + 2] = -delta;
            }

            for (int i = 0; i < SAMPLE_COUNT; i++)
                sampleWeights[i] /= totalWeights;

            gaussianBlurEffect.Parameters["SampleWeights"].SetValue(sampleWeights);
            gaussianBlurEffect.Parameters["SampleOffsets"].SetValue(sampleOffsets);
        }

        float ComputeGaussian(float n)
        {
            float theta = settings.BlurAmount;
            return (float)((1.0 / Math.Sqrt(2 * Math.PI * theta)) * Math.Exp(-(n * n) / (2 * theta * theta)));
        }
    }
}
