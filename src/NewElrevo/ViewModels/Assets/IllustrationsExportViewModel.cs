/*
 * Manages the export options for illustrations: which formats (generators) and sizes are offered,
 * and the resulting export mode. OnUpdate rebuilds the generators (PNG always, SVG only when every
 * selected item has SVG data) and selects the format saved in settings, falling back to PNG.
 * OnSelectGenerator saves the format, rebuilds the sizes from the first selected illustration and
 * restores the saved size index. OnSelectSize saves the size index. Both then call
 * RefreshExportMode, which derives Demo, Quality or default mode and swaps SVG for PNG while the
 * free-preview size is chosen.
 */
using System.Collections.Generic;
using System.Linq;
using Lunacy.Base;
using Lunacy.ViewModels;
using NewElrevo.Export;
using NewElrevo.Settings;

namespace NewElrevo.ViewModels.Assets;

public sealed class IllustrationsExportViewModel : AssetExportViewModelBase
{
	/// <summary>
	/// Holds the SVG generator that was replaced by PNG while a demo size is selected, so the same
	/// format can be restored once a non-demo size is picked.
	/// </summary>
	private IFileExportGenerator? _demoGenerator;

	/// <summary>
	/// While this is true, a fallback size is not written to settings, so the saved index survives.
	/// </summary>
	private bool _keepSavedSize;

	/// <summary>
	/// While this is true, the PNG fallback is not written to settings, so the saved format
	/// survives.
	/// </summary>
	private bool _keepSavedFormat;

	public IllustrationsExportViewModel(MooseExportInfo exportInfo)
		: base(exportInfo)
	{
	}

	private void RefreshExportMode()
	{
		// The pattern matches only a MooseSize whose IsDemo is true. A null size or another size
		// type is not a demo.
		bool isDemo = SelectedSize is MooseSize { IsDemo: not false };
		if (isDemo && SelectedGenerator is IllustrationSvgExportGenerator)
		{
			_demoGenerator = SelectedGenerator;
			SelectGenerator(Generators.FirstOrDefault((IFileExportGenerator p) => p is IllustrationPngExportGenerator), true);
		}
		else if (!isDemo && _demoGenerator != null)
		{
			IFileExportGenerator generator = Generators.FirstOrDefault((IFileExportGenerator p) => p.FileExtension == _demoGenerator.FileExtension);
			SelectGenerator(generator, true);
			_demoGenerator = null;
		}
		if (isDemo)
		{
			ExportMode = ExportMode.Demo;
			return;
		}
		// Example: SVG with the "small" size gives Quality, PNG with the high-quality size gives
		// Quality, and PNG with "small" gives the default mode.
		bool isHighQuality = SelectedGenerator is IllustrationSvgExportGenerator || (SelectedSize is MooseSize { IsHighQuality: not false, IsDemo: false });
		ExportMode = (isHighQuality ? ExportMode.Quality : default);
	}

	protected override void OnUpdate()
	{
		RefreshGenerators();
		IFileExportGenerator preferredGenerator = Generators.FirstOrDefault((IFileExportGenerator p) => p.FileExtension == SettingsService.Get(ElrevoSettings.Export).IllustrationFormat);
		if (preferredGenerator is not null)
		{
			SelectedGenerator = preferredGenerator;
		}
		else
		{
			_keepSavedFormat = true;
			try
			{
				SelectedGenerator = Generators.FirstOrDefault((IFileExportGenerator p) => p is IllustrationPngExportGenerator);
			}
			finally
			{
				_keepSavedFormat = false;
			}
		}
		base.OnUpdate();
	}

	protected override void OnSelectGenerator(IFileExportGenerator generator)
	{
		_demoGenerator = null;
		if (!_keepSavedFormat)
		{
			SettingsService.Update(ElrevoSettings.Export, (ExportSettings x) => x with
			{
				IllustrationFormat = generator.FileExtension
			});
		}
		RefreshExportMode();
		RefreshSizes();
		if (int.TryParse(SettingsService.Get(ElrevoSettings.Export).IllustrationSizeIndex, out var index))
		{
			// Example: with a saved index of 3 and only three sizes (0 to 2), the last size is
			// selected but 3 stays saved. A later selection that offers four sizes then gets it
			// back.
			if (index < Sizes.Count)
			{
				SelectedSize = Sizes[index];
				return;
			}
			_keepSavedSize = true;
			try
			{
				SelectedSize = Sizes.LastOrDefault();
			}
			finally
			{
				_keepSavedSize = false;
			}
		}
		else
		{
			SelectedSize = Sizes.LastOrDefault();
		}
	}

	protected override void OnSelectSize(IAssetSize assetSize)
	{
		if (!_keepSavedSize)
		{
			SettingsService.Update(ElrevoSettings.Export, (ExportSettings x) => x with
			{
				IllustrationSizeIndex = Sizes.IndexOf(assetSize).ToString()
			});
		}
		RefreshExportMode();
	}

	private void RefreshSizes()
	{
		int count = IoC.Get<IWorkspaceSelector>().Collection.Count;
		// Sizes come from the first selected item only. When the selection is empty or its first
		// item is not an illustration, the sizes are left as they were.
		if (count != 0 && IoC.Get<IWorkspaceSelector>().Collection[0] is IllustrationViewModel illustration)
		{
			string qualityMediaFormat = MooseSize.GetHighQualityMediaFormat(illustration.Model.Urls, IllustrationExportHighQualityData.GetMediaFormat(SelectedGenerator));
			// With several items selected, the high-quality entry is left out. With exactly one,
			// entries of equal dimensions get suffixes.
			UpdateSizes((count > 1) ? MooseSize.CreateMooseSizeArray(illustration.Model.Urls, qualityMediaFormat, manyAssetSelected: true) : ((count == 1) ? NameSameSizes(MooseSize.CreateMooseSizeArray(illustration.Model.Urls, qualityMediaFormat, manyAssetSelected: false)) : Enumerable.Empty<IAssetSize>()), null);
		}
	}

	private static List<MooseSize> NameSameSizes(IEnumerable<MooseSize> sizes)
	{
		List<MooseSize> sizeArray = sizes.ToList();
		// Example: if "large" and the high-quality entry are both 2000×1500, they get the suffixes
		// "large" and the upper-cased high-quality name. Demo sizes are never suffixed.
		return sizeArray.Select((MooseSize size) => (!size.IsDemo && sizeArray.Count((MooseSize p) => !p.IsDemo && p.Width == size.Width && p.Height == size.Height) > 1) ? size.WithSuffix(size.IsHighQuality ? size.Name.ToUpperInvariant() : size.Name) : size).ToList();
	}

	private void RefreshGenerators()
	{
		// All() is true for an empty selection, so SVG is then offered as well.
		bool svgSupport = IoC.Get<IWorkspaceSelector>().Collection.All((object p) => p is IllustrationViewModel illustration && IllustrationExportHighQualityData.ContainSvgData(illustration));
		UpdateGenerators(((IEnumerable<IFileExportGenerator>)new IFileExportGenerator[1] { new IllustrationPngExportGenerator() }).Concat(svgSupport ? new IFileExportGenerator[1] { new IllustrationSvgExportGenerator() } : Enumerable.Empty<IFileExportGenerator>()), null);
	}
}
