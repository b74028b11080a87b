/*
 * Command-line entry point that picks an Options subclass by name through reflection, sets its
 * export path and prints the exporter's progress events to the console. It then exports the
 * remaining arguments and returns 0 on success, 1 on a failed export and 2 on bad arguments.
 */
using System;
using System.Linq;
using syleVel;

/// <summary>Example &lt;Exporter&gt; &lt;exportPath&gt; &lt;audio files...&gt;: exports the files with &lt;Exporter&gt;Options.</summary>
static class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 3)
        {
            Console.WriteLine("usage: Example <Exporter> <exportPath> <audio files...>");
            return 2;
        }

        // The name must match a type syleVel.<name>Options in the Options assembly exactly, so
        // "GameMaker" finds GameMakerOptions.
        Type type = typeof(Options).Assembly.GetType("syleVel." + args[0] + "Options");
        if (type == null)
        {
            Console.WriteLine("No exporter named " + args[0]);
            return 2;
        }
        Options options = (Options)Activator.CreateInstance(type);
        options.ExportPath = args[1];
        options.RunEditorAfterExport = false;

        AudioExporter.NewPerformedTask += (sender, e) => Console.WriteLine(e.Task);
        AudioExporter.NewCompletionPercentage += (sender, e) => Console.WriteLine(e.Percentage + " %");

        string errorText;
        bool done = AudioExporter.Export(args.Skip(2).ToArray(), options, out errorText);
        Console.WriteLine((done ? "Done: " : "Failed: ") + errorText);
        return done ? 0 : 1;
    }
}
