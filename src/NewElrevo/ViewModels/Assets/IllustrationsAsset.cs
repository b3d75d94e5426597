/*
 * Wires up the illustrations workspace asset. One MooseExportInfo instance is given to both the
 * detail and the page view models, so both work on the same export settings.
 */
using NewElrevo.Export;

namespace NewElrevo.ViewModels.Assets;

public class IllustrationsAsset : WorkspaceAsset
{
	public MooseExportInfo MooseExportInfo { get; } = new MooseExportInfo
	{
		Portion = 20
	};


	public IllustrationsElementViewModel Illustrations { get; }

	public IllustrationsDetailViewModel DetailViewModel { get; }

	public IllustrationsAsset()
		: base("Illustrations")
	{
		DetailViewModel = new IllustrationsDetailViewModel(MooseExportInfo);
		IllustrationPreviewViewModel preview = new IllustrationPreviewViewModel();
		Illustrations = new IllustrationsElementViewModel(DetailViewModel, preview, MooseExportInfo);
		base.Page = Illustrations;
	}
}
