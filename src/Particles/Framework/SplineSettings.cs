/*
 * Empty settings class with only a default constructor and no state.
 */
namespace Inject.Particles.Framework
{
    class SplineSettings
    {
        public SplineSettings() { }

    }
}
