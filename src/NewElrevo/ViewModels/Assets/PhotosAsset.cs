/*
 * Builds the Photos workspace asset. One MooseExportInfo instance is handed to the detail view,
 * its export view and the element page, so all three hold the same export settings object, and the
 * element page becomes the asset's Page.
 */
using Lunacy.ViewModels;

namespace NewElrevo.ViewModels.Assets;

public class PhotosAsset : WorkspaceAsset
{
    public PhotosElementViewModel Photos { get; }
    public PhotosDetailViewModel DetailViewModel { get; }

    public MooseExportInfo MooseExportInfo { get; } = new()
    {
        Portion = 10
    };

    public PhotosAsset() : base(nameof(Photos))
    {
        DetailViewModel = new PhotosDetailViewModel(MooseExportInfo);

        var preview = new PhotoPreviewViewModel();
        Photos = new PhotosElementViewModel(DetailViewModel, preview, MooseExportInfo);

        Page = Photos;
    }
}
