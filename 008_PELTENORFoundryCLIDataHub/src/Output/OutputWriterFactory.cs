/*
 * Chooses where CSV or JSON output goes: a blank or null path gives a writer on stdout, and any
 * other path gives a new UTF-8 file.
 */
using System;
using System.IO;
using System.Text;
using Spectre.Console;

namespace PELTENOR.Foundry.CLI.DataHub.Output;

internal static class OutputWriterFactory
{
    /// <summary>Create a writer for CSV/JSON output — stdout or a file.</summary>
    public static TextWriter Create(string? filePath)
    {
        // leaveOpen keeps stdout usable after this writer is disposed.
        if (string.IsNullOrWhiteSpace(filePath))
            return new StreamWriter(Console.OpenStandardOutput(), Console.OutputEncoding, bufferSize: 4096, leaveOpen: true);

        try
        {
            var dir = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            // append false overwrites any existing file.
            return new StreamWriter(filePath, append: false, encoding: Encoding.UTF8);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            // The error is printed, then rethrown unchanged so the caller still fails.
            AnsiConsole.MarkupLine($"[red]Error: Cannot write to file '{Markup.Escape(filePath)}': {Markup.Escape(ex.Message)}[/]");
            throw;
        }
    }
}
