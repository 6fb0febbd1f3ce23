using System;

namespace Jewels
{
    #region BloomSettings
    /// <summary>
    /// Parameters for a bloom post-process pass; the fields are public and unchecked, so callers
    /// must keep them within the ranges described below.
    /// </summary>
    public class BloomSettings
    {
        // Controls how bright a pixel needs to be before it will bloom.
        // Zero makes everything bloom equally, while higher values select
        // only brighter colors. Somewhere between 0.25 and 0.5 is good.
        public float BloomThreshold;


        // Controls how much blurring is applied to the bloom image.
        // The typical range is from 1 up to 10 or so.
        public float BlurAmount;


        // Controls the amount of the bloom and base images that
        // will be mixed into the final scene. Range 0 to 1.
        public float BloomIntensity;
        /// <summary>
        /// Weight of the original scene in the final mix, taking the same 0 to 1 range as
        /// BloomIntensity.
        /// </summary>
        public float BaseIntensity;


        // Independently control the color saturation of the bloom and
        // base images. Zero is totally desaturated, 1.0 leaves saturation
        // unchanged, while higher values increase the saturation level.
        public float BloomSaturation;
        public float BaseSaturation;

        public BloomSettings(string name, float bloomThreshold, float blurAmount,
                                   float bloomIntensity, float baseIntensity,
                                   float bloomSaturation, float baseSaturation)
        {
            Name = name;

            BloomThreshold = bloomThreshold;
            BlurAmount = blurAmount;
            BloomIntensity = bloomIntensity;
            BaseIntensity = baseIntensity;
            BloomSaturation = bloomSaturation;
            BaseSaturation = baseSaturation;
        }
        public readonly string Name;
    }
    #endregion
}
