/*
 * Keeps the export choices (file generator, asset size and export mode) directly in IExportInfo
 * and exposes them as bindable properties beside their option lists. Subclasses fill Generators
 * and Sizes through UpdateGenerators and UpdateSizes, which also select a default and run the
 * OnSelect hooks. ExportCommand hands the workspace selector and the export target to
 * ExportProgressViewModel.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Lunacy.Base;
using Lunacy.IO;
using Lunacy.Mvvm;
using NewElrevo.Export;
using NewElrevo.ViewModels.Dialogs;

namespace NewElrevo.ViewModels.Assets;

public abstract class AssetExportViewModelBase : ViewModelBase
{
	private readonly IExportInfo _exportInfo;
	protected ISettingsService SettingsService => IoC.Get<ISettingsService>();
	public ObservableCollection<IFileExportGenerator> Generators { get; } = new();

	public IFileExportGenerator SelectedGenerator
	{
		get => _exportInfo.FileExportGenerator;
		set
		{
			// A null write is ignored, so the stored generator is kept.
			if (value == null)
				return;
			SelectGenerator(value, false);
		}
	}

	public ObservableCollection<IAssetSize> Sizes { get; } = new();

	public IAssetSize SelectedSize
	{
		get => _exportInfo.Size;
		set
		{
			if (value == null)
				return;
			SelectSize(value);
		}
	}

	public ExportMode ExportMode
	{
		get => _exportInfo.Mode;
		protected set
		{
			// Repeating the same mode raises nothing, so listeners such as WatchExportMode fire
			// only on real changes.
			if (_exportInfo.Mode == value)
				return;
			_exportInfo.Mode = value;
			RaisePropertyChanged(nameof(ExportMode));
		}
	}

	private IRelayCommand _exportCommand;
	public IRelayCommand ExportCommand => _exportCommand ??= Make(Export, CanExport);

	protected AssetExportViewModelBase(IExportInfo exportInfo)
	{
		_exportInfo = exportInfo;
	}

	protected void UpdateGenerators(IEnumerable<IFileExportGenerator> fileExportGenerators,
		IFileExportGenerator selectedGenerator)
	{
		Generators.Clear();
		Generators.AddRange(fileExportGenerators);

		// With no selection, the previous generator stays in IExportInfo even if it is missing
		// from the new list.
		if (selectedGenerator != null)
			SelectGenerator(selectedGenerator);
	}

	protected void UpdateGenerators(IEnumerable<IFileExportGenerator> fileExportGenerators)
	{
		// Defaults to the first generator; an empty sequence selects nothing.
		UpdateGenerators(fileExportGenerators, fileExportGenerators.FirstOrDefault());
	}

	protected void UpdateSizes(IEnumerable<IAssetSize> sizes, IAssetSize selectedSize)
	{
		Sizes.Clear();
		Sizes.AddRange(sizes);

		if (selectedSize != null)
			SelectSize(selectedSize);
	}

	protected void UpdateSizes(IEnumerable<IAssetSize> sizes)
	{
		UpdateSizes(sizes, sizes.FirstOrDefault());
	}

	public void Update()
	{
		// OnUpdate runs through Dispatcher.Run, then the export command re-checks whether it can
		// execute.
		Dispatcher.Run(OnUpdate);
		ExportCommand.TryRaiseCanExecuteChanged();
	}

	public async Task Export()
	{
		// Without a target set through SetTargetExport, the export goes to a new FileTargetExport.
		await IoC.Get<ExportProgressViewModel>().Run(
			IoC.Get<IWorkspaceSelector>(), _exportInfo.TargetExport ?? new FileTargetExport());
		
		// Clearing the target means a custom target applies to one export only.
		_exportInfo.TargetExport = null;
	}

	/// <summary>
	/// Enabled only when the workspace selector is also an ISourceExport that reports it can
	/// export.
	/// </summary>
	private bool CanExport() => IoC.Get<IWorkspaceSelector>() is ISourceExport selector && selector.CanExport();

	private void SelectSize(IAssetSize assetSize)
	{
		_exportInfo.Size = assetSize;
		RaisePropertyChanged(nameof(SelectedSize));
		OnSelectSize(assetSize);
	}

	protected void SelectGenerator(IFileExportGenerator generator, bool silent = false)
	{
		_exportInfo.FileExportGenerator = generator;
		// Silent selection stores the generator with no notification and no OnSelectGenerator
		// call.
		if (silent)
			return;
		RaisePropertyChanged(nameof(SelectedGenerator));
		OnSelectGenerator(generator);
	}

	protected virtual void OnUpdate()
	{
	}

	protected virtual void OnSelectSize(IAssetSize assetSize)
	{
	}

	protected virtual void OnSelectGenerator(IFileExportGenerator generator)
	{
	}
}
