/*
 * Camera property always yields null; assigning to it has no effect.
 */
namespace Inject
{
    public class CameraManager
    {
        public CameraManager()
        {

        }

        public Camera Camera
        {
            get { return null; }
            set { }
        }
    }
}
