/*
 * Command classes that each pair a CanExecute check with an Execute action through OpCommandBase.
 * They reach application state through IoC services, the current loader element of
 * IWorkspaceNavigator, MainViewModel.Locator and the default Messenger. The Messenger carries
 * navigation, popup and dialog messages. Several commands act only when the current loader element
 * is an IconsCollectionViewModel.
 */
using Lunacy.Base;
using Lunacy.DTO.Illustrations;
using Lunacy.Imaging;
using Lunacy.License;
using Lunacy.Logging;
using Lunacy.Maths;
using Lunacy.Mvvm;
using Lunacy.Notifications;
using Lunacy.RenderBase;
using Lunacy.Storage;
using Lunacy.Threading;
using Lunacy.Theme;
using Lunacy.ViewModels;
using NewElrevo.AssistTools;
using NewElrevo.Export;
using NewElrevo.ViewModels;
using NewElrevo.ViewModels.Assets;
using SkiaSharp;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Threading;

namespace NewElrevo.Commands;

public class OpenIllustrationStyleCommand : OpCommandBase<IllustrationViewModel>
{
    protected override bool CanExecute(IllustrationViewModel parameter)
    {
        return parameter != null;
    }

    protected override void Execute(IllustrationViewModel parameter)
    {
        // Navigates to the illustration's first style. If the model has no style list, the message
        // is sent with a null style.
        Messenger.Default.Send(new IllustrationsNavigationMessage(parameter?.Model.Styles?[0]));
    }
}

public class OpenUrlCommand : OpCommandBase<string>
{
    protected override bool CanExecute(string parameter)
    {
        return !string.IsNullOrEmpty(parameter);
    }

    protected override void Execute(string parameter)
    {
        IoC.Get<ILaunchService>().OpenUrlAsync(parameter);
    }
}

public class PasteCommand : OpCommandBase
{
    protected override bool CanExecute()
    {
        return Commands.Copy.CanExport() &&
               IoC.Get<IWorkspaceNavigator>().CurrentLoaderElement is IconsCollectionViewModel;
    }

    protected override async void Execute()
    {
        // The current element is checked again because it may have changed since CanExecute ran.
        if (IoC.Get<IWorkspaceNavigator>().CurrentLoaderElement is not IconsCollectionViewModel
            viewModel) return;
        var source = Commands.Copy;

        var target = new IconsCollectionsTargetExport(viewModel);

        using var cancellationTokenSource = new CancellationTokenSource();

        // The loading toast is tied to the same token that is passed to the export, and the token
        // is cancelled once the export finishes.
        IoC.Get<IToastService>()
            .Show(new LoadingToast("Downloading...", cancellationTokenSource.Token));

        await IoC.Get<IExchangeService>().Export(source, target,
            cancellationToken: cancellationTokenSource.Token);

        cancellationTokenSource.Cancel();
    }
}

public class PopupOpenCommand : OpCommandBase<ViewModelBase>
{
    protected override bool CanExecute(ViewModelBase parameter)
    {
        return parameter != null;
    }

    protected override void Execute(ViewModelBase parameter)
    {
        Messenger.Default.Send(new PopupMessage(parameter));
    }
}

public class RenameCommand : OpCommandBase<IRename>
{
    private IRename _renameObject;

    protected override bool CanExecute(IRename renameObject)
    {
        return CanRename(renameObject);
    }

    /// <summary>
    /// The parameter is ignored here. The target comes from _renameObject, which only CanExecute
    /// sets, so CanExecute must have run first.
    /// </summary>
    protected override void Execute(IRename renameObject)
    {
        _renameObject?.RenameViewModel?.Activate(_renameObject?.RenameViewModel?.NameValue);
    }

    private bool CanRename(IRename renameObject)
    {
        _renameObject = null;
        if (renameObject != null)
            _renameObject = renameObject;
        else
        {
            // When no explicit target is given, the icons collection currently shown becomes the
            // rename target.
            if (IoC.Get<IWorkspaceNavigator>().CurrentLoaderElement is IconsCollectionViewModel icoViewModel)
                _renameObject = icoViewModel;
        }

        return _renameObject?.RenameViewModel != null;
    }
}

public class RetryLoadCommand : OpCommandBase
{
    protected override bool CanExecute()
    {
        return true;
    }

    protected override void Execute()
    {
        // With no selected asset or loader model nothing happens, even though CanExecute always
        // allows the command.
        MainViewModel.Locator.WorkspaceViewModel.SelectedAsset?.LoaderModel?.RetryNow();
    }
}

public class SelectAllCommand : OpCommandBase
{
    /// <summary>
    /// The collection is evaluated anew on every access, so it follows whichever asset is selected;
    /// when none is selected it is empty.
    /// </summary>
    private static IEnumerable<ILoaderElement> Elements =>
        IoC.Get<WorkspaceViewModel>().SelectedAsset?.LoaderModel?.Collection ?? Enumerable.Empty<ILoaderElement>();


    protected override bool CanExecute()
    {
        return Elements.Any();
    }

    protected override void Execute()
    {
        // The current selection is replaced, not extended.
        var collection = IoC.Get<IWorkspaceSelector>().Collection;
        if (collection.Any())
            collection.Clear();

        collection.AddRange(GetWorkspaceElements());
    }

    private IEnumerable<ILoaderElement> GetWorkspaceElements()
    {
        try
        {
            // Subcategories are flattened into their icons. Cast throws if any element is not a
            // subcategory; that error is logged and the unflattened elements are returned instead.
            if (Elements.FirstOrDefault() is IconSubcategoryViewModel)
                return Elements
                    .Cast<IconSubcategoryViewModel>().SelectMany(p => p.Collection).ToList();
        }
        catch (Exception e)
        {
            Logger.Log($"Select All: {e.Message}");
        }

        return Elements;
    }
}

public class SubscribeCommand : OpCommandBase<string>
{
    protected override bool CanExecute(string url)
    {
        return !string.IsNullOrEmpty(url);
    }

    protected override void Execute(string url)
    {
        // The URL opens without being awaited. A user who is not logged in is also shown the
        // account dialog.
        IoC.Get<ILaunchService>().OpenUrlAsync(url);
        if (!IoC.Get<IAuthService>().IsLoggedIn)
            Messenger.Default.Send(new DialogMessage(MainViewModel.Locator.AccountViewModel));
    }
}
