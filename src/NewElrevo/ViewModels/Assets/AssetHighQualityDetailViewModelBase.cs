/*
 * Adds a high-quality-source loading step to an asset detail view model. The command loads sources
 * for eligible elements in parallel, under a loading block and a toast, then calls Update to
 * recompute whether export is possible. A one-shot flag carries the load result into the next
 * OnUpdate; after that, availability is again judged by checking each element. Subclasses supply
 * the loading and existence checks and hook the export refresh.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Lunacy.Logging;
using Lunacy.ViewModels;
using NewElrevo.AssistTools;
using NewElrevo.Export;

namespace NewElrevo.ViewModels.Assets;

public abstract class AssetHighQualityDetailViewModelBase : AssetDetailViewModelBase
{
    /// <summary>
    /// Set only when every load in the last batch returned true; the next OnUpdate reads and clears
    /// it.
    /// </summary>
    private bool _isHighQualitySourceLoaded;
    public ICommand GetHighQualitySourceCommand => GetCommand(OnLoadHighQualitySource);

    protected AssetHighQualityDetailViewModelBase(string resourceName, string payWallUnlockTitle,
        string loadingMessage, IExportInfo exportInfo) : base(
        resourceName, payWallUnlockTitle, loadingMessage, exportInfo)
    {
    }

    protected abstract Task<bool> LoadHighQualitySource(object element);
    protected abstract bool IsHighQualitySourceExists(object element);

    private async void OnLoadHighQualitySource()
    {
        await TaskAssist.WithLoadingToast(LoadHighQualitySource(), LoadingMessage);
    }

    private async Task LoadHighQualitySource()
    {
        try
        {
            using (Loading.Block())
            {
                // An element that already has a source, or whose IsElementPurchasedOrFree is false
                // (or null with IsPurchased false), yields false without loading. For example,
                // with two elements of which one is already loaded, the results are [false, true],
                // the flag ends false, and OnUpdate falls back to checking each element.
                var bools =
                    await Task.WhenAll(Elements.Select(p =>
                        !IsHighQualitySourceExists(p) && (IsElementPurchasedOrFree(p) ??
                                                          p.IsPurchased)
                            ? LoadHighQualitySource(p)
                            : Task.FromResult(false)));

                _isHighQualitySourceLoaded = bools.All(p => p);
            }
        }
        catch (Exception ex)
        {
            Logger.Log(ex);
        }

        Update();
    }

    /// <summary>
    /// After a fully successful load, the flag gives true once and is cleared. Every later update
    /// checks each element instead, which is true for an empty Elements.
    /// </summary>
    protected sealed override void OnUpdate(bool canExport)
    {
        var hasHighQualitySource = _isHighQualitySourceLoaded;

        ResetExport();
        if (_isHighQualitySourceLoaded)
            _isHighQualitySourceLoaded = false;
        else
            hasHighQualitySource = Elements.All(IsHighQualitySourceExists);

        var hasSvgData = Elements.All(IsSvgDataExists);

        RefreshExport(canExport && hasHighQualitySource);
    }

    /// <summary>
    /// A purchase triggers a load for that single element.
    /// </summary>
    protected sealed override Task OnTakePurchase(object element)
    {
        return LoadHighQualitySource(element);
    }

    protected virtual bool IsSvgDataExists(object element)
    {
        return false;
    }

    protected virtual void RefreshExport(bool canExport)
    {
    }

    protected virtual void ResetExport()
    {
    }
}
