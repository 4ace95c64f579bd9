using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace sknmdl
{
    /// <summary>
    /// One animation: its duration and its keyframes, sorted by time.
    /// </summary>
    public class AnimationClip
    {
        public TimeSpan Duration;
        public List<Keyframe> Keyframes;
    }

    /// <summary>
    /// The transform of one bone, relative to its parent, from Time on.
    /// </summary>
    public class Keyframe
    {
        public int Bone;
        public TimeSpan Time;
        public Matrix Transform;
    }
}
