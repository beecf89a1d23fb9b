using System;
using System.IO;
using PELTENOR.Shared;

// Example of the shared utilities (007): each helper is called on the command-line arguments and
// its result printed.
internal static class Program
{
    private static int Main(string[] args)
    {
        if (args.Length < 7)
        {
            Console.WriteLine("usage: SharedExample <path> <applicationPath> <number> <decimals> <text> <oldValue> <newValue>");
            return 1;
        }

        string path = args[0], applicationPath = args[1], number = args[2], text = args[4];

        Console.WriteLine($"ToRelativePath:     {path.ToRelativePath(applicationPath)}");
        Console.WriteLine($"ToAbsolutePath:     {TryToAbsolutePath(path, applicationPath)}");
        Console.WriteLine($"IsValidFilePath:    {path.IsValidFilePath()}");
        Console.WriteLine($"IsFileInTempFolder: {PathUtils.IsFileInTempFolder(path)}");
        Console.WriteLine($"IsNetworkPath:      {PathUtils.IsNetworkPath(path)}");

        bool parsed = number.TryParseDouble(out double value);
        bool decimalsParsed = int.TryParse(args[3], out int decimals) && decimals >= 0;
        Console.WriteLine($"TryParseDouble:     {parsed} {value}");
        Console.WriteLine($"Truncate:           {(parsed && decimalsParsed ? value.Truncate(decimals).ToString() : "-")}");
        Console.WriteLine($"ReplaceIgnoreCase:  {text.ReplaceIgnoreCase(args[5], args[6])}");
        Console.WriteLine($"FormatLimitString:  {text.FormatLimitString(decimalsParsed ? decimals : 0)}");
        Console.WriteLine($"NewUuidV7:          {Uuid.NewUuidV7()}");

        OperationResult result = !parsed || !decimalsParsed ? OperationResult.InvalidParameters()
            : !File.Exists(path) ? OperationResult.FileDoesNotExist(path)
            : OperationResult.Ok("The number and the file are fine.");
        Console.WriteLine($"OperationResult:    Success={result.Success} FailureCode={result.FailureCode} " +
                          $"IsInvalidParameters={result.IsInvalidParameters} IsFileDoesNotExist={result.IsFileDoesNotExist} " +
                          $"IsNothingToDo={result.IsNothingToDo} Message={result.Message}");
        return result.Success ? 0 : 2;
    }

    // ToAbsolutePath throws UriFormatException when applicationPath is not an absolute URI.
    private static string TryToAbsolutePath(string path, string applicationPath)
    {
        try { return path.ToAbsolutePath(applicationPath); }
        catch (UriFormatException ex) { return ex.Message; }
    }
}
