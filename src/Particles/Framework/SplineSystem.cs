/*
 * Declares a particle struct that pairs a CartesianParticle with spline-following values, each
 * behind a plain get/set property with no checks, and an empty abstract class SplineSystem.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Inject.Particles.Framework
{
    struct SplineParticle
    {
        CartesianParticle m_pPar;
        float m_u;
        float m_a;
        float m_h;
        int m_iSpline;
        float m_fSplinePos;

        /// <summary>
        /// Because the struct is a value type, the getter returns a copy. To change the particle,
        /// read it, edit it and assign it back.
        /// </summary>
        public CartesianParticle Particle
        {
            get
            {
                return m_pPar;
            }
            set
            {
                m_pPar = value;
            }
        }

        public float U
        {
            get
            {
                return m_u;
            }
            set
            {
                m_u = value;
            }
        }

        public float A
        {
            get
            {
                return m_a;
            }
            set
            {
                m_a = value;
            }
        }

        public float H
        {
            get
            {
                return m_h;
            }
            set
            {
                m_h = value;
            }
        }

        public int Spline
        {
            get
            {
                return m_iSpline;
            }
            set
            {
                m_iSpline = value;
            }
        }

        public float SplinePosition
        {
            get
            {
                return m_fSplinePos;
            }
            set
            {
                m_fSplinePos = value;
            }
        }
    }

    /// <summary>
    /// Declares no members, so deriving from it adds nothing.
    /// </summary>
    abstract class SplineSystem
    {
    }
}
