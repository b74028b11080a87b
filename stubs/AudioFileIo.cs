// Stand-in for the maker's audio file library (namespace cylerel.Io), which is not in this project
// and is not served. It holds only the members src/AudioUtils.cs calls. Decoding and encoding are
// handed to NAudio.Core (WAV, AIFF), NLayer (MP3 reading) and NVorbis (Ogg Vorbis reading).
using System;
using System.IO;
using NAudio.Wave;

namespace cylerel.Io
{
    /// <summary>Returns true to cancel.</summary>
    public delegate bool Progress(uint percent, string taskDescriptor);

    public enum UncompressedBitDepth { Eight, Sixteen, TwentyFour, Float, ThirtyTwo, SixtyFour }
    public enum AudioFormat { Wave, Aiff, Mp3, Ogg, Flac }
    public enum Mp3Modes { Stereo }
    public enum VbrModes { Off }

    public class AudioFileInfo
    {
        public AudioFileInfo(AudioFormat format) { Format = format; }

        public AudioFormat Format { get; private set; }
        public long NumFrames { get; set; }
        public uint NumChannels { get; set; }
        public UncompressedBitDepth BitDepth { get; set; } = UncompressedBitDepth.Sixteen;
        public float SampleRate { get; set; }
        public Mp3Modes Mp3Mode { get; set; }
        public VbrModes VbrMode { get; set; }
        public float BitRate { get; set; }
    }

    public class AudioFileReader
    {
        private readonly ISampleProvider m_samples;
        private readonly IDisposable m_decoder;

        public AudioFileInfo FileInfo { get; private set; }

        public AudioFileReader(Stream stream)
        {
            byte[] magic = new byte[4];
            long start = stream.Position;
            int read = stream.Read(magic, 0, 4);
            stream.Position = start;
            string tag = read == 4 ? System.Text.Encoding.ASCII.GetString(magic) : "";

            if (tag == "RIFF" || tag == "RF64")
            {
                WaveFileReader wave = new WaveFileReader(stream);
                FileInfo = new AudioFileInfo(AudioFormat.Wave);
                // NAudio converts only plain PCM and IEEE float, so an extensible header is read as its sub-format,
                // whose GUID begins with that plain format tag (byte 6 of the extra data).
                WaveFormat format = wave.WaveFormat;
                bool extensible = format.Encoding == WaveFormatEncoding.Extensible;
                if (extensible)
                    format = WaveFormat.CreateCustomFormat((WaveFormatEncoding)BitConverter.ToUInt16(((WaveFormatExtraData)format).ExtraData, 6),
                        format.SampleRate, format.Channels, format.AverageBytesPerSecond, format.BlockAlign, format.BitsPerSample);
                SetPcmInfo(format, wave.SampleCount);
                m_samples = (extensible ? new RawSourceWaveStream(wave, format) : (WaveStream)wave).ToSampleProvider();
                m_decoder = wave;
            }
            else if (tag == "FORM")
            {
                AiffFileReader aiff = new AiffFileReader(stream);
                FileInfo = new AudioFileInfo(AudioFormat.Aiff);
                SetPcmInfo(aiff.WaveFormat, aiff.Length / aiff.WaveFormat.BlockAlign);
                m_samples = aiff.ToSampleProvider();
                m_decoder = aiff;
            }
            else if (tag == "OggS")
            {
                NVorbis.VorbisReader vorbis = new NVorbis.VorbisReader(stream, false);
                FileInfo = new AudioFileInfo(AudioFormat.Ogg);
                SetCompressedInfo(vorbis.SampleRate, vorbis.Channels, vorbis.TotalSamples, vorbis.NominalBitrate);
                m_samples = new DecoderSamples(WaveFormat.CreateIeeeFloatWaveFormat(vorbis.SampleRate, vorbis.Channels),
                                               (buffer, offset, count) => vorbis.ReadSamples(buffer, offset, count));
                m_decoder = vorbis;
            }
            else if (tag == "fLaC")
            {
                throw new NotSupportedException("Reading FLAC files is not supported.");
            }
            else if (tag.StartsWith("ID3") || (read >= 2 && magic[0] == 0xFF && (magic[1] & 0xE0) == 0xE0))
            {
                NLayer.MpegFile mpeg = new NLayer.MpegFile(stream);
                FileInfo = new AudioFileInfo(AudioFormat.Mp3);
                SetCompressedInfo(mpeg.SampleRate, mpeg.Channels, mpeg.Length / (sizeof(float) * mpeg.Channels), 0);
                m_samples = new DecoderSamples(WaveFormat.CreateIeeeFloatWaveFormat(mpeg.SampleRate, mpeg.Channels),
                                               (buffer, offset, count) => mpeg.ReadSamples(buffer, offset, count));
                m_decoder = mpeg;
            }
            else
            {
                throw new NotSupportedException("The stream is not a known audio format.");
            }
        }

        private void SetPcmInfo(WaveFormat format, long frames)
        {
            FileInfo.NumFrames = frames;
            FileInfo.NumChannels = (uint)format.Channels;
            FileInfo.SampleRate = format.SampleRate;
            FileInfo.BitDepth = format.Encoding == WaveFormatEncoding.IeeeFloat ? UncompressedBitDepth.Float
                              : format.BitsPerSample == 8 ? UncompressedBitDepth.Eight
                              : format.BitsPerSample == 24 ? UncompressedBitDepth.TwentyFour
                              : format.BitsPerSample == 32 ? UncompressedBitDepth.ThirtyTwo
                              : UncompressedBitDepth.Sixteen;
        }

        private void SetCompressedInfo(int sampleRate, int channels, long frames, int bitRate)
        {
            FileInfo.NumFrames = frames;
            FileInfo.NumChannels = (uint)channels;
            FileInfo.SampleRate = sampleRate;
            FileInfo.BitRate = bitRate;
        }

        /// <summary>Fills buffer from offset with up to frames interleaved frames.</summary>
        public void Read(ref float[] buffer, int offset, uint frames, Progress progress, out bool cancelled)
        {
            cancelled = false;
            int channels = (int)FileInfo.NumChannels;
            long total = Math.Min((long)frames * channels, buffer.Length - offset);
            long done = 0;
            int chunk = 65536 * channels;
            while (done < total)
            {
                int got = m_samples.Read(buffer, offset + (int)done, (int)Math.Min(chunk, total - done));
                if (got <= 0) break;
                done += got;
                if (progress != null && progress((uint)(100 * done / total), "Reading audio data"))
                {
                    cancelled = true;
                    return;
                }
            }
        }

        public void Close()
        {
            m_decoder.Dispose();
        }

        private class DecoderSamples : ISampleProvider
        {
            private readonly Func<float[], int, int, int> m_read;
            public DecoderSamples(WaveFormat format, Func<float[], int, int, int> read) { WaveFormat = format; m_read = read; }
            public WaveFormat WaveFormat { get; private set; }
            public int Read(float[] buffer, int offset, int count) { return m_read(buffer, offset, count); }
        }
    }

    public class AudioFileWriter
    {
        private readonly Stream m_writer;
        private readonly int m_bits;
        private readonly bool m_float;
        private readonly int m_channels;

        public AudioFileWriter(Stream stream, AudioFileInfo info)
        {
            if (info.Format != AudioFormat.Wave && info.Format != AudioFormat.Aiff)
                throw new NotSupportedException("Writing " + info.Format + " files is not supported.");

            m_float = info.BitDepth == UncompressedBitDepth.Float || info.BitDepth == UncompressedBitDepth.SixtyFour;
            m_bits = info.BitDepth == UncompressedBitDepth.Eight ? 8
                   : info.BitDepth == UncompressedBitDepth.TwentyFour ? 24
                   : info.BitDepth == UncompressedBitDepth.SixtyFour ? 64
                   : info.BitDepth == UncompressedBitDepth.Sixteen ? 16 : 32;
            if (m_float && info.Format == AudioFormat.Aiff)
                throw new NotSupportedException("Writing floating point AIFF files is not supported.");

            int rate = (int)info.SampleRate, channels = (int)info.NumChannels;
            m_channels = channels;
            WaveFormat format = m_float
                ? WaveFormat.CreateCustomFormat(WaveFormatEncoding.IeeeFloat, rate, channels,
                                                rate * channels * m_bits / 8, channels * m_bits / 8, m_bits)
                : new WaveFormat(rate, m_bits, channels);
            m_writer = info.Format == AudioFormat.Wave ? (Stream)new WaveFileWriter(stream, format)
                                                       : new AiffFileWriter(stream, format);
        }

        /// <summary>Writes frames interleaved frames of data, little-endian; the AIFF writer swaps them.</summary>
        public void Write(float[] data, uint frames, Progress progress, out bool cancelled)
        {
            cancelled = false;
            int bytesPerSample = m_bits / 8;
            long total = Math.Min(data.Length, (long)frames * m_channels);
            byte[] bytes = new byte[8192 * bytesPerSample];
            for (long done = 0; done < total;)
            {
                int count = (int)Math.Min(8192, total - done);
                for (int i = 0; i < count; i++)
                    PutSample(bytes, i * bytesPerSample, data[done + i]);
                m_writer.Write(bytes, 0, count * bytesPerSample);
                done += count;
                if (progress != null && progress((uint)(100 * done / total), "Writing audio data"))
                {
                    cancelled = true;
                    return;
                }
            }
        }

        private void PutSample(byte[] bytes, int index, float sample)
        {
            if (m_float)
            {
                byte[] value = m_bits == 64 ? BitConverter.GetBytes((double)sample) : BitConverter.GetBytes(sample);
                Array.Copy(value, 0, bytes, index, value.Length);
                return;
            }
            double clamped = Math.Max(-1.0, Math.Min(1.0, sample));
            if (m_bits == 8)
            {
                bytes[index] = (byte)Math.Round(clamped * 127.0 + 128.0);
                return;
            }
            long max = (1L << (m_bits - 1)) - 1;
            long value32 = (long)Math.Round(clamped * max);
            for (int b = 0; b < m_bits / 8; b++)
                bytes[index + b] = (byte)(value32 >> (8 * b));
        }

        public void Close()
        {
            m_writer.Dispose();
        }
    }
}
