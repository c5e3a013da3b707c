using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Un4seen.Bass;
using Un4seen.BassAsio;

namespace BeldeRa.audio
{
    /// <summary>
    /// Encapsulates logic to initialize audio subsystem
    /// </summary>
    /// <remarks>
    /// Note that these are literal values from Bass developer's API
    /// To implement the "safe" way will require major re-factoring, so we're sticking 
    /// with the 'legacy' methods for now
    /// </remarks>
    internal sealed class CommonAudio
    {
        // The offset of the ID of the ASIO device from its device index
        public const int AsioDeviceIndexOffset = 10000;

        public const int SecondsPerHour = 3600;
        public const int ReconnectIntervalMs = 1000;
        public const int MaxReconnectAttempts = 5;
        
        // Load the dynamically linked libraries
        private static void LoadPlugins()
        {
            Bass.BASS_PluginLoadDirectory(Application.StartupPath);
        }

        // Init Bass and handle (parent) form
        public static bool InitAudioSystem(IntPtr Handle)
        {
            // Registration must run before BASS_Init for the library to start without its
            // registration prompt.
            BassNet.Registration("user@example.com", "YOUR-BASS-REGISTRATION-KEY");
            // Initialise bass with defaults
            Bass.BASS_Init(-1, 44100, BASSInit.BASS_DEVICE_DEFAULT, Handle);

            // The unmanaged agent string is never freed, so it stays valid for as long as BASS
            // holds the pointer.
            IntPtr namePtr = Marshal.StringToHGlobalAnsi("BeldeRa");
            Bass.BASS_SetConfigPtr(BASSConfig.BASS_CONFIG_NET_AGENT, namePtr);

            // Network timeout and buffer, in milliseconds
            Bass.BASS_SetConfig(BASSConfig.BASS_CONFIG_NET_TIMEOUT, 10000);
            Bass.BASS_SetConfig(BASSConfig.BASS_CONFIG_NET_BUFFER, 1000);

            Bass.BASS_SetConfig(BASSConfig.BASS_CONFIG_NET_PLAYLIST, true);

            // Load plug-ins in the start-up directory
            LoadPlugins();

            return true;
        }

        // Init the recording device, if we haven't done that already
        public static void InitRecordingDevice(int device)
        {
            // The device is skipped when it does not exist or is disabled, and is initialised only
            // once, so this is safe to call repeatedly.
            BASS_DEVICEINFO info = new BASS_DEVICEINFO();
            // Only initialise real recording devices
            if(!Bass.BASS_RecordGetDeviceInfo(device, info))
            {
                return;
            }

            if(!info.IsEnabled)
            {
                return;
            }

            if(!info.IsInitialized)
            {
                Bass.BASS_RecordInit(device);
            }
        }
    }
}
