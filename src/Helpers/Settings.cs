/*
 * Empty settings class with only a default constructor and no state.
 */
namespace Inject.Helpers
{
    class Settings
    {
        //Default constructor.
        public Settings() { }
    }
}
