/*
 * Contract for store purchases: a full unlock, single icons by id, and restoring earlier
 * purchases, with Initialize taking the main window handle.
 */
using System;
using System.Collections.Generic;

namespace Velvotro.Core.Interfaces
{
	public interface IStoreService
	{
		void Initialize(IntPtr mainWindowHandle);
		bool IsAllUnlocked { get; }
		bool IsActive { get; }
		void PurchaseUnlock();
		void RestorePurchasesIfNeeded();
		List<string> PurchasedIconsList { get; }
		void PurchaseIcon(string iconId);
		uint PurchasedIconsConsumableCount { get; }
	}
}
