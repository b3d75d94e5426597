/*
 * Mutable export settings: generator, size, portion, mode and target. Only assigning Size raises
 * InfoChanged; changing the other properties is silent.
 */
using System;

namespace NewElrevo.Export;

public class ExportInfo : IExportInfo
{
    private IAssetSize _size = ViewModels.Assets.AssetSize.Empty;

    public IFileExportGenerator FileExportGenerator { get; set; }
        
    public IAssetSize Size
    {
        get => _size;
        // Raises InfoChanged even when the same size is assigned again.
        set => SetSize(value);
    }

    public int Portion { get; set; }
    public ExportMode Mode { get; set; }
    public ITargetExport TargetExport { get; set; }

    public event EventHandler InfoChanged;

    private void SetSize(IAssetSize size)
    {
        _size = size;
        InfoChanged?.Invoke(this, EventArgs.Empty);
    }
}
