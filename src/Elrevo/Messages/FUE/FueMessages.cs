/*
 * Defines the message payload classes passed between parts of the UI. Most carry read-only data
 * set in their constructors, and several carry no data, so their type alone is the signal.
 * NoConnectionMessage is the exception: it wraps a TaskCompletionSource whose Task a sender can
 * await until a receiver calls Complete or Cancel.
 */
using System;
using System.Windows;
using System.Threading.Tasks;
using Velvotro.Core.Enums;
using Velvotro.Core.Model;
using Elrevo.ViewModels;
using Lunacy.Base;
using Lunacy.Mvvm;
using Velvotro.Core.Interfaces;

namespace Elrevo.Messages.FUE
{
    #region Messages

    public class CheckForUpdatesMessage
    {
        /// <summary>
        /// Not a constructor argument, so it stays false unless set in an object initializer.
        /// </summary>
        public bool ShowNoUpdates { get; set; } = false;
    }

    public class ClipboardFailedMessage
    {
        public string ForText { get; }

        public ClipboardFailedMessage(string forText)
        {
            ForText = forText;
        }
    }

    public class DatabaseCorruptedMessage
    {
    }

    public class ErrorMessage
    {
        public string Header { get; }
        public string Line1 { get; }
        public string Line2 { get; }

        public ErrorMessage(string header, string line1, string line2)
        {
            Header = header;
            Line1 = line1;
            Line2 = line2;
        }
    }

    public class NoConnectionMessage
    {
        /// <summary>
        /// Completes with true through Complete or false through Cancel. Both use TrySetResult, so
        /// the first call wins and any later call has no effect.
        /// </summary>
        public Task<bool> ResultTask => _completionSource.Task;
        private TaskCompletionSource<bool> _completionSource { get; } = new();
        /// <summary>
        /// Null when the constructor is called without a retry delegate, so receivers must check it
        /// before invoking it.
        /// </summary>
        public Func<Task<bool>>? RetryAction { get; }
        public string Message { get; }

        public NoConnectionMessage(string message, Func<Task<bool>>? retryAction = null)
        {
            Message = message;
            RetryAction = retryAction;
        }

        public void Cancel() => _completionSource.TrySetResult(false);
        public void Complete() => _completionSource.TrySetResult(true);
    }
    
    public class PaidFeatureMessage
    {
        /// <summary>
        /// Nullable, so a message can be sent without naming any format.
        /// </summary>
        public FormatType? FormatType { get; }

        public PaidFeatureMessage(FormatType? formatType)
        {
            FormatType = formatType;
        }
    }

    public class PaidIconMessage
    {
        public IconViewModel Icon { get; }

        public PaidIconMessage(IconViewModel icon)
        {
            Icon = icon;
        }
    }

    public class IconPurchasedMessage
    {
    }

    public class RateUsMessage
    {
    }

    public class RegisterToStoreInCloudMessage
    {
    }
    #endregion
}
