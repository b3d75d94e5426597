/*
 * Export view model base for high-quality assets that records whether export is possible and
 * offers a demo export. The demo command needs a logged-in user. It switches the export mode to
 * demo for one awaited export run and then rolls the mode back.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Lunacy.License;
using NewElrevo.Export;

namespace NewElrevo.ViewModels.Assets;

public abstract class AssetHighQualityExportModelBase : AssetExportViewModelBase
{


    public bool HasHighQualitySource { get; private set; }
    public bool HasSvgData { get; set; }
    public ICommand ExportDemoCommand => GetCommand(OnExportDemo);

    protected AssetHighQualityExportModelBase(IEnumerable<IFileExportGenerator> generators,
        IEnumerable<IAssetSize> sizes, IExportInfo exportInfo) :
        base(generators, sizes, exportInfo)
    {
    }

    private async void OnExportDemo()
    {
        // Without a login, the account dialog is shown and no export starts.
        if (!Lunacy.Base.IoC.Get<IAuthService>().IsLoggedIn)
        {
            Lunacy.Mvvm.Messenger.Default.Send(new DialogMessage(MainViewModel.Locator.AccountViewModel));
            return;
        }

        var workspaceSelector = Lunacy.Base.IoC.Get<IWorkspaceSelector>();
        var target = new FileTargetExport();
        // The mode switch brackets the awaited run, so the export sees demo mode throughout.
        SetExportMode(ExportMode.Demo);
        await Lunacy.Base.IoC.Get<ExportProgressViewModel>().Run(workspaceSelector, target);
        RollbackExportMode();
    }

    protected override void OnUpdate(bool canExport)
    {
        // HasHighQualitySource copies canExport. HasSvgData is announced alongside it, though its
        // value comes only from outside callers.
        HasHighQualitySource = canExport;
        RaisePropertyChanged(nameof(HasHighQualitySource), nameof(HasSvgData));
        base.OnUpdate(canExport);
    }
}
