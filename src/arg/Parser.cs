/*
 * Turns the command line into the command to run.
 */
using System;
using handler;

namespace arg;

internal static class Parser
{
    internal static Command Parse(string[] args)
    {
        // Only exactly two arguments match, so a lone "import" or three words falls to the usage
        // ArgumentException.
        return args switch
        {
            ["export", var file] => new geometry.ieexport.ExportCommand(file),
            ["import", var file] => new geometry.ieimport.ImportCommand(file),
            _ => throw new ArgumentException("Usage: export <dataset file> | import <layer table file>"),
        };
    }
}
