using System;
using Microsoft.Xna.Framework;

namespace sknmdl
{
    /// <summary>
    /// Plays one clip of a SkinningData at a time and computes the skin transforms that the
    /// skinned effect takes as xBones.
    /// </summary>
    public class AnimationPlayer
    {
        private SkinningData m_skinningData;
        private AnimationClip m_currentClip;
        private TimeSpan m_tsCurrentTime;

        private Matrix[] m_amBoneTransforms;
        private Matrix[] m_amWorldTransforms;
        private Matrix[] m_amSkinTransforms;

        public AnimationPlayer(SkinningData skinningData)
        {
            m_skinningData = skinningData;

            int iBones = skinningData.BindPose.Count;
            m_amBoneTransforms = new Matrix[iBones];
            m_amWorldTransforms = new Matrix[iBones];
            m_amSkinTransforms = new Matrix[iBones];
            for (int i = 0; i < iBones; i++)
                m_amSkinTransforms[i] = Matrix.Identity;
        }

        /// <summary>
        /// Makes the clip current and starts it from its beginning.
        /// </summary>
        public void StartClip(AnimationClip clip)
        {
            m_currentClip = clip;
            m_tsCurrentTime = TimeSpan.Zero;
        }

        /// <summary>
        /// Moves the clip's time by time x fSpeed (backwards if bBackwards), or sets it to time when
        /// bRelativeToCurrentTime is false, looping within the clip. Then each bone takes its latest
        /// keyframe at or before that time, and the transforms follow the parent chain from mRoot.
        /// </summary>
        public void Update(TimeSpan time, bool bRelativeToCurrentTime, Matrix mRoot, bool bBackwards, float fSpeed)
        {
            if (m_currentClip == null)
                throw new InvalidOperationException("AnimationPlayer.Update was called before StartClip");

            long lStep = (long)(time.Ticks * (double)fSpeed);
            if (bBackwards)
                lStep = -lStep;
            long lTime = bRelativeToCurrentTime ? m_tsCurrentTime.Ticks + lStep : lStep;

            long lDuration = m_currentClip.Duration.Ticks;
            if (lDuration > 0)
            {
                lTime %= lDuration;
                if (lTime < 0)
                    lTime += lDuration;
            }
            else
                lTime = 0;
            m_tsCurrentTime = TimeSpan.FromTicks(lTime);

            m_skinningData.BindPose.CopyTo(m_amBoneTransforms);
            foreach (Keyframe keyframe in m_currentClip.Keyframes)
            {
                if (keyframe.Time > m_tsCurrentTime)
                    break;
                m_amBoneTransforms[keyframe.Bone] = keyframe.Transform;
            }

            for (int i = 0; i < m_amBoneTransforms.Length; i++)
            {
                int iParent = m_skinningData.SkeletonHierarchy[i];
                Matrix mParent = iParent < 0 ? mRoot : m_amWorldTransforms[iParent];
                m_amWorldTransforms[i] = m_amBoneTransforms[i] * mParent;
                m_amSkinTransforms[i] = m_skinningData.InverseBindPose[i] * m_amWorldTransforms[i];
            }
        }

        public AnimationClip CurrentClip
        {
            get { return m_currentClip; }
        }

        public Matrix[] SkinTransforms
        {
            get { return m_amSkinTransforms; }
        }
    }
}
