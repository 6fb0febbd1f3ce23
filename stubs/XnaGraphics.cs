// Stand-in for the XNA 3.1 graphics members that MonoGame no longer has: SpriteBlendMode,
// SaveStateMode and the SpriteBatch.Begin overloads that take them, Effect and EffectPass
// Begin/End, ResolveTexture2D, GraphicsDevice.ResolveBackBuffer and Texture2D.Save. Each member
// hands on to MonoGame.
using System.IO;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum SpriteBlendMode { None, AlphaBlend, Additive }

    public enum SaveStateMode { None, SaveState }

    public enum ImageFileFormat { Png }

    /// <summary>
    /// A texture that receives a copy of the back buffer through GraphicsDevice.ResolveBackBuffer.
    /// </summary>
    public class ResolveTexture2D : Texture2D
    {
        public ResolveTexture2D(GraphicsDevice device, int width, int height, int levels, SurfaceFormat format)
            : base(device, width, height, levels > 1, format)
        {
        }
    }

    public static class Xna31Extensions
    {
        // The batch and settings of the last XNA-style Begin, and the effect begun last: an
        // effect pass begun inside an open batch restarts that batch with the effect, since
        // MonoGame applies an effect only when it is handed to SpriteBatch.Begin.
        static SpriteBatch openBatch;
        static SpriteSortMode openSort;
        static BlendState openBlend;
        static Matrix openMatrix;
        static Effect currentEffect;
        // Reused by every resolve of the same size, so a frame does not allocate a screenful.
        static Color[] backBufferData = new Color[0];

        public static void Begin(this SpriteBatch spriteBatch, SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode)
        {
            Begin(spriteBatch, blendMode, sortMode, stateMode, Matrix.Identity);
        }

        public static void Begin(this SpriteBatch spriteBatch, SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode, Matrix transformMatrix)
        {
            openBatch = spriteBatch;
            openSort = sortMode;
            openMatrix = transformMatrix;
            // XNA 3.1 blends colours that are not premultiplied by their alpha.
            openBlend = blendMode == SpriteBlendMode.None ? BlendState.Opaque
                : blendMode == SpriteBlendMode.Additive ? BlendState.Additive : BlendState.NonPremultiplied;
            spriteBatch.Begin(sortMode, openBlend, null, null, null, null, transformMatrix);
        }

        /// <summary>
        /// XNA 3.1 effects sample the textures set on the device's stages; MonoGame's sample
        /// their texture parameters, so the stages are handed on to those, in order.
        /// </summary>
        public static void Begin(this Effect effect)
        {
            currentEffect = effect;
            int stage = 0;
            foreach (EffectParameter parameter in effect.Parameters)
                if (parameter.ParameterType == EffectParameterType.Texture2D)
                    parameter.SetValue(effect.GraphicsDevice.Textures[stage++]);
        }

        public static void End(this Effect effect)
        {
            currentEffect = null;
        }

        public static void Begin(this EffectPass pass)
        {
            openBatch.End();
            openBatch.Begin(openSort, openBlend, null, null, null, currentEffect, openMatrix);
        }

        public static void End(this EffectPass pass)
        {
        }

        public static void ResolveBackBuffer(this GraphicsDevice device, ResolveTexture2D target)
        {
            if (backBufferData.Length != target.Width * target.Height)
                backBufferData = new Color[target.Width * target.Height];
            device.GetBackBufferData(new Rectangle(0, 0, target.Width, target.Height), backBufferData, 0, backBufferData.Length);
            target.SetData(backBufferData);
        }

        public static void Save(this Texture2D texture, string fileName, ImageFileFormat format)
        {
            using (FileStream stream = File.Create(fileName))
                texture.SaveAsPng(stream, texture.Width, texture.Height);
        }
    }
}
