using System.Runtime.InteropServices;

namespace Up2Date
{
    internal static class NativeMethods
    {
        [DllImport("winmm.dll", CharSet = CharSet.Unicode)]
        internal static extern bool sndPlaySoundW(string lpszSound, uint fuSound);
    }
}
