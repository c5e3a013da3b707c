using BeldeRa.Data;
using System.Text;
using Un4seen.Bass.Misc;

namespace BeldeRa.logger
{
    /// <summary>
    /// An Encoder Factory template to provide a format specific encoder object
    /// </summary>
    public interface IEncoderFactory
    {
        /// <summary>
        /// Returns the file extension to use for the encoder format
        /// </summary>
        /// <param name="settings"></param>
        /// <returns>encoder specific file extension</returns>
        string GetExtension(Settings settings);

        /// <summary>
        /// Returns the Bass framework BaseEncoder class - providing methods to write
        /// PCM data to the desginated output file path in a format specific style
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="settings"></param>
        /// <param name="outputFilePath"></param>
        /// <returns>Bass framework BaseEncoder class</returns>
        BaseEncoder CreateEncoder(int channel, Settings settings, string outputFilePath);
    }
}
