/*
 * Titled asset exposing a page and a loader model, Open and Close calls, and an event carrying a
 * LoaderBaseViewModel.
 */
using System;
using Lunacy.ViewModels;

namespace NewElrevo.ViewModels.Assets;

public interface IWorkspaceAsset : ITabElement
{
    IWorkspaceAssetPage<LoaderBaseViewModel> Page { get; }
    LoaderBaseViewModel LoaderModel { get; }
    event EventHandler<LoaderBaseViewModel> LoaderModelChanged;
    void Open();
    void Close();
}
