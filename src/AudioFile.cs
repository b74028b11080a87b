using System.Collections.Generic;

namespace syleVel
{
    /// <summary>
    /// Class that contains all data relating to a file's audio data.
    /// </summary>
    public sealed class AudioFile
    {
        /// <summary>
        /// Holds decoded audio plus format details; the exporters shown only use Frames and
        /// SampleRate.
        /// </summary>
        private string m_fileName = "";
        private float[] m_data;
        private uint m_channels;
        private ushort m_bitDepth;
        /// <summary>
        /// A frame holds one sample per channel.
        /// </summary>
        private uint m_frames;
        private uint m_sampleRate;
        private List<object> m_metadata = new List<object>();

        /// <summary>
        /// Name of the file the data was read from.
        /// </summary>
        public string FileName
        {
            get { return m_fileName; }
            set { m_fileName = value; }
        }

        /// <summary>
        /// Audio samples as float values.
        /// </summary>
        public float[] Data
        {
            get { return m_data; }
            set { m_data = value; }
        }

        /// <summary>
        /// Bits per sample.
        /// </summary>
        public ushort BitDepth
        {
            get { return m_bitDepth; }
            set { m_bitDepth = value; }
        }

        /// <summary>
        /// Number of channels present in data source.
        /// </summary>
        public uint Channels
        {
            get { return m_channels; }
            set { m_channels = value; }
        }

        /// <summary>
        /// Number of frames (multiple samples).
        /// </summary>
        public uint Frames
        {
            get { return m_frames; }
            set { m_frames = value; }
        }

        /// <summary>
        /// Number of samples present in the data.
        /// </summary>
        public uint Samples
        {
            // Interleaved sample count: 1000 frames of stereo give 2000 samples. The product is
            // uint and wraps on overflow.
            get { return m_frames * m_channels; }
        }

        /// <summary>
        /// Sample rate.
        /// </summary>
        public uint SampleRate
        {
            get { return m_sampleRate; }
            set { m_sampleRate = value; }
        }

        /// <summary>
        /// Meta data.
        /// </summary>
        public List<object> MetaData
        {
            get { return m_metadata; }
            set { m_metadata = value; }
        }
    }
}
