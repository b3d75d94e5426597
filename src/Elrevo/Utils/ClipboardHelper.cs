using System;
using System.Windows;
using Lunacy.Logging;
using Lunacy.Mvvm;
using Elrevo.Messages.FUE;

namespace Elrevo.Utils
{
    /// <summary>
    /// Puts text on the clipboard, which another program may be holding open.
    /// </summary>
    public static class ClipboardHelper
    {
        /// <summary>
        /// On failure the clipboard-failed notice is shown, which offers to try again.
        /// </summary>
        public static void SetText(string text)
        {
            if (!TrySetText(text))
                Messenger.Default.Send(new ClipboardFailedMessage(text));
        }

        public static bool TrySetText(string text)
        {
            try
            {
                Clipboard.SetText(text);
                return true;
            }
            catch (Exception e)
            {
                Logger.Log(e, "Clipboard");
                return false;
            }
        }
    }
}
