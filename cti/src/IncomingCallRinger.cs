/*
 * Plays the call-related WAV files under the application's ringers folder through the Windows
 * PlaySound API, asynchronously, so callers are not blocked. Ringing and the beep are skipped when
 * the user_param setting "ringer_enabled" is present and is not "1"; ringback plays regardless.
 * Already_PlaySound records whether the last start succeeded, and StopRinging_file relies on it to
 * stop the looping sound.
 */
using cti.Entity;
using System;
using System.Runtime.InteropServices;

namespace cti
{
    class IncomingCallRinger
    {
        /// <summary>
        /// Flag values for PlaySound's fdwSound argument, combined with bitwise OR and cast to int
        /// at each call.
        /// </summary>
        const long SND_APPLICATION = 128L;
        const long SND_ALIAS = 65536L;
        const long SND_ALIAS_ID = 1114112L;
        const long SND_ASYNC = 1L;
        const long SND_FILENAME = 131072L;
        const long SND_LOOP = 8L;
        const long SND_MEMORY = 4L;
        const long SND_NODEFAULT = 2L;
        const long SND_NOSTOP = 16L;
        const long SND_NOWAIT = 8192L;
        const long SND_PURGE = 64L;
        const long SND_RESOURCE = 262148L;// 0x00040004
        const long SND_SYNC = 0L;
        [DllImport("winmm.dll", EntryPoint = "PlaySound")]
        private static extern bool PlaySound(string pszSound, IntPtr hmod, int fdwSound);
        /// <summary>
        /// True when the last PlaySound start returned success; StopRinging_file reads it and then
        /// clears it.
        /// </summary>
        private static bool Already_PlaySound;
        public static void StartRinging_file()
        {
            string file_ring_name;
            string param = cti.Tools.Inst.get_string_db(Tools.table.user_param, "ringer_enabled");
            // A missing setting (null) still rings; only a stored value other than "1", such as
            // "0", suppresses the ring.
            if (param != null && param.CompareTo("1") != 0)
                return;

            // A null or empty registry name falls back to Normal.wav; a name such as "Classic"
            // plays ringers\ring\Classic.wav.
            string param_name = cti.Tools.Inst.get_str_registry("selected_ringer");
            if (param_name == null || param_name.Length == 0)
            {
                file_ring_name = @"ringers\ring\Normal.wav";
                // Looping and asynchronous: the call returns at once, and the sound repeats until
                // StopRinging_file stops it.
                Already_PlaySound = PlaySound(System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, file_ring_name), new IntPtr(0), (int)(SND_FILENAME | SND_LOOP | SND_ASYNC));
            }
            else
            {
                file_ring_name = @"ringers\ring\" + param_name + ".wav";
                Already_PlaySound = PlaySound(System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, file_ring_name), new IntPtr(0), (int)(SND_FILENAME | SND_LOOP | SND_ASYNC));

            }
        }

        public static void StartRingback_file()
        {
            System.Console.WriteLine("Ringback");
            string file_ring_name;

            file_ring_name = @"ringers\ringback\ringback.wav";
            Already_PlaySound = PlaySound(System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, file_ring_name), new IntPtr(0), (int)(SND_FILENAME | SND_LOOP | SND_ASYNC));
            
        }
        
        [DllImport("winmm.dll")]
        public static extern int waveOutSetVolume(IntPtr hwo, uint dwVolume);
        [DllImport("winmm.dll")]
        public static extern int waveOutGetVolume(IntPtr hwo, out uint dwVolume);

        /// <summary>
        /// Plays a ringer name chosen by the caller instead of the registry one, with the same
        /// enable check.
        /// </summary>
        public static void StartRinging_file(string name)
        {
            string param = cti.Tools.Inst.get_string_db(Tools.table.user_param, "ringer_enabled");
            if (param != null && param.CompareTo("1") != 0)
                return;

            string file_ring_name = @"ringers\ring\" + name + ".wav";
            Already_PlaySound = PlaySound(System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, file_ring_name), new IntPtr(0), (int)(SND_FILENAME | SND_LOOP | SND_ASYNC));
        }
        public static void StartBeep_file()
        {
            string param = cti.Tools.Inst.get_string_db(Tools.table.user_param, "ringer_enabled");
            if (param != null && param.CompareTo("1") != 0)
                return;

            string file_ring_name;
            file_ring_name = @"ringers\hold\beep.wav";
            // No loop flag is set, so the beep plays only once.
            Already_PlaySound = PlaySound(System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, file_ring_name), new IntPtr(0), (int)(SND_FILENAME | SND_ASYNC));
        }

        /// <summary>
        /// Passing a null sound to PlaySound stops the sound that is playing; the flag is reset in
        /// either case.
        /// </summary>
        public static void StopRinging_file()
        {
            if (Already_PlaySound == true)
                PlaySound(null, new IntPtr(0), 0x00000000);
            Already_PlaySound = false;
        }

    }
}
