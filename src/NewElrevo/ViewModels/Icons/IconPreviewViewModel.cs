/*
 * Preview item for the first selected icon in the workspace, shown at 240 by 240.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NewElrevo.ViewModels.Assets;
using Lunacy.Base;
using Lunacy.ViewModels;

namespace NewElrevo.ViewModels.Icons
{
    public class IconPreviewViewModel : AssetPreviewItemViewModel
    {
        private const int DefaultSize = 240;

        protected override Task OnPreLoad(CancellationToken token)
        {
            // When the first selected item is not an icon nothing is set, so the base defaults of
            // "Empty" and 200 apply.
            if (IoC.Get<IWorkspaceSelector>().Collection.FirstOrDefault() is not IIconSvg iconSvg) return Task.CompletedTask;
            // Also changes the icon's own export size to 240 as a side effect.
            iconSvg.ChangeExportSize(DefaultSize);
            Title = iconSvg.Title;
            Data = iconSvg;
            Width = DefaultSize;
            Height = DefaultSize;
            return Task.CompletedTask;
        }
    }
}
