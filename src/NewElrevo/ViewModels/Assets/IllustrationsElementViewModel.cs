/*
 * Page object for the illustrations asset. It owns the list view model, hands out the shared
 * detail and preview view models, and turns a selected element into export data. GetDetail also
 * publishes this page's export info to the exchange service before returning the detail view.
 */
using Lunacy.Base;
using Lunacy.DTO.Photos;
using Lunacy.Mvvm;
using Lunacy.ViewModels;
using NewElrevo.Export;
using NewElrevo.ViewModels.Assets;

namespace NewElrevo.ViewModels.Assets;

public class IllustrationsElementViewModel : ViewModelBase, IWorkspaceAssetPage<IllustrationsViewModel>
{
	private readonly IllustrationsDetailViewModel _detailViewModel;

	private readonly IllustrationPreviewViewModel _previewViewModel;

	private readonly MooseExportInfo _exportInfo;

	public IllustrationsViewModel Model { get; } = new IllustrationsViewModel();

	public IllustrationsElementViewModel(IllustrationsDetailViewModel detailViewModel, IllustrationPreviewViewModel previewViewModel, MooseExportInfo exportInfo)
	{
		_detailViewModel = detailViewModel;
		_previewViewModel = previewViewModel;
		_exportInfo = exportInfo;
	}

	public AssetDetailViewModelBase GetDetail()
	{
		IoC.Get<IExchangeService>().ExportInfo = _exportInfo;
		return _detailViewModel;
	}

	public AssetPreviewItemViewModel GetPreview()
	{
		return _previewViewModel;
	}

	public IExportData? CreateExportData(object element)
	{
		if (!(element is IllustrationViewModel illustration))
		{
			return null;
		}
		// The export mode picks the kind of data. Demo and Quality need only the illustration. Any
		// other mode exports at the chosen size, falling back to MooseSize.Default when the size
		// is missing or is not a MooseSize.
		IExportData exportData = _exportInfo.Mode switch
		{
			ExportMode.Demo => new IllustrationExportDemoData(illustration), 
			ExportMode.Quality => new IllustrationExportHighQualityData(illustration), 
			_ => new IllustrationExportData(illustration, _exportInfo.Size as MooseSize ?? MooseSize.Default), 
		};
		return exportData;
	}

	public ILoaderNavigator GetNavigation()
	{
		return Model.Navigation;
	}
}
