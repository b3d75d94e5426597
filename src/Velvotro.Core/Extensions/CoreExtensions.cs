using System;
using System.Threading.Tasks;
using Lunacy.Logging;

namespace Velvotro.Core.Extensions
{
	public static class CoreExtensions
	{
		/// <summary>
		/// Lets a task run on without awaiting it; a failure is logged instead of being lost.
		/// </summary>
		public static void DoNotWait(this Task task)
		{
			task.ContinueWith(t => Logger.Log(t.Exception!), TaskContinuationOptions.OnlyOnFaulted);
		}

		/// <summary>
		/// Seconds since 1 Jan 1970 UTC to a UTC date.
		/// </summary>
		public static DateTime FromUnixTime(this long seconds)
		{
			return DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime;
		}

		public static DateTime FromUnixTime(this int seconds)
		{
			return ((long)seconds).FromUnixTime();
		}
	}
}
