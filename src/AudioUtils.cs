/*
 * Loads, saves and inspects audio files through the cylerel.Io reader and writer, copying their
 * header fields into an AudioFile object (samples as floats, channel count, bit depth, sample
 * rate, frame count) and back. GetAudioData reads header and samples, GetAudioHeader reads only
 * the header, and PutAudioData picks an output format from the file extension before writing. The
 * read and write methods catch every exception, so a failed read returns null and a failed write
 * returns false. The remaining methods format display strings and find files by the same six
 * extensions PutAudioData recognises.
 */
using System;
using System.Linq;
using System.IO;

using cylerel.Io;

namespace syleVel
{
    public class AudioUtils
    {
        /// <summary>
        /// Opens the file, sizes a buffer from the header, reads all frames into it and copies the
        /// header fields across. An exception thrown before the AudioFile is created makes the
        /// method return null. After a cancelled read the object is still built and returned, with
        /// wasCancelled set to true.
        /// </summary>
        public static AudioFile GetAudioData(string fileName, AudioFileProgress progress, out bool wasCancelled)
        {
            // An out parameter must be assigned on every path, including the one where the
            // constructor below throws.
            wasCancelled = false;

            FileStream fileStream = null;
            AudioFileReader audioFileReader = null;
            AudioFile audioFile = null;

            try
            {
                fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                audioFileReader = new AudioFileReader(fileStream);
                AudioFileInfo fileInfo = audioFileReader.FileInfo;

                uint numFrames = (uint)fileInfo.NumFrames;
                // One float per sample of every channel, so 44100 frames of stereo need 88200
                // floats.
                float[] floatData = new float[numFrames * fileInfo.NumChannels];

                // A null progress delegate is replaced by one that always returns false, so the
                // reader never receives a null callback.
                audioFileReader.Read(ref floatData, 0, numFrames,
                    new Progress((readProgress, taskDescriptor) => progress != null && progress(readProgress, taskDescriptor)),
                    out wasCancelled);

                audioFile = new AudioFile();
                audioFile.FileName = fileName;
                audioFile.Data = floatData;
                audioFile.Channels = fileInfo.NumChannels;

                // Float and ThirtyTwo both become 32, so a float file can't be told apart from a
                // 32-bit one afterwards; any other enum value leaves BitDepth unset.
                switch (fileInfo.BitDepth)
                {
                    case UncompressedBitDepth.Eight:          audioFile.BitDepth = 8;    break;
                    case UncompressedBitDepth.Sixteen:        audioFile.BitDepth = 16;   break;
                    case UncompressedBitDepth.TwentyFour:     audioFile.BitDepth = 24;   break;
                    case UncompressedBitDepth.Float:
                    case UncompressedBitDepth.ThirtyTwo:      audioFile.BitDepth = 32;   break;
                    case UncompressedBitDepth.SixtyFour:      audioFile.BitDepth = 64;   break;
                }

                audioFile.SampleRate = (uint)fileInfo.SampleRate;
                // Derived from the buffer length with integer division: 88200 floats over 2
                // channels gives 44100 frames.
                audioFile.Frames = (uint)audioFile.Data.Length / fileInfo.NumChannels;
            }
            catch (Exception)
            {

            }
            finally
            {
                // The reader is closed before the stream it was built on.
                if (audioFileReader != null) audioFileReader.Close();
                if (fileStream != null) fileStream.Close();
            }

            return audioFile;
        }

        /// <summary>
        /// Creates any missing directory, builds the header from the extension and the AudioFile
        /// fields, then writes Frames frames of Data; a cancelled write removes the output file.
        /// </summary>
        public static bool PutAudioData(string fileName, AudioFile audioFile,
                                        AudioFileProgress progress, out bool wasCancelled)
        {
            // Only the catch clears this, so a cancelled write that throws nothing still returns
            // true even though its file is deleted.
            bool wasSaved = true;
            wasCancelled = false;

            AudioFileWriter audioFileWriter = null;
            FileStream fileStream = null;

            try
            {
                string directory = Path.GetDirectoryName(fileName);
                // GetDirectoryName returns an empty string for a bare file name, which means the
                // current directory, so nothing has to be created.
                if (directory != "" && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                AudioFileInfo fileInfo = null;

                // Lower-casing lets ".WAV" and ".wav" match the same branch; an extension outside
                // these five branches leaves fileInfo null.
                string fileExt = Path.GetExtension(fileName).ToLower();
                if (fileExt == ".wav")
                {
                    fileInfo = new AudioFileInfo(AudioFormat.Wave);
                    fileInfo.SampleRate = (float)audioFile.SampleRate;
                    fileInfo.NumChannels = audioFile.Channels;
                }
                else if (fileExt == ".aif" || fileExt == ".aiff")
                {
                    fileInfo = new AudioFileInfo(AudioFormat.Aiff);
                    fileInfo.SampleRate = (float)audioFile.SampleRate;
                    fileInfo.NumChannels = audioFile.Channels;
                }
                else if (fileExt == ".mp3")
                {
                    fileInfo = new AudioFileInfo(AudioFormat.Mp3);
                    fileInfo.SampleRate = (float)audioFile.SampleRate;
                    fileInfo.NumChannels =  audioFile.Channels;
                    // MP3 output is fixed at stereo mode and a constant 320000 bit/s (320e3f),
                    // whatever the source channel count.
                    fileInfo.Mp3Mode = Mp3Modes.Stereo;
                    fileInfo.VbrMode = VbrModes.Off;
                    fileInfo.BitRate = 320e3f;
                }
                else if (fileExt == ".ogg")
                {
                    fileInfo = new AudioFileInfo(AudioFormat.Ogg);
                    fileInfo.SampleRate = (float)audioFile.SampleRate;
                    fileInfo.NumChannels =  audioFile.Channels;
                    fileInfo.VbrMode = VbrModes.Off;
                    // Ogg output uses a constant 160000 bit/s.
                    fileInfo.BitRate = 160e3f;
                }
                else if (fileExt == ".flac")
                {
                    fileInfo = new AudioFileInfo(AudioFormat.Flac);
                    fileInfo.SampleRate = (float)audioFile.SampleRate;
                    fileInfo.NumChannels = audioFile.Channels;
                }

                // The reverse of the read mapping: 32 always becomes ThirtyTwo, never Float, and
                // other values leave the format's own bit depth in place.
                switch(audioFile.BitDepth)
                {
                    case 8:    fileInfo.BitDepth = UncompressedBitDepth.Eight;      break;
                    case 16:   fileInfo.BitDepth = UncompressedBitDepth.Sixteen;    break;
                    case 24:   fileInfo.BitDepth = UncompressedBitDepth.TwentyFour; break;
                    case 32:   fileInfo.BitDepth = UncompressedBitDepth.ThirtyTwo;  break;
                    case 64:   fileInfo.BitDepth = UncompressedBitDepth.SixtyFour;  break;
                }

                // FileMode.Create truncates an existing file of the same name before writing.
                fileStream = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite);
                audioFileWriter = new AudioFileWriter(fileStream, fileInfo);

                audioFileWriter.Write(audioFile.Data, audioFile.Frames,
                    new Progress((readProgress, taskDescriptor) => progress != null && progress(readProgress, taskDescriptor)),
                    out wasCancelled);
            }
            catch (Exception)
            {
                wasSaved = false;
            }
            finally
            {
                if (audioFileWriter != null)
                {
                    audioFileWriter.Close();
                    audioFileWriter = null;
                }

                if (fileStream != null)
                {
                    fileStream.Close();
                    fileStream = null;
                }

                // The partial output is deleted only after the writer and the stream are closed,
                // so no handle is still open on the file.
                if (wasCancelled)
                {
                    System.IO.File.Delete(fileName);
                }
            }

            return wasSaved;
        }

        /// <summary>
        /// Same steps as GetAudioData without reading samples: Data stays unset and Frames comes
        /// straight from the header's NumFrames. Any exception before the AudioFile is created
        /// gives null.
        /// </summary>
        public static AudioFile GetAudioHeader(string fileName)
        {
            FileStream fileStream = null;
            AudioFileReader audioFileReader = null;
            AudioFile audioFile = null;

            try
            {
                fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                audioFileReader = new AudioFileReader(fileStream);
                AudioFileInfo fileInfo = audioFileReader.FileInfo;

                audioFile = new AudioFile();
                audioFile.FileName = fileName;
                audioFile.Channels = fileInfo.NumChannels;

                switch (fileInfo.BitDepth)
                {
                    case UncompressedBitDepth.Eight:          audioFile.BitDepth = 8;    break;
                    case UncompressedBitDepth.Sixteen:        audioFile.BitDepth = 16;   break;
                    case UncompressedBitDepth.TwentyFour:     audioFile.BitDepth = 24;   break;
                    case UncompressedBitDepth.Float:
                    case UncompressedBitDepth.ThirtyTwo:      audioFile.BitDepth = 32;   break;
                    case UncompressedBitDepth.SixtyFour:      audioFile.BitDepth = 64;   break;
                }

                audioFile.SampleRate = (uint)fileInfo.SampleRate;
                audioFile.Frames = (uint)fileInfo.NumFrames;
            }
            catch (Exception)
            {
      
            }
            finally
            {
                if (audioFileReader != null) audioFileReader.Close();
                if (fileStream != null) fileStream.Close();
            }

            return audioFile;
        }

        /// <summary>
        /// Example: 88200 frames at 44100 Hz, 16-bit, 2 channels gives "2.000 s, 44100 Hz, 16-bit,
        /// stereo". A null file gives an empty string.
        /// </summary>
        public static string BuildWaveInfoString( AudioFile audioFile)
        {
            if (audioFile == null) return "";

            // The cast makes this a float division; a zero sample rate gives infinity, or NaN when
            // Frames is also zero.
            float duration = (float)audioFile.Frames / audioFile.SampleRate;
            string channelString = "";

            switch (audioFile.Channels)
            {
                case 1: channelString = "mono";   break;
                case 2: channelString = "stereo"; break;
                case 4: channelString = "quad";   break;
                case 6: channelString = "5.1";    break;
                // Channel counts without a name, such as 3 or 8, are shown as the bare number.
                default: channelString = audioFile.Channels.ToString(); break;
            }

            return
                duration.ToString("N3") + " s, " +
                 audioFile.SampleRate.ToString() + " Hz, " +
                 audioFile.BitDepth.ToString() + "-bit, " +
                 channelString + "";
        }

        /// <summary>
        /// Returns the size in bytes and the local last-write date in the current culture's short
        /// format; any failure, such as a missing file, gives an empty string.
        /// </summary>
        public static string BuildFileInfoString(string fileName)
        {
            try
            {
                long fileSizeBytes = new FileInfo(fileName).Length;
                string fileSizeString = fileSizeBytes.ToString() + " bytes, ";
                string modDateString = "last modified: ";
                DateTime modDate = System.IO.File.GetLastWriteTime(fileName);
                return fileSizeString + modDateString + modDate.ToShortDateString();
            }
            catch
            {
                return "";
            }
        }

        public static string[] GetFiles(string path, System.IO.SearchOption searchOption)
        {
            return GetFiles(path, "", searchOption);
        }

        /// <summary>
        /// Runs one directory search per extension and joins the results in extension order, so the
        /// array is grouped by extension, not sorted. An empty pattern becomes "*", so "*.wav" and
        /// the others match every file with that extension.
        /// </summary>
        public static string[] GetFiles(string path, string namePattern, System.IO.SearchOption searchOption)
        {
            if (namePattern == "") namePattern = "*";

            return  Directory.GetFiles(path, namePattern + ".wav",  searchOption)
                .Concat(Directory.GetFiles(path, namePattern + ".aif",  searchOption))
                .Concat(Directory.GetFiles(path, namePattern + ".aiff", searchOption))
                .Concat(Directory.GetFiles(path, namePattern + ".mp3",  searchOption))
                .Concat(Directory.GetFiles(path, namePattern + ".ogg",  searchOption))
                .Concat(Directory.GetFiles(path, namePattern + ".flac", searchOption)).ToArray();
        }

        /// <summary>
        /// Checks the same six extensions that GetFiles searches for, without regard to case.
        /// </summary>
        public static bool HasAudioExtension(string path)
        {
            string ext = Path.GetExtension(path).ToLower();  
            if( ext == ".wav" ||
                ext == ".aif" ||
                ext == ".aiff" ||
                ext == ".mp3" ||
                ext == ".ogg" ||
                ext == ".flac")
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
