/*
 * Implements IStoreService with empty methods. It reports the store as inactive and nothing as
 * unlocked, returns an empty purchased-icons list and a consumable count of zero.
 */
using System.Collections.Generic;
using Velvotro.Core.Interfaces;

namespace Elrevo.Services;

public class StoreService : IStoreService
{
    #region Implementation of IStoreService

    public void Initialize(nint mainWindowHandle)
    {
    }

    public void PurchaseIcon(string iconId)
    {
    }

    public void PurchaseUnlock()
    {
    }

    public void RestorePurchasesIfNeeded()
    {
    }

    public bool IsActive => false;
    public bool IsAllUnlocked => false;

    public List<string> PurchasedIconsList { get; } = new();

    public uint PurchasedIconsConsumableCount => 0;

    #endregion
}
