using NewElrevo.Export;

namespace NewElrevo.ViewModels.Assets;

/// <summary>
/// Saves an illustration as PNG.
/// </summary>
public class IllustrationPngExportGenerator : PhotoPngExportGenerator;
