/*
 * Tests skeletal animation playback in two ways. The first test runs the real game from a script
 * and, at each "# act" point, reads the player's current clip through reflection. The other tests
 * build a tiny two-bone skeleton by hand and step an AnimationPlayer directly. Key and NewPlayer
 * build that data, and Step advances time and returns bone 0's Y translation for the asserts.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using sknmdl;
using Xunit;

namespace Inject.Tests
{
    public class AnimationTests
    {
        [Fact]
        public void MovingSwitchesThePlayersClipFromWaitToRunningAndBack()
        {
            List<string> clips = new List<string>();
            // The action runs three times: before any input, after W has been held for 1 s, and
            // after two more seconds of waiting. That yields Wait, Running, Wait.
            string output = GameScript.Run(GameScript.StartGame + "# act\nhold W 1\n# act\nshow\nwait 2\n# act\n", core =>
            {
                SkinningData data = (SkinningData)Mod.test.Tag;
                // Both private fields are looked up by name, so renaming m_aChar or m_apPlayer
                // breaks this test at run time rather than at compile time.
                object character = typeof(Player).GetField("m_aChar", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(core.Game.Player);
                AnimationPlayer player = (AnimationPlayer)typeof(AnimatedCharacter).GetField("m_apPlayer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(character);
                // The clip's name is found by comparing every stored clip with CurrentClip. A
                // frame whose clip matches none adds nothing, and the length check below then
                // fails.
                foreach (KeyValuePair<string, AnimationClip> clip in data.AnimationClips)
                    if (clip.Value == player.CurrentClip)
                        clips.Add(clip.Key);
            });
            Assert.Equal(new[] { "Wait", "Running", "Wait" }, clips);
            Assert.Contains("model Models\\the_char", output);
        }

        private static Keyframe Key(int iBone, double fSeconds, float fY)
        {
            return new Keyframe { Bone = iBone, Time = TimeSpan.FromSeconds(fSeconds), Transform = Matrix.CreateTranslation(new Vector3(0, fY, 0)) };
        }

        /// <summary>Two bones, the second a child of the first, and a 1 s clip that moves the first bone to y = 0, 1, 2, 3 at each quarter second.</summary>
        private static AnimationPlayer NewPlayer(out AnimationClip clip)
        {
            // Bone 0 has keys only at 0, 0.25, 0.5 and 0.75 s, and bone 1 has a single key at 0 s.
            // The asserts expect the value of the last key passed, not a blend: 0.3 s gives 1, not
            // 1.2.
            clip = new AnimationClip
            {
                Duration = TimeSpan.FromSeconds(1),
                Keyframes = new List<Keyframe> { Key(0, 0, 0), Key(1, 0, 10), Key(0, 0.25, 1), Key(0, 0.5, 2), Key(0, 0.75, 3) }
            };
            // Bone 1's parent is bone 0 (-1 marks the root), and its inverse bind pose subtracts
            // the 10 that its key adds.
            SkinningData data = new SkinningData
            {
                AnimationClips = new Dictionary<string, AnimationClip> { { "Clip", clip } },
                BindPose = new List<Matrix> { Matrix.Identity, Matrix.Identity },
                InverseBindPose = new List<Matrix> { Matrix.Identity, Matrix.CreateTranslation(new Vector3(0, -10, 0)) },
                SkeletonHierarchy = new List<int> { -1, 0 }
            };
            AnimationPlayer player = new AnimationPlayer(data);
            player.StartClip(clip);
            return player;
        }

        /// <summary>
        /// The root transform is always identity here, so M42 of skin transform 0 is just bone 0's
        /// keyed Y.
        /// </summary>
        private static float Step(AnimationPlayer player, double fSeconds, bool bBackwards = false, float fSpeed = 1f)
        {
            player.Update(TimeSpan.FromSeconds(fSeconds), true, Matrix.Identity, bBackwards, fSpeed);
            return player.SkinTransforms[0].M42;
        }

        [Fact]
        public void TimeAdvancesByTheSpeedAndWrapsBothWays()
        {
            AnimationClip clip;
            AnimationPlayer player = NewPlayer(out clip);
            Assert.Equal(1f, Step(player, 0.3));
            // 0.3 + 0.5 = 0.8 s, past the last key at 0.75, so the result is 3.
            Assert.Equal(3f, Step(player, 0.5));
            Assert.Equal(0f, Step(player, 0.2));          // 1.0 s wraps to 0
            // Speed 5 turns 0.1 s into 0.5 s, landing on the key at 0.5.
            Assert.Equal(2f, Step(player, 0.1, fSpeed: 5f));
            Assert.Equal(0f, Step(player, 0.3, true));    // 0.5 - 0.3 = 0.2
            Assert.Equal(3f, Step(player, 0.4, true));    // 0.2 - 0.4 wraps to 0.8

            // Restarting the same clip resets time to 0. Without the reset, 0.8 + 0.1 = 0.9 s
            // would give 3 instead of 0.
            player.StartClip(clip);
            Assert.Same(clip, player.CurrentClip);
            Assert.Equal(0f, Step(player, 0.1));
        }

        [Fact]
        public void RootAndParentChainReachTheSkinTransforms()
        {
            AnimationClip clip;
            AnimationPlayer player = NewPlayer(out clip);
            // At 0.5 s bone 0's key puts it at y = 2, and the root transform adds x = 100 to every
            // bone.
            player.Update(TimeSpan.FromSeconds(0.5), true, Matrix.CreateTranslation(new Vector3(100, 0, 0)), false, 1f);
            Matrix[] skin = player.SkinTransforms;
            Assert.Equal(new Vector3(100, 2, 0), skin[0].Translation);
            // Bone 1 sits 10 above bone 0, and its inverse bind pose takes those 10 back off.
            Assert.Equal(new Vector3(100, 2, 0), skin[1].Translation);
        }
    }
}
