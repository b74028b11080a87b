/*
 * Builds an FMOD Designer project as a hand-written XML text file. It is written in one forward
 * pass: Export opens the file through CreateXMLFile, then writes the project header, an event
 * category, a sound definition folder, an event group, two sound banks and a block of fixed
 * project settings, in that order. All writing goes through WriteStartElement, WriteEndElement and
 * WriteElement. These share the StreamWriter and a stack of open element names, so each start must
 * be matched by an end in the same order. The helpers for events, sounds, definitions, waveforms
 * and banks each write one complete, balanced element. Progress and cancellation go through the
 * static AudioExporter members between stages.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;
using System.Media;
using System.Windows.Forms;

namespace syleVel
{
    /// <summary>
    /// Exports audio files to an FMOD Designer project.
    /// </summary>
    class FMODDesignerExporter
    {
        /// <summary>
        /// Stack of the element names that are still open. WriteStartElement pushes a name and
        /// WriteEndElement pops the last one to write its closing tag. IsCancelled drains the stack
        /// so that a cancelled file still ends with matching closing tags.
        /// </summary>
        private List<string> m_elements = new List<string>();
        /// <summary>
        /// Created by CreateXMLFile at the start of each Export. It is closed at the end of Export,
        /// or by IsCancelled when the user cancels.
        /// </summary>
        private StreamWriter m_writer;
        /// <summary>
        /// Nine platform keys. Each per-platform loop writes one element per key, named "_" + key +
        /// suffix (for example "_XBOX360_builddirectory"), in this order.
        /// </summary>
        private string[] m_platforms = { "PC", "XBOX360", "PSP", "PS3", "WII", "3DS", "NGP", "ANDROID", "IOS" };
        /// <summary>
        /// Set from the options at the start of Export. It is written as the soundbankname of every
        /// waveform entry in a sound definition, as the bankname of every simple event, and as the
        /// name of the non-default sound bank, so all of these refer to the same bank.
        /// </summary>
        private string m_bankName;
        private string m_eventGroupName;

        /// <summary>
        /// Returns true with "Export successful." or false with a message in errorText. Because
        /// every element goes straight to the stream, the order of the calls below is the order of
        /// the XML. The per-file helpers are called with the same fileNames array in the same
        /// order, so position i stands for the same file in each section.
        /// </summary>
        public bool Export(string[] fileNames, FMODDesignerOptions options, out string errorText)
        {
            // Some initialization
            AudioExporter.OnNewCompletionPercentage(0);
            // This check runs before the file is created, so a cancel here leaves nothing on disk
            // and needs no cleanup. Later checks go through IsCancelled, because by then the
            // writer is open.
            if (AudioExporter.Cancelled)
            {
                errorText = "Export cancelled by the user.";
                return false;
            }

            // Written as soundbank_nextid. Only one named soundbank element is written later, in
            // addition to the default bank properties.
            uint soundbankNextId = 1;
            m_bankName = options.SoundBankName;
            m_eventGroupName = options.EventGroupName;

            // Create XML file
            if (!CreateXMLFile(options.ExportPath, out errorText))
            {
                return false;
            }

            WriteStartElement("project");
            // The project name is the export file name without its folder or extension, so
            // "C:\out\game.fdp" gives "game".
            WriteElement("name", Path.GetFileNameWithoutExtension(options.ExportPath));
            WriteGUID();
            WriteElement("version", 4);
            WriteElement("eventgroup_nextid", 0);
            WriteElement("soundbank_nextid", soundbankNextId);

            // One hidden sound definition and one simple event are written per file when simple
            // events are on. The next ids are therefore set to the file count, for example 3 for
            // three files, and to 0 otherwise.
            if (options.CreateSimpleEvents)
            {
                WriteElement("sounddef_nextid", fileNames.Count());
            }
            else
            {
                WriteElement("sounddef_nextid", 0);
            }

            WriteElement("build_project", 1);
            WriteElement("build_headerfile", 0);
            WriteElement("build_banklists", 0);
            WriteElement("build_programmerreport", 0);
            WriteElement("build_applytemplate", 0);
            WriteElement("build_continue_on_error", 0);
            WriteElement("currentlanguage", "default");
            WriteElement("primarylanguage", "default");
            WriteElement("language", "default");
            // A null value makes WriteElement write an empty element, here
            // <templatefilename></templatefilename>.
            WriteElement("templatefilename", null);
            WriteElement("templatefileopen", 1);

            // Create event categories...
            WriteStartElement("eventcategory");
            WriteElement("name", "music");
            WriteGUID();
            WriteElement("volume_db", 0);
            WriteElement("pitch", 0);
            WriteElement("maxplaybacks", 0);
            WriteElement("maxplaybacks_behavior", "Steal_oldest");
            WriteElement("notes", null);
            WriteElement("open", 0);
            WriteEndElement();

            // Create sound def categories...
            WriteStartElement("sounddeffolder");
            WriteElement("name", "master");
            WriteGUID();
            WriteElement("open", 0);
            // The hidden folder below is nested inside the "master" folder, which stays open until
            // both the simple-event definitions and any plain definitions have been written.
            if (options.CreateSimpleEvents)
            {
                AudioExporter.OnNewCompletionPercentage(10);
                AudioExporter.OnNewPerformedTask("Creating hidden sound definitions for simple events...");
                if (IsCancelled())
                {
                    errorText = "Export cancelled by the user.";
                    return false;
                }
                // This folder is closed at the WriteEndElement after the loop, before any plain
                // sound definitions are added to "master".
                WriteStartElement("sounddeffolder");
                WriteElement("name", "__simpleevent_sounddef__");
                WriteGUID();
                WriteElement("open", 0);

                // Add sound definitions
                for (int i = 0; i < fileNames.Count(); i++)
                {
                    // The index i becomes part of the definition's name. WriteSound later rebuilds
                    // the same name with the same i, so the two must stay in step.
                    WriteSoundDef(fileNames[i], true, i, options);                    
                }
                WriteEndElement();
            }
            // This can run together with the simple-event block. In that case every file gets both
            // a hidden definition and a plain one named after the file.
            if (options.CreateSoundDefs)
            {
                AudioExporter.OnNewPerformedTask("Creating sound definitions...");
                AudioExporter.OnNewCompletionPercentage(10);
                if (IsCancelled())
                {
                    errorText = "Export cancelled by the user.";
                    return false;
                }
                foreach (string file in fileNames)
                {
                    // Index 0 is passed but ignored, because a plain definition is named only by
                    // the file name without its extension.
                    WriteSoundDef(file, false, 0, options);                    
                }
            }
            // Closes the "master" sound definition folder opened above.
            WriteEndElement();

            // Create event group
            AudioExporter.OnNewCompletionPercentage(30);
            // Every simple event goes into this single event group, named from the options.
            WriteStartElement("eventgroup");
            WriteElement("name", m_eventGroupName);
            WriteGUID();
            WriteElement("eventgroup_nextid", 0);

            if (options.CreateSimpleEvents)
            {
                WriteElement("event_nextid", fileNames.Count());
            }
            else
            {
                WriteElement("event_nextid", 0);
            }
            WriteElement("open", 1);
            WriteElement("notes", null);
            if (options.CreateSimpleEvents)
            {
                AudioExporter.OnNewPerformedTask("Creating simple events...");
                if (IsCancelled())
                {
                    errorText = "Export cancelled by the user.";
                    return false;
                }
                for (int i = 0; i < fileNames.Count(); i++)
                {
                    // Uses the same i as the hidden definitions, so each event's sound names the
                    // definition written for the same file.
                    WriteSimpleEvent(fileNames[i], i, options);
                }
            }
            WriteEndElement();

            // Create sound banks
            AudioExporter.OnNewPerformedTask("Creating sound banks...");
            AudioExporter.OnNewCompletionPercentage(60);
            if (IsCancelled())
            {
                errorText = "Export cancelled by the user.";
                return false;
            }
            // The default bank properties are written first. A null file list is acceptable
            // because WriteSoundBank only walks the list for a named bank.
            WriteSoundBank("default", true, null);
            // The named bank gets one waveform entry per file, in the same order as fileNames.
            WriteSoundBank(m_bankName, false, fileNames);            

            AudioExporter.OnNewCompletionPercentage(90);
            if (IsCancelled())
            {
                errorText = "Export cancelled by the user.";
                return false;
            }
            WriteElement("notes", null);
            WriteElement("currentplatform", "PC");
            // Writes six settings per platform, 54 elements for the nine keys, all empty except
            // the interactive music flag.
            foreach (string platform in m_platforms)
            {
                WriteElement("_" + platform + "_encryptionkey", null);
                WriteElement("_" + platform + "_builddirectory", null);
                WriteElement("_" + platform + "_audiosourcedirectory", null);
                WriteElement("_" + platform + "_prebuildcommands", null);
                WriteElement("_" + platform + "_postbuildcommands", null);
                WriteElement("_" + platform + "_buildinteractivemusic", "yes");
            }
            WriteElement("presavecommands", null);
            WriteElement("postsavecommands", null);
            WriteElement("neweventusetemplate", 0);
            WriteElement("neweventlasttemplatename", null);
            // Composition stays open until the WriteEndElement just before the project's own end.
            // CompositionUI, opened next, is closed once the scene and theme editors have been
            // written.
            WriteStartElement("Composition");
            WriteElement("AuditionConsoleControlRepository", null);
            WriteStartElement("CompositionUI");

            WriteStartElement("SceneEditor");
            WriteElement("SceneEditorItemRepository", null);
            WriteEndElement();

            WriteStartElement("ThemeEditor");
            WriteElement("ThemeEditorItemRepository", null);
            WriteEndElement();

            WriteEndElement();
            WriteStartElement("CueFactory");
            WriteElement("UID", 1);
            WriteEndElement();
            WriteElement("CueRepository", null);
            WriteStartElement("ExtLinkFactory");
            WriteElement("UID", 1);
            WriteEndElement();
            WriteElement("ExtLinkRepository", null);
            WriteStartElement("ExtSegmentFactory");
            WriteElement("UID", 1);
            WriteEndElement();
            WriteStartElement("MusicSettings");
            WriteElement("BaseVolume", 1);
            WriteElement("BaseReverbLevel", 1);
            WriteEndElement();
            WriteStartElement("ParameterFactory");
            WriteElement("UID", 1);
            WriteEndElement();
            WriteElement("ParameterRepository", null);
            WriteElement("SceneRepository", null);
            WriteElement("SegmentRepository", null);
            WriteElement("SharedFile", null);
            WriteStartElement("ThemeFactory");
            WriteElement("UID", 1);
            WriteEndElement();
            WriteElement("ThemeRepository", null);
            WriteStartElement("TimelineFactory");
            WriteElement("UID", 1);
            WriteEndElement();
            WriteElement("TimelineRepository", null);
            WriteEndElement();
            // End of project
            WriteEndElement();

            // Save and close
            m_writer.Close();
            // Reported only after the writer is closed, so 100% means the file is complete on
            // disk.
            AudioExporter.OnNewCompletionPercentage(100);

            errorText = "Export successful.";
            return true;
        }

        /// <summary>
        /// On cancellation, closes every element still open and then closes the writer. Any
        /// failure while doing so is swallowed, so cancelling never throws. The file left on disk
        /// can be partial.
        /// </summary>
        private bool IsCancelled()
        {
            if (AudioExporter.Cancelled)
            {
                try
                {
                    // Pops one name per call until the stack is empty, writing the closing tags
                    // from the innermost element outward.
                    while (m_elements.Count > 0)
                        WriteEndElement();
                    m_writer.Close();
                }
                catch
                {
                }
            }
            // The flag is read again after cleanup. Callers return false when it is true and must
            // not write anything more, because the writer is already closed.
            return AudioExporter.Cancelled;
        }

        /// <summary>
        /// Wraps a full event from WriteEvent in a simpleevent element, then adds the simple-event
        /// playback settings, the bank name, per-platform sample-rate settings and the file path
        /// exactly as given.
        /// </summary>
        private void WriteSimpleEvent(string fileName, int index, FMODDesignerOptions options)
        {
            WriteStartElement("simpleevent");
            WriteEvent(fileName, index, options);
            WriteElement("playcount", 0);
            WriteElement("loopcount", 0);
            WriteElement("queuedsounds", 1);
            WriteElement("polyphony", 1);
            WriteElement("totalgrains", 0);
            WriteElement("mingraininterval", 1);
            WriteElement("maxgraininterval", 1);
            WriteElement("randomrepeatsounds", 0);
            WriteElement("randomrepeatsilences", 0);
            WriteElement("shuffleglobal", 0);
            WriteElement("sequentialrememberposition", 0);
            WriteElement("sequentialglobal", 0);
            // Links the event to the bank written later by WriteSoundBank under the same
            // m_bankName.
            WriteElement("bankname", m_bankName);
            foreach (string platform in m_platforms)
            {
                WriteElement("_" + platform + "_resamplemode", "Off");
                WriteElement("_" + platform + "_automaticsampleratepercentage", 100);
                WriteElement("_" + platform + "_fixedsamplerate", 48000);
            }
            // The full source path is written unchanged, not just the file name.
            WriteElement("unmanagedwaveform", fileName);
            WriteEndElement();
        }

        /// <summary>
        /// Writes one event that holds a single layer, and that layer holds a single sound. Most
        /// event properties come from options.DefaultSimpleEvent, so every simple event in one
        /// export gets the same settings. The rest are fixed literals. The event element opened
        /// here is closed at the end of this method.
        /// </summary>
        private void WriteEvent(string fileName, int index, FMODDesignerOptions options)
        {
            // For "C:\sfx\boom.wav" this gives "boom event", and the layer below becomes "boom
            // event layer".
            string eventName = Path.GetFileNameWithoutExtension(fileName) + " event";
            WriteStartElement("event");
            WriteElement("name", eventName);
            WriteGUID();
            WriteElement("parameter_nextid", 0);
            WriteElement("layer_nextid", 1);
            WriteStartElement("layer");
            WriteElement("name", eventName + " layer");
            WriteElement("height", 100);
            WriteElement("envelope_nextid", 0);
            WriteElement("mute", 0);
            WriteElement("solo", 0);
            WriteElement("soundlock", 0);
            WriteElement("envlock", 0);
            WriteElement("priority", -1);
            // The sound goes inside the layer, before the layer's per-platform enable flags and
            // before the layer is closed.
            WriteSound(fileName, index);
            foreach (string platform in m_platforms)
            {
                WriteElement("_" + platform + "_enable", 1);
            }
            // Closes the layer. The elements that follow belong to the event itself.
            WriteEndElement();
            WriteElement("car_rpm", 0);
            // WriteElement turns numbers into text with ToString, which uses the current culture,
            // so the decimal separator depends on the machine's regional settings.
            WriteElement("car_rpmsmooth", .075);
            WriteElement("car_loadsmooth", .05);
            WriteElement("car_loadscale", 6);

            // Option values go through ToString in WriteElement, and a null value gives an empty
            // element.
            WriteElement("volume_db", options.DefaultSimpleEvent.Volume);
            WriteElement("pitch", options.DefaultSimpleEvent.Pitch);
            WriteElement("pitch_units", "Octaves");
            WriteElement("pitch_randomization", options.DefaultSimpleEvent.PitchRnd);
            WriteElement("pitch_randomization_units", "Octaves");
            WriteElement("volume_randomization", options.DefaultSimpleEvent.VolumeRnd);
            WriteElement("priority", options.DefaultSimpleEvent.Priority);
            WriteElement("maxplaybacks", options.DefaultSimpleEvent.MaxPlaybacks);
            // Written as the text that ToString returns, not as a number.
            WriteElement("maxplaybacks_behavior", options.DefaultSimpleEvent.MaxPlaybackMode.ToString());
            WriteElement("stealpriority", options.DefaultSimpleEvent.StealPriority);
            WriteElement("mode", options.DefaultSimpleEvent.Mode.ToString());
            WriteElement("ignoregeometry", "No");
            WriteElement("rolloff", "Logarithmic");
            WriteElement("mindistance", 1);
            WriteElement("maxdistance", 10000);
            WriteElement("auto_distance_filtering", "Off");
            WriteElement("distance_filter_centre_freq", 1500);
            WriteElement("headrelative", "World_relative");
            WriteElement("oneshot", "No");
            WriteElement("istemplate", "No");
            WriteElement("usetemplate", null);
            WriteElement("notes", options.DefaultSimpleEvent.Notes);
            WriteElement("category", "master");
            WriteElement("position_randomization_min", 0);
            WriteElement("position_randomization", 0);
            WriteElement("speaker_l", 1);
            WriteElement("speaker_c", 0);
            WriteElement("speaker_r", 1);
            WriteElement("speaker_ls", 0);
            WriteElement("speaker_rs", 0);
            WriteElement("speaker_lb", 0);
            WriteElement("speaker_rb", 0);
            WriteElement("speaker_lfe", 0);
            WriteElement("speaker_config", 0);
            WriteElement("speaker_pan_r", 1);
            WriteElement("speaker_pan_theta", 0);
            WriteElement("cone_inside_angle", 360);
            WriteElement("cone_outside_angle", 360);
            WriteElement("cone_outside_volumedb", 0);
            WriteElement("doppler_scale", 1);
            WriteElement("reverbdrylevel_db", options.DefaultSimpleEvent.ReverbDryLevel);
            WriteElement("reverblevel_db", options.DefaultSimpleEvent.ReverbWetLevel);
            WriteElement("speaker_spread", 0);
            WriteElement("panlevel3d", 1);
            WriteElement("fadein_time", options.DefaultSimpleEvent.FadeInTime);
            WriteElement("fadeout_time", options.DefaultSimpleEvent.FadeOutTime);
            WriteElement("spawn_intensity", options.DefaultSimpleEvent.SpawnIntensity);
            WriteElement("spawn_intensity_randomization", options.DefaultSimpleEvent.SpawnIntensityRnd);
            WriteElement("TEMPLATE_PROP_LAYERS", 1);
            WriteElement("TEMPLATE_PROP_KEEP_EFFECTS_PARAMS", 1);
            WriteElement("TEMPLATE_PROP_VOLUME", 0);
            WriteElement("TEMPLATE_PROP_PITCH", 1);
            WriteElement("TEMPLATE_PROP_PITCH_RANDOMIZATION", 1);
            WriteElement("TEMPLATE_PROP_VOLUME_RANDOMIZATION", 1);
            WriteElement("TEMPLATE_PROP_PRIORITY", 1);
            WriteElement("TEMPLATE_PROP_MAX_PLAYBACKS", 1);
            WriteElement("TEMPLATE_PROP_MAX_PLAYBACKS_BEHAVIOR", 1);
            WriteElement("TEMPLATE_PROP_STEAL_PRIORITY", 1);
            WriteElement("TEMPLATE_PROP_MODE", 1);
            WriteElement("TEMPLATE_PROP_IGNORE_GEOMETRY", 1);
            WriteElement("TEMPLATE_PROP_X_3D_ROLLOFF", 1);
            WriteElement("TEMPLATE_PROP_X_3D_MIN_DISTANCE", 1);
            WriteElement("TEMPLATE_PROP_X_3D_MAX_DISTANCE", 1);
            WriteElement("TEMPLATE_PROP_X_3D_POSITION", 1);
            WriteElement("TEMPLATE_PROP_X_3D_MIN_POSITION_RANDOMIZATION", 1);
            WriteElement("TEMPLATE_PROP_X_3D_POSITION_RANDOMIZATION", 1);
            WriteElement("TEMPLATE_PROP_X_3D_CONE_INSIDE_ANGLE", 1);
            WriteElement("TEMPLATE_PROP_X_3D_CONE_OUTSIDE_ANGLE", 1);
            WriteElement("TEMPLATE_PROP_X_3D_CONE_OUTSIDE_VOLUME", 1);
            WriteElement("TEMPLATE_PROP_X_3D_DOPPLER_FACTOR", 1);
            WriteElement("TEMPLATE_PROP_REVERB_WET_LEVEL", 1);
            WriteElement("TEMPLATE_PROP_REVERB_DRY_LEVEL", 1);
            WriteElement("TEMPLATE_PROP_X_3D_SPEAKER_SPREAD", 1);
            WriteElement("TEMPLATE_PROP_X_3D_PAN_LEVEL", 1);
            WriteElement("TEMPLATE_PROP_X_2D_SPEAKER_L", 1);
            WriteElement("TEMPLATE_PROP_X_2D_SPEAKER_C", 1);
            WriteElement("TEMPLATE_PROP_X_2D_SPEAKER_R", 1);
            WriteElement("TEMPLATE_PROP_X_2D_SPEAKER_LS", 1);
            WriteElement("TEMPLATE_PROP_X_2D_SPEAKER_RS", 1);
            WriteElement("TEMPLATE_PROP_X_2D_SPEAKER_LR", 1);
            WriteElement("TEMPLATE_PROP_X_2D_SPEAKER_RR", 1);
            WriteElement("TEMPLATE_PROP_X_SPEAKER_LFE", 1);
            WriteElement("TEMPLATE_PROP_ONESHOT", 1);
            WriteElement("TEMPLATE_PROP_FADEIN_TIME", 1);
            WriteElement("TEMPLATE_PROP_FADEOUT_TIME", 1);
            WriteElement("TEMPLATE_PROP_NOTES", 1);
            WriteElement("TEMPLATE_PROP_USER_PROPERTIES", 1);
            WriteElement("TEMPLATE_PROP_CATEGORY", 0);
            foreach (string platform in m_platforms)
            {
                WriteElement("_" + platform + "_enable", 1);
            }
            // Closes the event element opened at the top of this method.
            WriteEndElement();
        }

        /// <summary>
        /// Writes the sound placed in an event's layer. Its name points into the hidden
        /// simple-event folder.
        /// </summary>
        private void WriteSound(string fileName, int index)
        {
            WriteStartElement("sound");
            // This must produce exactly the name WriteSoundDef gives the hidden definition for the
            // same file and index. For "C:\sfx\boom.wav" at index 2, both give
            // "/__simpleevent_sounddef__/boom_2".
            WriteElement("name", "/__simpleevent_sounddef__/" + Path.GetFileNameWithoutExtension(fileName) + "_" + index.ToString());
            WriteElement("x", 0);
            WriteElement("width", 1);
            WriteElement("startmode", 0);
            WriteElement("loopmode", 1);
            WriteElement("loopcount2", -1);
            WriteElement("autopitchenabled", 0);
            WriteElement("autopitchparameter", 0);
            WriteElement("autopitchreference", 0);
            WriteElement("autopitchatzero", 0);
            WriteElement("finetune", 0);
            WriteElement("volume", 1);
            WriteElement("fadeintype", 0);
            WriteElement("fadeouttype", 0);
            WriteEndElement();
        }

        /// <summary>
        /// Writes one sound definition with a single waveform entry. Playback, spawn, pitch,
        /// volume, position and delay values all come from options.DefaultSoundDef, so every
        /// definition in one export shares them.
        /// </summary>
        private void WriteSoundDef(string fileName, bool bForSimpleEvent, int index, FMODDesignerOptions options)
        {
            WriteStartElement("sounddef");
            // Hidden definitions get the folder path plus an index suffix. Plain ones get only the
            // file name without its extension, so two files with the same name in different
            // folders give plain definitions with the same name.
            if (bForSimpleEvent)
            {
                WriteElement("name", "/__simpleevent_sounddef__/" + Path.GetFileNameWithoutExtension(fileName) + "_" + index.ToString());
            }
            else
            {
                WriteElement("name", Path.GetFileNameWithoutExtension(fileName));
            }
            WriteGUID();
            // The playing mode is written as the text ToString returns.
            WriteElement("type", options.DefaultSoundDef.PlayingMode.ToString());
            WriteElement("playlistmode", 0);
            WriteElement("randomrepeatsounds", 0);
            WriteElement("randomrepeatsilences", 0);
            WriteElement("shuffleglobal", 0);
            WriteElement("sequentialrememberposition", 0);
            WriteElement("sequentialglobal", 0);

            WriteElement("spawntime_min", options.DefaultSoundDef.SpawnTimeMin);
            WriteElement("spawntime_max", options.DefaultSoundDef.SpawnTimeMax);
            WriteElement("spawn_max", options.DefaultSoundDef.SpawnMax);
            WriteElement("mode", 0);
            WriteElement("pitch", options.DefaultSoundDef.Pitch);
            WriteElement("pitch_randmethod", 1);
            WriteElement("pitch_random_min", 0);
            WriteElement("pitch_random_max", 0);
            WriteElement("pitch_randomization", options.DefaultSoundDef.PitchRnd);
            // The cast writes this value as an integer rather than as text.
            WriteElement("pitch_recalculate", (int)options.DefaultSoundDef.PitchRecalculate);

            WriteElement("volume_db", options.DefaultSoundDef.Volume);
            WriteElement("volume_randmethod", 1);
            WriteElement("volume_random_min", 0);
            WriteElement("volume_random_max", 0);
            WriteElement("volume_randomization", options.DefaultSoundDef.VolumeRnd);

            WriteElement("position_randomization_min", options.DefaultSoundDef.PositionRndMin);
            WriteElement("position_randomization", options.DefaultSoundDef.PositionRndMax);
            WriteElement("trigger_delay_min", options.DefaultSoundDef.TriggerDelayMin);
            WriteElement("trigger_delay_max", options.DefaultSoundDef.TriggerDelayMax);
            WriteElement("spawncount", options.DefaultSoundDef.PlayCount);
            WriteElement("notes", options.DefaultSoundDef.Notes);
            WriteElement("entrylistmode", 1);
            // This waveform entry only references the file and the bank by name. It has no GUID or
            // per-platform settings, unlike the bank's entries from WriteWaveform.
            WriteStartElement("waveform");
            WriteElement("filename", fileName);
            WriteElement("soundbankname", m_bankName);
            WriteElement("weight", 100);
            WriteElement("percentagelocked", 0);
            WriteEndElement();
            WriteEndElement();
        }

        /// <summary>
        /// Writes a waveform entry for the named sound bank: the file path as given, a fresh GUID,
        /// fixed playback defaults and three sample-rate settings per platform. It is called only
        /// from WriteSoundBank.
        /// </summary>
        private void WriteWaveform(string path)
        {
            WriteStartElement("waveform");
            WriteElement("filename", path);
            // Each call generates a new GUID, so the same file gets a different id in every
            // export.
            WriteGUID();
            WriteElement("mindistance", 1);
            WriteElement("maxdistance", 10000);
            WriteElement("deffreq", 48000);
            WriteElement("defvol", 1);
            WriteElement("defpan", 0);
            WriteElement("defpri", 128);
            WriteElement("xmafiltering", 0);
            WriteElement("channelmode", 0);
            WriteElement("quality_crossplatform", 0);
            WriteElement("quality", -1);
            foreach (string platform in m_platforms)
            {
                WriteElement("_" + platform + "_resamplemode", 0);
                WriteElement("_" + platform + "_optimisedratereduction", 100);
                WriteElement("_" + platform + "_fixedsamplerate", 48000);
            }
            WriteElement("notes", null);
            WriteEndElement();
        }

        /// <summary>
        /// Writes either the default bank properties, when bDefaultProps is true, or a named bank
        /// that lists one waveform per file. The other settings, including the per-platform ones,
        /// are the same in both cases.
        /// </summary>
        private void WriteSoundBank(string name, bool bDefaultProps, string[] files)
        {
            // The name argument is ignored for the default properties element, which is always
            // named "default_soundbank_props".
            if (bDefaultProps)
            {
                WriteStartElement("default_soundbank_props");
                WriteElement("name", "default_soundbank_props");
            }
            else
            {
                WriteStartElement("soundbank");
                WriteElement("name", name);
            }
            WriteGUID();
            WriteElement("load_into_rsx", 0);
            WriteElement("disable_seeking", 0);
            WriteElement("enable_syncpoints", 1);
            WriteElement("hasbuiltwithsyncpoints", 0);
            foreach (string platform in m_platforms)
            {
                WriteElement("_" + platform + "_banktype", "DecompressedSample");
            }
            WriteElement("notes", null);

            // The file list is read only for a named bank, so it may be null when bDefaultProps is
            // true.
            if (!bDefaultProps)
            {
                foreach (string file in files)
                {
                    WriteWaveform(file);
                }
            }

            foreach (string platform in m_platforms)
            {
                WriteElement("_" + platform + "_format", "PCM");
                WriteElement("_" + platform + "_quality", 50);
                // PSP, WII, 3DS and NGP get forcesoftware 0. The other five platforms get 1.
                if (platform == "PSP" || platform == "WII" || platform == "3DS" || platform == "NGP")
                {
                    WriteElement("_" + platform + "_forcesoftware", 0);
                }
                else
                {
                    WriteElement("_" + platform + "_forcesoftware", 1);
                }
                WriteElement("_" + platform + "_maxstreams", 10);
            }
            WriteElement("_lang_default_rebuild", 0);
            WriteEndElement();
        }

        /// <summary>
        /// The tag name is written without escaping, so callers must pass a valid XML name. Every
        /// call must be matched by a later WriteEndElement.
        /// </summary>
        private void WriteStartElement(string name)
        {
            m_writer.WriteLine("<" + name + ">");
            m_elements.Add(name);
        }

        /// <summary>
        /// Closes the most recently opened element. With nothing open, Last() throws
        /// InvalidOperationException, so calls must stay balanced with WriteStartElement.
        /// </summary>
        private void WriteEndElement()
        {
            m_writer.WriteLine("</" + m_elements.Last() + ">");
            m_elements.RemoveAt(m_elements.Count - 1);
        }

        /// <summary>
        /// Writes the value with ToString, escaped for XML. A null value gives an empty element.
        /// </summary>
        private void WriteElement(string name, object value)
        {
            // The element name is written without escaping, and only the value is escaped. The
            // element is opened and closed on one line, so it is never pushed onto the stack.
            m_writer.Write("<" + name + ">");
            if (value != null)
            {
                m_writer.Write(System.Security.SecurityElement.Escape(value.ToString()));
            }
            m_writer.WriteLine("</" + name + ">");
        }

        /// <summary>
        /// Writes a new random GUID in braces, for example "{" + 36-character lowercase hyphenated
        /// form + "}". Every element that calls this gets a different id.
        /// </summary>
        private void WriteGUID()
        {
            WriteElement("guid", "{" + Guid.NewGuid().ToString() + "}");
        }

        /// <summary>
        /// Opens m_writer for the whole export. When it returns false, Export stops before anything
        /// is written.
        /// </summary>
        private bool CreateXMLFile(string path, out string errorText)
        {
            // Try to create xml file
            try
            {
                // Overwrites any file already at the path. The text is written as UTF-8 without a
                // byte-order mark.
                m_writer = new StreamWriter(path, false, new System.Text.UTF8Encoding(false));
            }
            catch
            {
                // The message names both the full path and its folder, as Path.GetDirectoryName
                // returns it, so the user can see which location failed.
                errorText = "Unable to create the file '" + path + "'." + Environment.NewLine + "Please make sure '" + Path.GetDirectoryName(path) + "' is a valid path, and that you have access rights.";
                return false;
            }

            // Export overwrites this on every later return, so the empty text here is never shown.
            errorText = "";
            return true;
        }
    }
}
