/*
 * Checks the game's sound cues by reading its private playingSounds list through GameDriver's
 * Field helper, which fetches a field by name from the given object. Each test clears that list
 * before acting, so any cues already there do not affect the counts or indexes that follow.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;
using Xunit;

namespace Jewels.Tests
{
    public class SoundTests
    {
        [Fact]
        public void EveryCuePlaysAndIsDroppedOnceStopped()
        {
            using (GameDriver driver = new GameDriver())
            {
                List<Cue> playing = driver.Field<List<Cue>>(driver.Game, "playingSounds");
                playing.Clear();
                foreach (string cue in new[] { "gameover", "nextlevel", "menuselect", "menuselect2", "drop1", "drop2", "illegal_move", "remove", "typing" })
                    driver.Game.PlaySound(cue);
                // Nine cue names are played, so every one of them must add its own cue and be
                // playing at once.
                Assert.Equal(9, playing.Count);
                Assert.All(playing, cue => Assert.True(cue.IsPlaying));

                // Stepping until the list is empty shows that finished cues are removed from it.
                driver.StepUntil(() => playing.Count == 0, 100, 50);
            }
        }

        [Fact]
        public void RemoveCueRisesInPitchWithTheChain()
        {
            using (GameDriver driver = new GameDriver())
            {
                List<Cue> playing = driver.Field<List<Cue>>(driver.Game, "playingSounds");
                playing.Clear();
                float[] pitch = new float[2];
                for (int i = 0; i < 2; i++)
                {
                    // The second argument is 0 on the first pass and 100 on the second; only the
                    // second may raise the pitch.
                    driver.Game.PlaySound("remove", i * 100);
                    // The pitch is read from the cue's _curSound and its _wave instance, which
                    // holds the value that was actually set.
                    object sound = driver.Field<object>(playing[i], "_curSound");
                    pitch[i] = driver.Field<SoundEffectInstance>(sound, "_wave").Pitch;
                }
                Assert.Equal(0f, pitch[0]);
                Assert.True(pitch[1] > 0.2f);
            }
        }

        [Fact]
        public void NoCuesAtVolumeZero()
        {
            using (GameDriver driver = new GameDriver())
            {
                List<Cue> playing = driver.Field<List<Cue>>(driver.Game, "playingSounds");
                // Volume is set to zero before the list is cleared, so only the calls below could
                // add cues.
                driver.Game.SettingsEventHandler("", "SLIDER_VOLUME", 0);
                playing.Clear();
                driver.Game.PlaySound("menuselect");
                driver.Game.PlaySound("remove", 25);
                Assert.Empty(playing);
            }
        }
    }
}
