/*
 * Checks that EncoderFactory maps each LoggerType byte to a file extension and a BASS.NET encoder
 * class that writes to the path it is given. Type 2 is the one value shown without an encoder. Its
 * extension falls back to .wav, but asking for an encoder throws NotSupportedException naming the
 * type.
 */
using BeldeRa.logger;
using System;
using Un4seen.Bass.Misc;
using Xunit;

namespace Logger.Tests
{
    public class EncoderFactoryTests
    {
        [Fact]
        public void ExtensionAndEncoderFollowTheLoggerType()
        {
            var factory = new EncoderFactory();
            var expected = new (byte Type, string Extension, Type Encoder)[]
            {
                (0, ".wav", typeof(EncoderWAV)),
                (1, ".mp3", typeof(EncoderBassEnc_Mp3)),
                (3, ".mp4", typeof(EncoderBassEnc_Aac)),
                (4, ".ogg", typeof(EncoderBassEnc_Ogg)),
                (5, ".opus", typeof(EncoderBassEnc_Opus)),
                (6, ".flac", typeof(EncoderBassEnc_Flac)),
            };
            foreach (var (type, extension, encoder) in expected)
            {
                var settings = new Settings { LoggerType = type, Type = 1 };
                Assert.Equal(extension, factory.GetExtension(settings));
                // The created encoder must write to exactly the path passed in, whatever its
                // class.
                var created = factory.CreateEncoder(0, settings, "/tmp/x" + extension);
                Assert.IsType(encoder, created);
                Assert.Equal("/tmp/x" + extension, created.OutputFile);
            }

            // Type 2 has no encoder: the name falls back to .wav, and creating one names the format.
            var unsupported = new Settings { LoggerType = 2, Type = 1 };
            Assert.Equal(".wav", factory.GetExtension(unsupported));
            var error = Assert.Throws<NotSupportedException>(() => factory.CreateEncoder(0, unsupported, "/tmp/x.wav"));
            // The message ends with the unsupported type value, here 2.
            Assert.EndsWith(": 2", error.Message);
        }
    }
}
