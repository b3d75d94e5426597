/*
 * Creates one sleep detector whose callback logs the resume and refreshes the network service.
 * Later Start calls keep the first detector.
 */
using System;
using Lunacy.Base;
using Lunacy.Logging;

namespace NewElrevo.Services
{
    public static class PowerResumeWatcher
    {
        /// <summary>
        /// Static, so the detector stays referenced for the whole process.
        /// </summary>
        private static SleepDetector _detector;
        public static void Start()
        {
            if (_detector == null)
            {
                Action action = () =>
                {
                    Logger.Log("Resumed from sleep, refreshing the connection", LogStatus.Info, "Velvotro     ");
                    IoC.Get<INetworkService>().Refresh();
                };
                _detector = new SleepDetector(action);
            }
        }
    }
}
