/*
 * Runs one export: it asks the source for the items, announces them through Started, and hands
 * them to the target as a single item or as a batch. It then records an analytics event and, for
 * icon exports outside demo mode, refreshes icon usage. A cancelled export is only logged as a
 * warning, and a refused one shows its own message in a toast. Any other failure, including an
 * empty source, is logged and shows a generic retry toast. Completed is raised whether the export
 * succeeds, fails or is cancelled, even when Started never fired.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lunacy.Base;
using Lunacy.CI.DTO;
using Lunacy.Events;
using Lunacy.Logging;
using Lunacy.Notifications;
using NewElrevo.ViewModels.Assets;
using NewElrevo.ViewModels.Exporters;
using IExportData = NewElrevo.Export.IExportData;

namespace NewElrevo.Export;

public sealed class ExchangeService : IExchangeService
{
    /// <summary>
    /// The one settings object given to both the source and the target, so replacing it between
    /// calls changes what the next Export uses.
    /// </summary>
    public IExportInfo ExportInfo { get; set; } = new ExportInfo();
    public event EventHandler<IExportData[]>? Started;
    public event EventHandler? Completed;

    public async Task Export(ISourceExport sourceExport, ITargetExport targetExport, Action progress, CancellationToken token)
    {
        try
        {
            IExportData?[] exportDatum;
            // A null result from the source is treated like an empty sequence. ToArray
            // materializes it once so the length checks and indexing below work on the same items.
            var result = ((await sourceExport.GetExportData(ExportInfo)) ?? Enumerable.Empty<IExportData>()).ToArray();
            if (result.Length > 0) exportDatum = result;
            else exportDatum = Array.Empty<IExportData>();
            // Fires before the empty check below, so listeners can receive an empty array just
            // before the export fails.
            Started?.Invoke(this, exportDatum);
            
            // Two or more items go to ExportMany and exactly one goes to ExportSingle. Zero items
            // throw, and the general catch turns that into the "Download failed" toast.
            if (exportDatum.Length > 1)
                await targetExport.ExportMany(exportDatum, ExportInfo, progress, token);
            else if (exportDatum.Length == 1)
                await targetExport.ExportSingle(exportDatum[0], ExportInfo, progress, token);
            else
                throw new Exception("ExportSource is empty.");
            
            // Only the first item decides the analytics category, so a batch is logged as a single
            // event.
            GoogleAnalyticsLog(exportDatum[0], targetExport);

            // Not awaited, so the export finishes without waiting for the usage refresh; that
            // method catches and logs its own errors.
            if (exportDatum[0] is IconExportData && ExportInfo.Mode != ExportMode.Demo)
                RefreshIconLimitAsync();
        }
        catch (OperationCanceledException ex)
        {
            Logger.Log(ex.Message, LogStatus.Warning);
        }
        catch (ExportRefusedException ex)
        {
            Logger.Log($"Export from {sourceExport} to {targetExport}: refused: {ex.Message}", LogStatus.Error);
            IoC.Get<IToastService>()
                .Show(new Toast(ToastIconType.Question, ex.Message));
        }
        catch (Exception ex)
        {
            // The navigator is looked up only to add context to the error log line.
            var workspaceNavigator = IoC.Get<IWorkspaceNavigator>();
            var navigator = workspaceNavigator.Navigator;
            Logger.Log($"navigator: {navigator}, Export from {sourceExport} to {targetExport}: {ex}", LogStatus.Error);
            IoC.Get<IToastService>()
                .Show(new Toast(ToastIconType.Question, "Download failed. Please try again"));
        }
        finally
        {
            Completed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Reloads subscription usages first and then the detail view's license. The license step runs
    /// only if the usage refresh completes without throwing.
    /// </summary>
    private static async Task RefreshIconLimitAsync()
    {
        try
        {
            await IoC.Get<ViewModels.Subscriptions.ElrevoSubscriptionsViewModel>().RefreshUsagesAsync();

            IoC.Get<IWorkspaceSelector>().DetailViewModel?.RefreshLicense();
        }
        catch (Exception ex)
        {
            Logger.Log("Icon limit refresh: " + ex.Message, LogStatus.Error, "Subs       ");
        }
    }

    private void GoogleAnalyticsLog(IExportData exportData, ITargetExport targetExport)
    {
        // Builds the event name from the target type and the item type. For example,
        // FileDoDropTargetExport with IconExportData gives "drag_and_drop_icons". Any other type
        // yields an empty part, and nothing is logged.
        string actionName = targetExport switch
        {
            FileTargetExport => "export",
            FileDoDropTargetExport => "drag_and_drop",
            _ => string.Empty
        };
        string category = exportData switch
        {
            IconExportData => "icons",
            PhotoExportDemoData or PhotoExportHighQualityData or PhotoExportData => "photos",
            IllustrationExportDemoData or IllustrationExportHighQualityData or IllustrationExportData => "illustrations",
            _ => string.Empty
        };
        
        if (string.IsNullOrEmpty(actionName) || string.IsNullOrEmpty(category))
            return;
        
        BasicAnalytics.Default.Custom($"{actionName}_{category}");
    }
}
