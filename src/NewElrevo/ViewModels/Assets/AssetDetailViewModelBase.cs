/*
 * Backs an asset detail panel for the current workspace selection. Elements re-reads the selected
 * license elements on every access, and the subclass's subscription is combined with them to
 * decide whether they are purchased, whether a paywall must open, and how much download limit an
 * export would use. Update and RefreshLicense raise change notifications so bound views re-read
 * these computed values. TakePurchase spends the limit per element, using the format and size held
 * in IExportInfo.
 */
using Lunacy.Threading;
using Velvotro.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Lunacy.Abstract;
using Lunacy.Auth;
using Lunacy.Base;
using Lunacy.Mvvm;
using Lunacy.ViewModels;
using NewElrevo.Export;

namespace NewElrevo.ViewModels.Assets;

public abstract class AssetDetailViewModelBase : ViewModelBase
{
	/// <summary>
	/// Export settings (mode, generator, size, target) read by the purchase and limit logic;
	/// SetTargetExport writes to it.
	/// </summary>
	private readonly IExportInfo _exportInfo;
	private ICommand _downloadCommand;

	protected AssetDetailViewModelBase(IExportInfo exportInfo)
	{
		_exportInfo = exportInfo;
	}

	/// <summary>
	/// LimitMessage returns null in Demo mode, so it must be re-read whenever the export view
	/// model's ExportMode changes.
	/// </summary>
	protected void WatchExportMode(AssetExportViewModelBase exportViewModel)
	{
		exportViewModel.PropertyChanged += (_, e) =>
		{
			if (e.PropertyName == nameof(AssetExportViewModelBase.ExportMode))
				RaisePropertyChanged(nameof(LimitMessage));
		};
	}

	/// <summary>
	/// Updates all data.
	/// </summary>
	public void Update()
	{
		RaisePropertyChanged(nameof(ElementsCount), nameof(HasSubscriptions),
			nameof(LimitMessage), nameof(IsPurchased));

		// An empty selection stops before OnUpdate, one element also goes to UpdateSingle, and two
		// or more go straight to OnUpdate.
		switch (ElementsCount)
		{
			case 0:
				return;
			case 1:
				UpdateSingle(Elements.ElementAt(0));
				break;
		}

		OnUpdate();
	}

	public void SetTargetExport(ITargetExport targetExport)
	{
		_exportInfo.TargetExport = targetExport;
	}

	/// <summary>
	/// Check allowance and take purchase it in case everything is ok.
	/// </summary>
	public async Task TakePurchase()
	{
		if (_exportInfo.Mode == ExportMode.Demo)
			return;
		// Drops the first character of the extension, so ".png" gives "png"; a missing generator
		// gives null, and the per-element overload then buys nothing.
		var format = _exportInfo.FileExportGenerator?.FileExtension.Substring(1);
		var strSize = $"{_exportInfo.Size.Width}x{_exportInfo.Size.Height}";

		// All element purchases run concurrently and finish together.
		await Task.WhenAll(Elements.Select(p => TakePurchase(p, format, strSize)));
	}

	/// <summary>
	/// If the export mode is not demo and the assets are neither purchased nor purchasable,
	/// opens the matching pay wall dialog.
	/// </summary>
	protected bool TryShowPaywall(string payWallUnlockTitle, string payWallUnlockText, string payWallUnlockUrl)
	{
		// No paywall when in Demo mode, when everything is already owned, or when the subscription
		// can cover every element.
		if (_exportInfo.Mode == ExportMode.Demo || IsPurchased || CanPurchase())
			return false;

		// Without a paid subscription, the unlock dialog opens with the caller's texts.
		if (!HasSubscriptions)
		{
			var payWall = IoC.Get<PayWallUnlockViewModel>();
			payWall.Title = payWallUnlockTitle;
			payWall.UnlockText = payWallUnlockText;
			payWall.UnlockUrl = payWallUnlockUrl;
			Messenger.Default.Send(new DialogMessage(payWall));
			return true;
		}

		if (!CanPurchase())
		{
			var payWallLimit = IoC.Get<PayWallLimitOverViewModel>();
			Messenger.Default.Send(new DialogMessage(payWallLimit));
			return true;
		}

		return false;
	}

	/// <summary>
	/// A subclass dialog, such as a paywall, can cancel the download by returning true.
	/// </summary>
	private async Task OnDownload()
	{
		if (TryShowDialog())
			return;
		await Download();
	}

	/// <summary>
	/// Verify licenses of all choosed icons.
	/// </summary>
	public void RefreshLicense()
	{
		// The selection is copied first, so the loop walks a fixed array rather than the live
		// workspace query.
		foreach (var element in Elements.ToArray())
		{
			element.LicenseVerification();
		}

		RaisePropertyChanged(nameof(HasSubscriptions), nameof(LimitMessage), nameof(IsPurchased));
	}

	public async Task TakePurchase(ILicenseElement element, string format, string strSize)
	{
		// The whole selection must be usable, not just this element.
		if (!CanPurchase()) return;
		if (element == null || string.IsNullOrEmpty(format) || string.IsNullOrEmpty(strSize)) return;

		// The subclass verdict wins, and null falls back to element.IsPurchased.
		if (IsElementPurchasedOrFree(element) ?? element.IsPurchased)
			return;
		await OnTakePurchase(element, format, strSize);
		await Dispatcher.Run(() =>
		{
			RaisePropertyChanged(nameof(LimitMessage), nameof(IsPurchased));
		});
	}

	private bool CanPurchase()
	{
		SubscriptionBase subscriptionData = GetSubscription();
		// On an empty selection All is true, so any paid subscription passes.
		return subscriptionData.Type != SubscriptionType.Free &&
		       Elements.All(p => subscriptionData.CanUse(p.Id));
	}

	/// <summary>
	/// Null means no opinion; callers then use the element's own IsPurchased.
	/// </summary>
	public virtual bool? IsElementPurchasedOrFree(object element)
	{
		return null;
	}

	protected virtual void OnUpdate()
	{
	}

	public virtual bool TryShowDialog()
	{
		return false;
	}

	public virtual Task Download()
	{
		return Task.CompletedTask;
	}

	/// <summary>
	/// The selector is resolved again on every access, so each property sees the current selection.
	/// </summary>
	protected static IEnumerable<ILicenseElement> Elements =>
		IoC.Get<IWorkspaceSelector>().Collection.OfType<ILicenseElement>();

	public int ElementsCount => Elements.Count();

	public bool HasSubscriptions
	{
		get
		{
			var sub = GetSubscription();
			// A null subscription counts as none.
			return sub != null && sub.Type != SubscriptionType.Free;
		}
	}

	public string LimitMessage => GetLimitMessage();
	/// <summary>
	/// True for a non-empty, fully owned selection, or for any paid unlimited subscription even
	/// with nothing selected.
	/// </summary>
	public bool IsPurchased => 
		ElementsCount > 0 && Elements.All(p => IsElementPurchasedOrFree(p) ?? p.IsPurchased) ||
		GetSubscription() is { } s && s.Type != SubscriptionType.Free && s.IsUnlimited;

	public Blocker Loading { get; } = new();
	public ICommand DownloadCommand => _downloadCommand ??= Make(OnDownload);
	protected abstract SubscriptionBase GetSubscription();
	protected abstract void UpdateSingle(object selectedItem);
	protected abstract Task OnTakePurchase(ILicenseElement element, string format, string strSize);

	private string GetLimitMessage()
	{
		var sub = GetSubscription();
		if (sub.Type == SubscriptionType.Free || sub.IsUnlimited ||
		    _exportInfo.Mode == ExportMode.Demo)
			return null;

		// Counts elements still to buy: 3 selected with 1 owned gives "2 …s limit will be spent".
		var purchased = Elements.Count(p => !(IsElementPurchasedOrFree(p) ?? p.IsPurchased));

		return purchased switch
		{
			0 => null,
			1 => $"1 {sub.Resource} limit will be spent",
			_ => $"{purchased} {sub.Resource}s limit will be spent"
		};
	}
}
