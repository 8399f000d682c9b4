// Stand-in for NAudio's Windows-only NAudio.Wave.Mp3FileReader, whose ACM codec (msacm32) Linux
// lacks. Length, WaveFormat, reading and ToSampleProvider come from NAudio.Core's
// Mp3FileReaderBase; each MP3 frame is decoded by NLayer's managed MpegFrameDecoder into 32-bit
// float samples at the file's rate and channels.
using NLayer;
using System;

namespace NAudio.Wave
{
    public class Mp3FileReader : Mp3FileReaderBase
    {
        /**
         * @brief - Opens an mp3 file for reading, decoded by NLayer
         * @param - mp3FileName - name of input file
         */
        public Mp3FileReader(string mp3FileName)
            : base(mp3FileName, format => new NLayerFrameDecompressor(format))
        {
        }

        private class NLayerFrameDecompressor : IMp3FrameDecompressor
        {
            private readonly MpegFrameDecoder decoder = new MpegFrameDecoder();
            // The largest frame, MPEG-1 Layer II or III, holds 1152 samples per channel.
            private readonly float[] buffer = new float[1152 * 2];

            public NLayerFrameDecompressor(WaveFormat mp3Format)
            {
                OutputFormat = WaveFormat.CreateIeeeFloatWaveFormat(mp3Format.SampleRate, mp3Format.Channels);
            }

            public WaveFormat OutputFormat { get; }

            /**
             * @brief - Decodes one frame into interleaved float samples
             * @param - frame - mp3 frame read by Mp3FileReaderBase
             * @param - dest - buffer for decoded bytes
             * @param - destOffset - first byte to write in dest
             * @return of function - number of bytes written
             */
            public int DecompressFrame(Mp3Frame frame, byte[] dest, int destOffset)
            {
                int bytes = decoder.DecodeFrame(new FrameBits(frame), buffer, 0) * sizeof(float);
                Buffer.BlockCopy(buffer, 0, dest, destOffset, bytes);
                return bytes;
            }

            public void Reset()
            {
                decoder.Reset();
            }

            public void Dispose()
            {
            }
        }

        /** @brief - NAudio's Mp3Frame seen as NLayer's IMpegFrame, whose enums are numbered differently */
        private class FrameBits : IMpegFrame
        {
            private readonly Mp3Frame frame;
            private int bitPosition;

            public FrameBits(Mp3Frame frame)
            {
                this.frame = frame;
                Reset();
            }

            public int SampleRate => frame.SampleRate;
            public int SampleRateIndex => (frame.RawData[2] >> 2) & 3;
            public int FrameLength => frame.FrameLength;
            public int BitRate => frame.BitRate;
            public NLayer.MpegVersion Version => frame.MpegVersion == MpegVersion.Version1 ? NLayer.MpegVersion.Version1
                : frame.MpegVersion == MpegVersion.Version2 ? NLayer.MpegVersion.Version2 : NLayer.MpegVersion.Version25;
            public NLayer.MpegLayer Layer => frame.MpegLayer == MpegLayer.Layer1 ? NLayer.MpegLayer.LayerI
                : frame.MpegLayer == MpegLayer.Layer2 ? NLayer.MpegLayer.LayerII : NLayer.MpegLayer.LayerIII;
            public MpegChannelMode ChannelMode => (MpegChannelMode)frame.ChannelMode;
            public int ChannelModeExtension => frame.ChannelExtension;
            public int SampleCount => frame.SampleCount;
            public int BitRateIndex => frame.BitRateIndex;
            public bool IsCopyrighted => frame.Copyright;
            public bool HasCrc => frame.CrcPresent;
            public bool IsCorrupted => false;

            /** @brief - Moves to the first bit after the 4 header bytes and the CRC, if any */
            public void Reset()
            {
                bitPosition = (frame.CrcPresent ? 6 : 4) * 8;
            }

            /**
             * @brief - Reads bits most significant first; bits past the frame read as zero
             * @param - bitCount - number of bits to read
             * @return of function - the bits as an integer
             */
            public int ReadBits(int bitCount)
            {
                int value = 0;
                for (int i = 0; i < bitCount; i++, bitPosition++)
                {
                    int index = bitPosition >> 3;
                    int bit = index < frame.RawData.Length ? (frame.RawData[index] >> (7 - (bitPosition & 7))) & 1 : 0;
                    value = (value << 1) | bit;
                }
                return value;
            }
        }
    }
}
