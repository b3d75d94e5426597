/*
 * Keeps a short export summary title, such as the format and its sizes, in step with
 * ExportChangedMessage notifications. Init must be called to start receiving messages, and Dispose
 * stops them.
 */
using GalaSoft.MvvmLight;
using Velvotro.Core;
using Velvotro.Messages;
using System.Linq;

namespace Velvotro.ViewModels.ExportMenu
{
    public class ExportMenuViewModel : ViewModelBase
    {
        public void Init()
        {
            AppCore.Post.Receive<ExportChangedMessage>(this, ExportChanged);
        }

        public void Dispose()
        {
            AppCore.Post.NoReceive<ExportChangedMessage>(this);
        }

        private void ExportChanged(ExportChangedMessage message)
        {
            var sizes = message.Sizes.Select(s => s.Size).ToArray();
            string sizeStr;
            // One size shows as "64" and two as "16, 32". Three or more show only the smallest and
            // largest joined by a separator, e.g. 16, 32, 64 gives 16˽64.
            switch (message.Sizes.Length)
            {
                case 1:
                    sizeStr = sizes[0].ToString();
                    break;
                case 2:
                    sizeStr = string.Format("{0}, {1}", sizes[0], sizes[1]);
                    break;
                default:
                    sizeStr = string.Format("{0}˽{1}", sizes.Min(), sizes.Max());
                    break;
            }
            // The format name is upper-cased in front of the sizes, e.g. "PNG 16, 32".
            Title = $"{message.Format.ToString().ToUpper()} {sizeStr}";
        }

        private string _title = "SVG 50";
        public string Title
        {
            get { return _title; }
            private set { _title = value; RaisePropertyChanged(nameof(Title)); }
        }
    }
}
