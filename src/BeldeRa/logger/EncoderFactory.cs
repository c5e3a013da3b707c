/*
 * Maps Settings.LoggerType to a file extension and to a configured BASS encoder that writes to a
 * given path. The engine calls GetExtension before naming each file and CreateEncoder once at
 * start; later files reuse that encoder with a new OutputFile. Both methods switch on the same
 * codes: 0, 1, 3, 4, 5 and 6.
 */
using System;
using Un4seen.Bass.Misc;

namespace BeldeRa.logger
{
	/// <summary>
	/// Creates the correct BaseEncoder implementation for a given logger's required output type.
	/// </summary>
	public class EncoderFactory : IEncoderFactory
	{
		/// <summary>
		/// Any other code, 2 included, gives .wav here, while CreateEncoder throws
		/// NotSupportedException for the same code. AAC output gets the .mp4 extension.
		/// </summary>
		public string GetExtension(Settings settings)
		{
			switch (settings.LoggerType)
			{
				case 0: // Wave
					return ".wav";
				case 1: // MP3
					return ".mp3";
				case 3: // AAC
					return ".mp4";
				case 4: // OGG
					return ".ogg";
				case 5: // Opus
					return ".opus";
				case 6: // FLAC
					return ".flac";
				default:
					return ".wav";
			}
		}


		/// <summary>
		/// settings.Bitrate sets the MP3 and AAC constant rates, the OGG rate and the Opus VBR
		/// target; WAV and FLAC ignore it. Every encoder reads from channel with no input file and
		/// uses an async queue.
		/// </summary>
		public BaseEncoder CreateEncoder(int channel, Settings settings, string outputFilePath)
		{
			BaseEncoder encoder;

			switch (settings.LoggerType)
			{
				case 0: // Wave
					encoder = new EncoderWAV(channel)
					{
						InputFile = null,
						OutputFile = outputFilePath,
						WAV_AddRiffInfo = true,
						UseAsyncQueue = true,
					};
					break;

				case 1: // MP3
					encoder = new EncoderBassEnc_Mp3(channel)
					{
						InputFile = null,
						OutputFile = outputFilePath,
						LAME_Bitrate = settings.Bitrate,
						LAME_Mode = EncoderBassEnc_Mp3.LAMEMode.CBR,
						UseAsyncQueue = true,
					};
					break;

				case 3: // AAC
					encoder = new EncoderBassEnc_Aac(channel)
					{
						InputFile = null,
						OutputFile = outputFilePath,
						FDKAAC_ConstantBitrate = settings.Bitrate,
						FDKAAC_Profile = EncoderBassEnc_Aac.AACProfile.AAC,
						UseAsyncQueue = true,
					};
					break;

				case 4: // OGG
					encoder = new EncoderBassEnc_Ogg(channel)
					{                        
						InputFile = null,
						OutputFile = outputFilePath,
						OGG_Bitrate = settings.Bitrate,
						UseAsyncQueue = true,
					};
					break;

				case 5: // Opus
					encoder = new EncoderBassEnc_Opus(channel)
					{
						InputFile = null,
						OutputFile = outputFilePath,
						OPUS_Bitrate = settings.Bitrate,
						OPUS_Mode = EncoderBassEnc_Opus.OPUSMode.VBR,
						UseAsyncQueue = true,
					};
					break;

				case 6: // FLAC
					encoder = new EncoderBassEnc_Flac(channel)
					{
						InputFile = null,
						OutputFile = outputFilePath,
						UseAsyncQueue = true,
					};
					break;

				default:
					throw new NotSupportedException("Unsupported encoder type: " + settings.LoggerType);
			}

			return encoder;
		}
	}
}
