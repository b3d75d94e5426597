/*
 * Holds the settings shared across an export (generator, size, portion, mode and target), with an
 * event that reports changes.
 */
using System;

namespace NewElrevo.Export;

public interface IExportInfo
{
    public IFileExportGenerator FileExportGenerator { get; set; }

    public IAssetSize Size { get; set; }

    public int Portion { get; set; }

    public ExportMode Mode { get; set; }

    public ITargetExport TargetExport { get; set; }

    event EventHandler InfoChanged;
}
