/*
 * Lists recording devices and their input pins across two BASS back ends, Windows recording and
 * ASIO, using one id space. Windows devices keep their BASS index, while ASIO devices get their
 * index plus AsioDeviceIndexOffset. GetInputDevices merges both lists, and GetInputPins uses the
 * id to pick the back end and remove the offset. Device and InputPin are plain id and name pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Un4seen.Bass;
using Un4seen.BassAsio;

namespace BeldeRa.audio
{
    public class Device
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    internal static class Devices
    {
        public static IEnumerable<Device> GetInputDevices()
        {
            // The merged list is sorted case-insensitively by name under the current culture, so
            // list position does not identify a device; only Id does.
            return GetWindowsDevices().Concat(GetAsioDevices()).OrderBy(d => d.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
        }

        private static IEnumerable<Device> GetWindowsDevices()
        {
            var devices = new List<Device>();
            int n;
            // One info object is reused, and each call overwrites its fields.
            BASS_DEVICEINFO info = new BASS_DEVICEINFO();

            // Get the number of available recording devices
            int numberOfWindowsDevices = Bass.BASS_RecordGetDeviceCount();

            if(numberOfWindowsDevices == 0)
            {
                return Enumerable.Empty<Device>();
            }
            
            // Disabled devices are skipped, so ids can have gaps; with device 1 disabled, the
            // result holds ids 0 and 2.
            for(n = 0; n <= numberOfWindowsDevices - 1; n++)
            {
                Bass.BASS_RecordGetDeviceInfo(n, info);
                if(info.IsEnabled)
                {
                    var device = new Device()
                    {
                        Id = n,
                        Name = info.name
                    };
    
                    devices.Add(device);
                }
            }

            return devices;
        }

        private static IEnumerable<Device> GetAsioDevices()
        {
            var devices = new List<Device>();

            // ASIO ids start at 10000 and rise by one in enumeration order, so the third ASIO
            // device gets 10002 and GetInputPins turns that back into 2.
            int nextDeviceId = CommonAudio.AsioDeviceIndexOffset;
            if(BassAsio.BASS_ASIO_GetDeviceCount() == 0)
            {
                return Enumerable.Empty<Device>();
            }

            foreach(var asioDevice in BassAsio.BASS_ASIO_GetDeviceInfos())
            {
                var device = new Device()
                {
                    Id = nextDeviceId,
                    Name = asioDevice.name
                };

                devices.Add(device);
                nextDeviceId++;
            }

            return devices;
        }

        private static IEnumerable<InputPin> GetWindowsInputPins(int iDevice)
        {
            List<InputPin> inputPins = new List<InputPin>();
            int n;
            BASS_RECORDINFO info = new BASS_RECORDINFO();

            // Selects the device that the following info and input-name calls read from.
            Bass.BASS_RecordSetDevice(iDevice);
            Bass.BASS_RecordGetInfo(info);

            int inputs = info.inputs;

            // The master input, with id -1, always comes first, even when the device reports no
            // separate inputs.
            InputPin masterInputPin = new InputPin()
            {
                Id = -1,
                Name = "Master input"
            };
            inputPins.Add(masterInputPin);

            if(inputs <= 0)
            {
                return inputPins;
            }

            for(n = 0; n <= inputs - 1; n++)
            {
                InputPin pin = new InputPin()
                {
                    Id = n,
                    Name = Bass.BASS_RecordGetInputName(n)
                };
                
                inputPins.Add(pin);
            }

            return inputPins;
        }

        private static IEnumerable<InputPin> GetAsioInputPins(int device, byte channelCount)
        {
            List<InputPin> inputPins = new List<InputPin>();

            // If we don't know the channel count assume 2
            if(channelCount == 0)
            {
                // An unknown channel count of 0 is treated as stereo.
                channelCount = 2;
            }

            // Track if we had to init the device so we can clean it up
            bool needToFree = false;

            // has the device already been initialized (using the currently selected ASIO device)?
            if(!BassAsio.BASS_ASIO_SetDevice(device))
            {
                // It hasn't, so we need to create a temp channel to get the info we need
                if(!BassAsio.BASS_ASIO_Init(device, BASSASIOInit.BASS_ASIO_DEFAULT))
                {
                    // If the device cannot be initialised, an empty list is returned without a
                    // master pin.
                    return Enumerable.Empty<InputPin>();
                }

                // The flag is set only when this method opened the device, so a device already in
                // use elsewhere is left open.
                needToFree = true;
            }
            var info = BassAsio.BASS_ASIO_GetInfo();
            if(info != null)
            {
                // One pin is made per group of channelCount inputs, using the group's first
                // channel as its id; 8 stereo inputs give ids 0, 2, 4 and 6, named "Input 1",
                // "Input 3", "Input 5" and "Input 7".
                for(int inputNum = 0; inputNum < info.inputs; inputNum += channelCount)
                {
                    var chanInfo = BassAsio.BASS_ASIO_ChannelGetInfo(true, inputNum);
                    InputPin pin = new InputPin()
                    {
                        Id = inputNum,
                        Name = $"Input {inputNum + 1} ({chanInfo.name})"
                    };
                    inputPins.Add(pin);
                }
            }
            if(needToFree)
            {
                BassAsio.BASS_ASIO_Free();
            }

            return inputPins;
        }

        public static IEnumerable<InputPin> GetInputPins(int device, byte channelCount)
        {
            // Ids below 10000 go to the Windows path; 10003 becomes ASIO device 3.
            return device < CommonAudio.AsioDeviceIndexOffset
                ? GetWindowsInputPins(device)
                : GetAsioInputPins(device - CommonAudio.AsioDeviceIndexOffset, channelCount);
        }
    }

    public class InputPin
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
