/*
 * Wraps the WinMM PlaySound function so callers can play a sound with their own flag combination
 * or stop playback.
 */
namespace RalvoRio.WinApi
{
    public class WSounds
    {
        /// <summary>
        /// Flags can be ORed together, e.g. SND_FILENAME | SND_ASYNC gives 0x00020001, which plays
        /// a file without blocking.
        /// </summary>
        public int SND_ASYNC = 0x0001;

        public int SND_FILENAME = 0x00020000;

        public int SND_MEMORY = 0x0004;
        public int SND_PURGE = 0x0040;

        [System.Runtime.InteropServices.DllImport("WinMM.dll", EntryPoint = "PlaySound")]
        public static extern bool PlaySound(string fname, int Mod, int flag);

        public void Play(string fname, int SoundFlags)
        {
            PlaySound(fname, 0, SoundFlags);
        }

        public void StopPlay()
        {
            // A null sound name with SND_PURGE stops the sound that is playing.
            PlaySound(null, 0, SND_PURGE);
        }
    }
}
