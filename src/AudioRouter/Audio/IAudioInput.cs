/*
 * Contract for an audio input exposing a device handle, named output channels and a running flag.
 */
namespace AudioRouter.Audio
{
    interface IAudioInput
    {
        int GetInputDeviceHandle();

        int GetNewOutputChannel(string name);

        bool IsRunning { get; set; }
    }
}
