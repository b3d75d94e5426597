/*
 * Base for items shown in the asset preview dialog, loaded in two steps. PreLoad runs the subclass
 * hook and then fills any title or size the hook left null with "Empty" and 200 before announcing
 * all four properties; Load runs the second hook and announces only Data. Both hooks do nothing
 * unless overridden, and the dialog runs PreLoad before Load.
 */
using System.Threading;
using System.Threading.Tasks;

using NewElrevo.Export;
using Lunacy.Mvvm;

namespace NewElrevo.ViewModels.Assets
{
    public abstract class AssetPreviewItemViewModel : ViewModelBase
    {
        /// <summary>
        /// Fallback width and height for an item whose pre-load step set none.
        /// </summary>
        private const double DefaultDisplaySize = 200;

        public object Data { get; protected set; }

        public string Title { get; protected set; }

        public double? Width { get; protected set; }

        public double? Height { get; protected set; }

        public async Task PreLoad(CancellationToken token)
        {
            await OnPreLoad(token);
            Title ??= "Empty";
            Width ??= DefaultDisplaySize;
            Height ??= DefaultDisplaySize;
            RaisePropertyChanged(nameof(Title), nameof(Data), nameof(Width), nameof(Height));
        }

        public async Task Load(CancellationToken token)
        {
            await OnLoad(token);
            RaisePropertyChanged(nameof(Data));
        }

        protected virtual Task OnPreLoad(CancellationToken token)
        {
            return Task.CompletedTask;
        }

        protected virtual Task OnLoad(CancellationToken token)
        {
            return Task.CompletedTask;
        }
    }
}
