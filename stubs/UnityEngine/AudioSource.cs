// Stand-in for UnityEngine.AudioSource: a Unity sound source; the game plays its sound through Wwise, and
// nothing plays here.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public void Stop()
        {
        }
    }
}
