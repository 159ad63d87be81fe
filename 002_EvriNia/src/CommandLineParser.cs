using System;
using System.IO;
using System.Linq;

namespace EvriNia
{
    /// <summary>
    /// Reads the program's command line: a workout file (.mrc, .erg) given to the program, for
    /// example by opening the file in Explorer, is imported after the start.
    /// </summary>
    public static class CommandLineParser
    {
        private static readonly string[] WORKOUT_EXTENSIONS = { ".mrc", ".erg" };

        public static bool IsWorkoutImportFile(string file)
        {
            return !string.IsNullOrEmpty(file)
                && WORKOUT_EXTENSIONS.Contains(Path.GetExtension(file), StringComparer.OrdinalIgnoreCase)
                && File.Exists(file);
        }

        /// <summary>The first workout file among the arguments, or null.</summary>
        public static string GetWorkoutImportFile(string[] args)
        {
            return args.FirstOrDefault(IsWorkoutImportFile);
        }
    }
}
