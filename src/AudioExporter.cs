/*
 * Sends an export request to the exporter that matches the runtime type of the given Options
 * object. It then optionally starts an external editor on the export path and announces
 * completion. The progress and task events are static, and raising either one copies the handler's
 * Cancel choice into the shared Cancelled flag. Both entry points reset that flag at the start and
 * test it after the chosen exporter returns. ExportFinished is raised only when the export, the
 * cancel check and any editor launch have all succeeded.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;

namespace syleVel
{
    public class AudioExporter
    {
        /// <summary>
        /// Shared cancel flag. It is reset to false at the start of each export and overwritten by
        /// every raise of the progress or task event that has a subscriber. Only the value from the
        /// latest raise counts, so a later raise whose handler leaves Cancel false undoes an
        /// earlier cancel.
        /// </summary>
        internal static bool Cancelled;

        #region eventhandlers        
        /// <summary>
        /// Handler signatures for the three static events; the sender passed to handlers is always
        /// null because each event is raised from a static method.
        /// </summary>
        public delegate void NewCompletionPercentageEventHandler(object sender, NewCompletionPercentageEventArgs e);
        public delegate void NewPerformedTaskEventHandler(object sender, NewPerformedTaskEventArgs e);
        public delegate void ExportFinishedEventHandler(object sender, EventArgs e);

        /// <summary>
        /// Occures when the export progress has achived a new percentage.
        /// </summary> 
        public static event NewCompletionPercentageEventHandler NewCompletionPercentage;
                
        /// <summary>
        /// Occures when an export task has been completed
        /// </summary>
        public static event NewPerformedTaskEventHandler NewPerformedTask;

        /// <summary>
        /// Occures when the export has been completed
        /// </summary>
        public static event ExportFinishedEventHandler ExportFinished;


        /// <summary>
        /// Builds a fresh args object for each raise and copies its Cancel back once all subscribed
        /// handlers have run, so whatever value the last handler leaves wins. With no subscribers,
        /// Cancelled keeps its current value.
        /// </summary>
        internal static void OnNewCompletionPercentage(float percentage)
        {
            if (NewCompletionPercentage != null)
            {
                NewCompletionPercentageEventArgs args = new NewCompletionPercentageEventArgs(percentage);
                NewCompletionPercentage(null, args);
                Cancelled = args.Cancel;
            }
        }

        /// <summary>
        /// Works like the percentage raise but carries a task description; it writes to the same
        /// Cancelled flag, so progress and task raises share one cancel decision.
        /// </summary>
        internal static void OnNewPerformedTask(string task)
        {
            if (NewPerformedTask != null)
            {
                NewPerformedTaskEventArgs args = new NewPerformedTaskEventArgs(task);
                NewPerformedTask(null, args);
                Cancelled = args.Cancel;
            }
        }

        /// <summary>
        /// Passes the given args straight to subscribers and does not touch Cancelled; both export
        /// methods call it only as their last step before returning true.
        /// </summary>
        internal static void OnExportFinished(System.EventArgs args)
        {            
            if (ExportFinished != null)
            {
                ExportFinished(null, args);
            }         
        }
        #endregion
        
        /// <summary>
        /// Exports the specified list of files directly as voices using the expoter of the input Options type.
        /// </summary>
        /// <param name="files">List of filenames</param>
        /// <param name="options">WWiseOptions, ADX2Options or other options type</param>
        /// <param name="errorText">Error message if an error occured</param>
        /// <returns>True on success, else returns false and provides an error message</returns>
        public static bool ExportDialogue(Dictionary<string, List<string>> files, Dictionary<string, List<FileExtraData>> filesExtraData, Options options, out string errorText)
        {
            // Reset before any exporter runs, so a cancel left over from an earlier export cannot
            // abort this one.
            Cancelled = false;
            // An empty dictionary is rejected the same as null, but a dictionary whose lists are
            // all empty still reaches the exporter.
            if ((files == null) || (files.Count == 0))
            {
                errorText = "No file to export!";
                return false;
            }

            // Only these two option types have a dialogue exporter. filesExtraData is handed
            // through as is, and on failure the exporter's own errorText is returned unchanged.
            if (options is WWiseOptions)
            {
                WWiseExporter exporter = new WWiseExporter();
                if (!exporter.ExportDialogue(files, filesExtraData, options as WWiseOptions, out errorText))
                    return false;
            }
            else if (options is ADX2Options)
            {
                ADX2Exporter exporter = new ADX2Exporter();
                if (!exporter.ExportDialogue(files, filesExtraData, options as ADX2Options, out errorText))
                    return false;
            }
            else
            {
                errorText = "This exporter does not have a specific function to export dialogue. Please use the regular export function.";
                return false;
            }

            // Reached only when the exporter reported success. If a handler set Cancel, the result
            // still becomes false, the exporter's errorText is replaced and ExportFinished is not
            // raised.
            if (Cancelled)
            {
                errorText = "Dialogue export cancelled by user.";
                return false;
            }

            // A failure to start the editor turns an otherwise complete export into a false result
            // with its own message.
            if (options.RunEditorAfterExport)
            {
                try
                {
                    //Excecute the editor//
                    using (Process application = new Process())
                    {
                        application.StartInfo.FileName = options.EditorPath;
                        // Quoting keeps an export path that contains spaces, such as My
                        // Exports\Game, as one argument instead of two.
                        application.StartInfo.Arguments = "\"" + options.ExportPath + "\"";
                        // The editor runs from its own folder; any exception thrown while setting
                        // up or starting the process is caught below.
                        application.StartInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(options.EditorPath);
                        // The using block disposes only this Process object after Start returns;
                        // it neither waits for the editor nor closes it.
                        application.Start();
                    }
                }
                catch
                {
                    errorText = "Could not run the editor after export.";
                    return false;
                }
            }

            // Only reached after the export, the cancel check and the optional editor launch have
            // all passed.
            OnExportFinished(new EventArgs());
            return true;
        }

        /// <summary>
        /// Exports the specified audio file list as sound effects (if applicable) using the exporter of the input Options type.
        /// </summary>
        /// <param name="fileNames">The filenames list</param>
        /// <param name="options">FMODDesignerOptions, FMODStudioOptions, WWiseOptions, ADX2Options or other options type</param>
        /// <param name="errorText">Error message if an error occured</param>
        /// <returns>True on success, else returns false and provides an error message</returns>
        public static bool Export(string[] fileNames, Options options, out string errorText)
        {
            Cancelled = false;
            // A null or zero-length array is rejected before any exporter is created.
            if ((fileNames == null)||(fileNames.Length==0))
            {
                errorText = "No file to export!";
                return false;
            }

            // The first matching type check decides the exporter. Each call creates a fresh
            // exporter instance, passes it the same file names and its own options type, and
            // returns its errorText unchanged on failure. An options type without a branch here
            // falls through to the error below.
            if (options is FMODDesignerOptions)
            {
                FMODDesignerExporter exporter = new FMODDesignerExporter();
                if (!exporter.Export(fileNames, options as FMODDesignerOptions, out errorText))
                    return false;
            }
            else if (options is FMODStudioOptions)
            {
                FMODStudioExporter exporter = new FMODStudioExporter();
                if (!exporter.Export(fileNames, options as FMODStudioOptions, out errorText))
                    return false;
            }
            else if (options is WWiseOptions)
            {
                WWiseExporter exporter = new WWiseExporter();
                if (!exporter.Export(fileNames, options as WWiseOptions, out errorText))
                    return false;
            }
            else if (options is ADX2Options)
            {
                ADX2Exporter exporter = new ADX2Exporter();
                if (!exporter.Export(fileNames, options as ADX2Options, out errorText))
                    return false;
            }
            else if (options is UnityOptions)
            {
                UnityExporter exporter = new UnityExporter();
                if (!exporter.Export(fileNames, options as UnityOptions, out errorText))
                    return false;
            }
            else if (options is PDFOptions)
            {
                PDFExporter exporter = new PDFExporter();
                if (!exporter.Export(fileNames, options as PDFOptions, out errorText))
                    return false;
            }
            else if (options is XMLOptions)
            {
                XMLExporter exporter = new XMLExporter();
                if (!exporter.Export(fileNames, options as XMLOptions, out errorText))
                    return false;
            }
            else if (options is ExcelOptions)
            {
                ExcelExporter exporter = new ExcelExporter();
                if (!exporter.Export(fileNames, options as ExcelOptions, out errorText))
                    return false;
            }
            else if (options is HTMLOptions)
            {
                HTMLExporter exporter = new HTMLExporter();
                if (!exporter.Export(fileNames, options as HTMLOptions, out errorText))
                    return false;
            }
            else if (options is GameMakerOptions)
            {
                GameMakerExporter exporter = new GameMakerExporter();
                if (!exporter.Export(fileNames, options as GameMakerOptions, out errorText))
                    return false;
            }
            else if (options is CocosOptions)
            {
                CocosExporter exporter = new CocosExporter();
                if (!exporter.Export(fileNames, options as CocosOptions, out errorText))
                    return false;
            }
            else if (options is ReaperOptions)
            {
                ReaperExporter exporter = new ReaperExporter();
                if (!exporter.Export(fileNames, options as ReaperOptions, out errorText))
                    return false;
            }
            else if (options is AudacityOptions)
            {
                AudacityExporter exporter = new AudacityExporter();
                if (!exporter.Export(fileNames, options as AudacityOptions, out errorText))
                    return false;
            }
            else
            {
                // Reached for any options object whose runtime type matches none of the checks
                // above.
                errorText = "This exporter does not have a specific function to export sound effects.";
                return false;
            }

            // As in ExportDialogue, a cancel seen after a successful exporter run turns the result
            // into false and replaces errorText.
            if (Cancelled)
            {
                errorText = "Export cancelled by the user.";
                return false;
            }

            // The editor is launched the same way as for dialogue: the quoted export path is the
            // only argument and the editor's own folder is the working directory.
            if (options.RunEditorAfterExport)
            {
                try
                {
                    //Excecute the editor//
                    using (Process application = new Process())
                    {
                        application.StartInfo.FileName = options.EditorPath;
                        application.StartInfo.Arguments = "\"" + options.ExportPath + "\"";
                        application.StartInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(options.EditorPath);
                        application.Start();
                    }
                }
                catch (Exception)
                {
                    errorText = "Could not run the editor after export.";
                    return false;
                }
            }

            OnExportFinished(new EventArgs());
            return true;
        }
    }
}
