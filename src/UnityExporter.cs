/*
 * Copies audio files into a Unity project's Assets tree, writes a .meta importer file beside each
 * copy, and can also generate a C# or UnityScript player script that loads the clips through
 * Resources. Export drives the whole run. It checks the path, may redirect output into a Resources
 * subfolder, copies the files, then writes the meta files and finally the script, reporting
 * progress through AudioExporter.OnNewCompletionPercentage. The private writers share the single
 * m_writer field: CreateTextFile opens it and each writer closes it, so only one output file is
 * open at a time. Copy and file-creation failures come back as false with a message in errorText.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace syleVel
{
    /// <summary>
    /// Writes plain text line by line through one shared writer; callers go through Export, which
    /// returns false at the first failed step.
    /// </summary>
    class UnityExporter
    {
        /// <summary>
        /// Points at whichever output file is being written. CreateTextFile replaces it, and
        /// WriteMetaFile or a script writer closes it before the next file is opened.
        /// </summary>
        private StreamWriter m_writer;

        // functions
        public bool Export(string[] fileNames, UnityOptions options, out string errorText)
        {
            // Progress runs from 0 to 95 while files are copied. 100 is sent only after every step
            // has succeeded.
            AudioExporter.OnNewCompletionPercentage(0);
            // The match ignores case but needs a backslash on both sides. "C:\Proj\Assets\Sfx"
            // passes, while "C:\Proj\Assets" (no trailing separator) or a path with forward
            // slashes gives -1 and is rejected.
            int indexOfAssets = options.ExportPath.ToLower().IndexOf("\\assets\\");
            if(indexOfAssets == -1)
            {
                errorText = "The export path does not include the 'Assets' folder.";
                return false;
            }
            // The folder and file names below are appended with no separator, so one is added
            // when ExportPath does not end with it.
            string exportPath = options.ExportPath;
            if (!exportPath.EndsWith("\\") && !exportPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                exportPath += Path.DirectorySeparatorChar;
            if (options.WriteScript)
            {
                // A script was requested, and it finds clips with Resources.Load, which only sees
                // assets under a folder named Resources. So that folder must exist inside the
                // export path.
                if (!Directory.Exists(exportPath + "Resources"))
                {
                    try
                    {
                        Directory.CreateDirectory(exportPath + "Resources");
                    }
                    catch (Exception)
                    {
                        errorText = "Cannot create the missing Resources folder that is required for the script to dynamically load the assets.";
                        return false;
                    }
                }
                // From here on, copies and meta files go into the subfolder: "C:\P\Assets\Sfx\"
                // becomes "C:\P\Assets\Sfx\Resources\". The script itself goes to
                // options.ScriptPath, which is separate.
                exportPath = exportPath + "Resources" + Path.DirectorySeparatorChar.ToString();

            }

            // Copy source files to the export path
            int completions = 0;
            foreach (string file in fileNames)
            {
                try
                {
                    // Overwrite is on, so re-exporting replaces earlier copies. Two sources with
                    // the same file name from different folders land on one target, and the later
                    // one wins.
                    File.Copy(file, exportPath + Path.GetFileName(file), true);
                }
                catch
                {
                    errorText = "Unable to copy the file '" + file + "' into '" + exportPath + "'." +
                        Environment.NewLine +
                        "Please make sure '" + options.ExportPath +
                        "' is a valid Unity project path, and that you have access rights.";
                    // Files copied before the failure stay in place, and no meta files or script
                    // are written for them.
                    return false;
                }
                // The count is read before it is incremented, and float casts avoid integer
                // division. With 4 files the reports are 0, 23.75, 47.5 and 71.25, so this loop
                // never reports 95 itself.
                AudioExporter.OnNewCompletionPercentage((float)completions * 95 / (float)fileNames.Length);
                completions++;
            }

            // Write Unity 'meta' files
            foreach (string file in fileNames)
            {
                // Each meta file is named after its copy plus ".meta", e.g. "boom.wav.meta". It
                // runs only after all copies succeeded, and every call creates a fresh GUID.
                if (!WriteMetaFile(exportPath + Path.GetFileName(file) + ".meta", options, out errorText))
                    return false;
            }

            // Write scripts
            if (options.WriteScript)
            {
                // Any script type other than CSharp falls through to the UnityScript writer.
                if (options.TypeOfScript == UnityOptions.ScriptType.CSharp)
                { 
                    if (!WriteCSharpScript(fileNames, options, out errorText))
                        return false;
                }
                else
                {
                    if (!WriteJavaScript(fileNames, options, out errorText))
                        return false;
                }
            }
            AudioExporter.OnNewCompletionPercentage(100); 
            // An empty errorText marks success, matching what CreateTextFile returns.
            errorText = "";
            return true;
        }
        /// <summary>
        /// Writes one key-value line per setting in a fixed order. The leading spaces in the key
        /// names nest the entries under AudioImporter and defaultSettings. The writer is closed
        /// here, so the caller can open the next file.
        /// </summary>
        private bool WriteMetaFile(string fileName, UnityOptions options, out string errorText)
        {
            if (!CreateTextFile(fileName, out errorText))
                return false;

            WriteMetaFileLine("fileFormatVersion", 2);
            // Hyphens are removed, giving 32 hex digits.
            WriteMetaFileLine("guid", Guid.NewGuid().ToString().Replace("-", ""));
            // Ticks of the local clock at the moment of writing.
            WriteMetaFileLine("timeCreated", DateTime.Now.Ticks.ToString());
            WriteMetaFileLine("licenseType", "Free");

            WriteMetaFileLine("AudioImporter", null);
            WriteMetaFileLine("  externalObjects", "{}");
            WriteMetaFileLine("  serializedVersion", 6);
            WriteMetaFileLine("  defaultSettings", null);
            // Enum options are cast to uint so they are written as numbers, not as member names.
            WriteMetaFileLine("    loadType", (uint)options.LoadingType);
            WriteMetaFileLine("    sampleRateSetting", (uint)options.SRateSettings);
            WriteMetaFileLine("    sampleRateOverride", options.SampleRateOverride);
            WriteMetaFileLine("    compressionFormat", (uint)options.Format);
            // Quality is a percentage scaled to the 0 to 1 range; 70 is written as 0.7.
            WriteMetaFileLine("    quality", (float)options.Quality / 100.0f);
            WriteMetaFileLine("    conversionMode", 0);
            WriteMetaFileLine("  platformSettingOverrides", "{}");
            // Booleans are written as 1 or 0.
            WriteMetaFileLine("  forceToMono", Convert.ToInt32(options.ForceToMono));
            WriteMetaFileLine("  normalize", Convert.ToInt32(options.Normalize));
            WriteMetaFileLine("  preloadAudioData", Convert.ToInt32(options.PreloadAudioData));
            WriteMetaFileLine("  loadInBackground", Convert.ToInt32(options.LoadInBackground));
            WriteMetaFileLine("  ambisonic", Convert.ToInt32(options.IsAmbisonic));
            WriteMetaFileLine("  3D", Convert.ToInt32(options.Is3D));
            // A null value writes the key with nothing after the colon.
            WriteMetaFileLine("  userData", null);
            WriteMetaFileLine("  assetBundleName", null);
            WriteMetaFileLine("  assetBundleVariant", null);

            m_writer.Close();
            return true;
        }
        /// <summary>
        /// Writes "name: value" using value.ToString(); when value is null, the line ends with
        /// "name: " and its trailing space.
        /// </summary>
        private void WriteMetaFileLine(string name, object value)
        {
            if (value != null)
                m_writer.WriteLine(name + ": " + value.ToString());
            else
                m_writer.WriteLine(name + ": ");
        }
        /// <summary>
        /// Removes any existing file at the path and opens a new ASCII writer into m_writer. If
        /// opening fails, m_writer is left as it was and false is returned with a message.
        /// </summary>
        private bool CreateTextFile(string path, out string errorText)
        {
            // Remove file if it already exists
            if (File.Exists(path))
            {
                File.Delete(path);
            }

            try
            {
                // Append is false, so the file is always written from its start.
                m_writer = new StreamWriter(path, false, System.Text.Encoding.ASCII);
            }
            catch
            {
                errorText = "Unable to create the file '" + path + "'." +
                    Environment.NewLine +
                    "Please make sure that it is a valid path, and that you have access rights.";
                return false;
            }

            errorText = "";
            return true;
        }
        /// <summary>
        /// Emits a MonoBehaviour as source text, line by line. Clip file names and the IsLoop and
        /// Is3D options are fixed into the generated code at export time.
        /// </summary>
        private bool WriteCSharpScript(string[] fileNames, UnityOptions options, out string errorText)
        {
            if (!CreateTextFile(options.ScriptPath, out errorText))
                return false;

            // The header text from options is written verbatim before everything else.
            m_writer.WriteLine(options.ScriptHeader);
            m_writer.WriteLine("using UnityEngine;");
            m_writer.WriteLine("using System.Collections;");
            m_writer.WriteLine("");
            // The class name is the script's file name without extension, with spaces turned into
            // underscores, e.g. "Foot Steps.cs" gives "Foot_Steps". Unity expects a
            // MonoBehaviour's class name to match its file name.
            m_writer.WriteLine("public class " + Path.GetFileNameWithoutExtension(options.ScriptPath).Replace(" ", "_") + " : MonoBehaviour");
            m_writer.WriteLine("{");
            // Write Members
            m_writer.WriteLine("    public enum PlayingMode");
            m_writer.WriteLine("    {");
            m_writer.WriteLine("        Sequential,");
            m_writer.WriteLine("        Shuffle,");
            m_writer.WriteLine("        FullRandom,");
            m_writer.WriteLine("    }");
            m_writer.WriteLine("");
            m_writer.WriteLine("    public PlayingMode playingMode = PlayingMode.Shuffle;");
            m_writer.WriteLine("    [Range(0,1)]");
            m_writer.WriteLine("    public float minVolume = 0.0f;");
            m_writer.WriteLine("    [Range(0,1)]");
            m_writer.WriteLine("    public float maxVolume = 1.0f;");
            m_writer.WriteLine("    [Range(0,2)]");
            m_writer.WriteLine("    public float maxPitchVariation = 1.0f;");
            m_writer.WriteLine("");
            m_writer.WriteLine("    private AudioClip[] audioClips = null;");
            // -1 means nothing has played yet, so the first Sequential call moves to index 0.
            m_writer.WriteLine("    private int lastIndex = -1;");
            m_writer.WriteLine("");
            m_writer.WriteLine("    void Start () ");
            m_writer.WriteLine("    {");
            // Clips are loaded by file name without extension, relative to the Resources folder
            // that holds them.
            m_writer.WriteLine("        audioClips = new AudioClip[" + fileNames.Length.ToString() + "];");
            // One load per exported file, in fileNames order, so clip index i is fileNames[i].
            for (int i = 0; i < fileNames.Length; i++)
            {
                m_writer.WriteLine("        audioClips[" + i.ToString() + "] = Resources.Load<AudioClip>(\"" + Path.GetFileNameWithoutExtension(fileNames[i]) + "\");");
            }
            m_writer.WriteLine("    }");
            m_writer.WriteLine("");
            m_writer.WriteLine("    public void PlaySFX()");
            m_writer.WriteLine("    {");
            m_writer.WriteLine("        switch (playingMode)");
            m_writer.WriteLine("        {");
            m_writer.WriteLine("            case PlayingMode.Sequential:");
            // With 3 clips, calls give 0, 1, 2, then the increment reaches 3 and wraps to 0.
            m_writer.WriteLine("                lastIndex++;");
            m_writer.WriteLine("                if (lastIndex == audioClips.Length)");
            m_writer.WriteLine("                    lastIndex = 0;");
            m_writer.WriteLine("                break;");
            m_writer.WriteLine("            case PlayingMode.Shuffle:");
            m_writer.WriteLine("                int newIndex = lastIndex;");
            // Draws again until the index differs from the last one; a single clip is drawn once.
            m_writer.WriteLine("                while (lastIndex == (newIndex = Random.Range(0, audioClips.Length)) && audioClips.Length > 1) { }");
            m_writer.WriteLine("                lastIndex = newIndex;");
            m_writer.WriteLine("                break;");
            m_writer.WriteLine("            case PlayingMode.FullRandom:");
            // FullRandom may repeat the previous clip; Random.Range with int bounds excludes the
            // upper bound.
            m_writer.WriteLine("                lastIndex = Random.Range(0, audioClips.Length);");
            m_writer.WriteLine("                break;");
            m_writer.WriteLine("        }");
            m_writer.WriteLine("");
            // A new AudioSource is added on every call, so overlapping plays do not cut each other
            // off.
            m_writer.WriteLine("        AudioSource audioSource = (AudioSource)gameObject.AddComponent<AudioSource>();");
            // The exponent is v*(2r-1), with r between 0 and 1, so it lies between -v and v. With
            // the default v = 1.0 the pitch ranges from 0.5 to 2, up to an octave down or up.
            m_writer.WriteLine("        audioSource.pitch = (float)Mathf.Pow(2.0f, maxPitchVariation * (2.0f * Random.value - 1.0f));");
            // The volume is picked uniformly between minVolume and maxVolume.
            m_writer.WriteLine("        audioSource.volume = minVolume + (maxVolume - minVolume) * Random.value;");
            // Looping is chosen now, from the export options, and cannot be changed later from the
            // generated script's fields.
            if (options.IsLoop)
            {
                m_writer.WriteLine("        audioSource.loop = true;");
            }
            else
            {
                m_writer.WriteLine("        audioSource.loop = false;");
            }
            if (options.Is3D)
            {
                // spatialBlend 1 makes the source fully 3D, and 0 makes it 2D.
                m_writer.WriteLine("        audioSource.spatialBlend = 1.0f;");
            }
            else
            {
                m_writer.WriteLine("        audioSource.spatialBlend = 0.0f;");
            }
            m_writer.WriteLine("        audioSource.clip = audioClips[lastIndex];");
            m_writer.WriteLine("        audioSource.Play();");
            m_writer.WriteLine("        if(audioSource.loop == false)");
            // Non-looping sources remove themselves once their clip length in seconds has passed.
            // Looping ones stay until StopLoops.
            m_writer.WriteLine("            Destroy(audioSource, audioClips[lastIndex].length);");
            m_writer.WriteLine("    }");
            m_writer.WriteLine("");
            m_writer.WriteLine("    void StopLoops()");
            m_writer.WriteLine("    {");
            m_writer.WriteLine("        AudioSource[] audioSources = gameObject.GetComponents<AudioSource>();");
            m_writer.WriteLine("        foreach(AudioSource source in audioSources)");
            // Every AudioSource on the game object is destroyed, including non-looping ones still
            // playing and any not added by PlaySFX.
            m_writer.WriteLine("            Destroy(source);");
            m_writer.WriteLine("    }");
            m_writer.WriteLine("");
            m_writer.WriteLine("}");

            m_writer.Close();

            return true;

        }

        /// <summary>
        /// Emits the same player as WriteCSharpScript but in UnityScript syntax. It has no class
        /// declaration, so the script's file name never appears inside it.
        /// </summary>
        private bool WriteJavaScript(string[] fileNames, UnityOptions options, out string errorText)
        {
            if (!CreateTextFile(options.ScriptPath, out errorText))
                return false;

            // Write Members
            m_writer.WriteLine(options.ScriptHeader);
            m_writer.WriteLine("");
            // Strict mode in UnityScript turns off dynamic typing, so variables need known types.
            m_writer.WriteLine("#pragma strict");
            m_writer.WriteLine("");
            m_writer.WriteLine("enum PlayingMode");
            m_writer.WriteLine("{");
            m_writer.WriteLine("    Sequential,");
            m_writer.WriteLine("    Shuffle,");
            m_writer.WriteLine("    FullRandom,");
            m_writer.WriteLine("}");
            m_writer.WriteLine("");
            m_writer.WriteLine("var playingMode : PlayingMode = PlayingMode.Shuffle;");
            m_writer.WriteLine("@Range(0,1)");
            m_writer.WriteLine("var minVolume : float = 0.0f;");
            m_writer.WriteLine("@Range(0,1)");
            m_writer.WriteLine("var maxVolume : float = 1.0f;");
            m_writer.WriteLine("@Range(0,2)");
            m_writer.WriteLine("var maxPitchVariation : float = 1.0f;");
            m_writer.WriteLine("");
            m_writer.WriteLine("private var audioClips : AudioClip[]  = null;");
            m_writer.WriteLine("private var lastIndex : int = -1;");
            m_writer.WriteLine("");
            m_writer.WriteLine("function Start ()");
            m_writer.WriteLine("{");
            m_writer.WriteLine("    audioClips = new AudioClip[" + fileNames.Length.ToString() + "];");
            for (int i = 0; i < fileNames.Length; i++)
            {
                // The untyped Resources.Load result is converted with "as", which yields null if
                // the asset is not an AudioClip.
                m_writer.WriteLine("    audioClips[" + i.ToString() + "] = Resources.Load(\"" + Path.GetFileNameWithoutExtension(fileNames[i]) + "\") as AudioClip;");
            }
            m_writer.WriteLine("}");
            m_writer.WriteLine("");
            m_writer.WriteLine("function PlaySFX()");
            m_writer.WriteLine("{");
            m_writer.WriteLine("    switch (playingMode)");
            m_writer.WriteLine("    {");
            m_writer.WriteLine("        case PlayingMode.Sequential:");
            m_writer.WriteLine("            lastIndex++;");
            m_writer.WriteLine("            if (lastIndex == audioClips.Length)");
            m_writer.WriteLine("                lastIndex = 0;");
            m_writer.WriteLine("            break;");
            m_writer.WriteLine("        case PlayingMode.Shuffle:");
            // The loop below tests newIndex == -1 so that the first call always draws at least
            // once.
            m_writer.WriteLine("            var newIndex : int = lastIndex;");
            // Same redraw rule as the C# script: a single clip is drawn once.
            m_writer.WriteLine("            while (newIndex == -1 || (lastIndex == newIndex && audioClips.Length > 1))");
            m_writer.WriteLine("                newIndex = Random.Range(0, audioClips.Length);");
            m_writer.WriteLine("            lastIndex = newIndex;");
            m_writer.WriteLine("            break;");
            m_writer.WriteLine("        case PlayingMode.FullRandom:");
            m_writer.WriteLine("            lastIndex = Random.Range(0, audioClips.Length);");
            m_writer.WriteLine("            break;");
            m_writer.WriteLine("    }");
            m_writer.WriteLine("");
            // UnityScript writes generic calls with a dot before the type argument.
            m_writer.WriteLine("    var audioSource : AudioSource = gameObject.AddComponent.<AudioSource>();");
            m_writer.WriteLine("    audioSource.pitch = Mathf.Pow(2.0f, maxPitchVariation * (2.0f * Random.value - 1.0f));");
            m_writer.WriteLine("    audioSource.volume = minVolume + (maxVolume - minVolume) * Random.value;");
            if (options.IsLoop)
            {
                m_writer.WriteLine("    audioSource.loop = true;");
            }
            else
            {
                m_writer.WriteLine("    audioSource.loop = false;");
            }
            if (options.Is3D)
            {
                m_writer.WriteLine("    audioSource.spatialBlend = 1.0f;");
            }
            else
            {
                m_writer.WriteLine("    audioSource.spatialBlend = 0.0f;");
            }
            m_writer.WriteLine("    audioSource.clip = audioClips[lastIndex];");
            m_writer.WriteLine("    audioSource.Play();");
            m_writer.WriteLine("    if(audioSource.loop == false)");
            m_writer.WriteLine("        Destroy(audioSource, audioClips[lastIndex].length);");
            m_writer.WriteLine("}");
            m_writer.WriteLine("");
            m_writer.WriteLine("function StopLoops()");
            m_writer.WriteLine("{");
            m_writer.WriteLine("    var audioSources : AudioSource[] = gameObject.GetComponents.<AudioSource>();");
            m_writer.WriteLine("    for(var source : AudioSource in audioSources)");
            m_writer.WriteLine("        Destroy(source);");
            m_writer.WriteLine("}");
            // The writer is closed here so that it does not stay open after Export returns.
            m_writer.Close();

            return true;

        }
    }
}
