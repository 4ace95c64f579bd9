using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace sknmdl
{
    /// <summary>
    /// The skeleton and the animation clips of a skinned model, carried in its Model.Tag. Bones
    /// are listed parents first: SkeletonHierarchy holds each bone's parent, -1 for the root.
    /// </summary>
    public class SkinningData
    {
        public Dictionary<string, AnimationClip> AnimationClips;
        public List<Matrix> BindPose;
        public List<Matrix> InverseBindPose;
        public List<int> SkeletonHierarchy;
    }
}
