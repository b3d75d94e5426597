using System;

namespace NewElrevo.ViewModels.Assets;

/// <summary>The server declined the export for a reason worth showing the user.</summary>
public sealed class ExportRefusedException : Exception
{
    public ExportRefusedException(string message) : base(message)
    {
    }
}
