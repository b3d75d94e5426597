/*
 * Persisted sync settings; SetDefaults puts LastLaunch at DateTime.MinValue, so the first 18-hour
 * check in SyncManager.IsRun passes.
 */
using System;
using Velvotro.Core;

namespace Velvotro.Sync
{
    public class SyncSettings: SettingsBase
    {
        public DateTime LastLaunch { get; set;}

        public bool IsLoginToSyncPopupShown { get; set; } = false;

        public override void SetDefaults()
        {
            LastLaunch = DateTime.MinValue;
        }
    }
}
