/*
 * Manages PNG export sizes and the export mode for the selected photos. OnUpdate rebuilds the size
 * list from the first selected photo's URLs, then restores the size index saved in the export
 * settings. Choosing a size stores its index and derives the export mode from that size.
 * PhotosElementViewModel uses the mode to decide which export data to create.
 */
using NewElrevo.Settings;
using Lunacy.Base;
using NewElrevo.AssistTools;
using NewElrevo.Export;
using Lunacy.IO;
using Lunacy.ViewModels;

// ReSharper disable once CheckNamespace
namespace NewElrevo.ViewModels.Assets
{
    public sealed class PhotosExportViewModel : AssetExportViewModelBase
    {
        public PhotosExportViewModel(MooseExportInfo exportInfo) : base(exportInfo)
        {
            UpdateGenerators([new PhotoPngExportGenerator()]);
        }

        /// <summary>
        /// A demo size wins over any quality flag. A size that is neither demo nor high quality, or
        /// no MooseSize at all, gives Normal.
        /// </summary>
        private void RefreshExportMode()
        {
            if (SelectedSize is MooseSize { IsDemo: true })
            {
                ExportMode = ExportMode.Demo;
                return;
            }

            var isHighQuality = SelectedSize is MooseSize { IsHighQuality: true, IsDemo: false };

            ExportMode = isHighQuality ? ExportMode.Quality : ExportMode.Normal;
        }

        protected override void OnUpdate()
        {
            RefreshSizes();

            if (int.TryParse(SettingsService.Get(ElrevoSettings.Export).PhotoSizeIndex, out var index))
            {
                // An out-of-range saved index falls back to the last size: with a saved "5" and
                // three sizes, the third one is chosen. An unreadable value also picks the last
                // size.
                SelectedSize = index < Sizes.Count ? Sizes[index] : Sizes.LastOrDefault();
            }
            else
            {
                SelectedSize = Sizes.LastOrDefault();
            }

            base.OnUpdate();
        }

        protected override void OnSelectSize(IAssetSize assetSize)
        {
            // The index is saved as a string, which is why OnUpdate parses it back.
            SettingsService.Update(ElrevoSettings.Export, x => x with
            {
                PhotoSizeIndex = Sizes.IndexOf(assetSize).ToString()
            });

            RefreshExportMode();
        }

        private void RefreshSizes()
        {
            var count = IoC.Get<IWorkspaceSelector>().Collection.Count;

            if (count == 0)
                return;

            // With no selection, or a first item that isn't a photo, the current sizes are left
            // unchanged.
            if (IoC.Get<IWorkspaceSelector>().Collection[0] is not PhotoViewModel photo)
                return;

            // Sizes come from the first selected photo only. For the PNG generator the
            // high-quality key is "png-hd", the entry that
            // PhotoExportHighQualityData.TryUpdatePngHqData adds.
            var highQualityMediaFormat = MooseSize.GetHighQualityMediaFormat(
                photo.Model.Urls, 
                PhotoExportHighQualityData.GetMediaFormat(SelectedGenerator)
            );

            // The last argument is true when several photos are selected and false for a single
            // one.
            var sizes = count switch
            {
                > 1 => MooseSize.CreateMooseSizeArray(photo.Model.Urls, highQualityMediaFormat, true),
                1 => MooseSize.CreateMooseSizeArray(photo.Model.Urls, highQualityMediaFormat, false),
                _ => Enumerable.Empty<IAssetSize>()
            };

            // No size is selected here: selecting one would store its index over the saved one
            // that OnUpdate applies next.
            UpdateSizes(sizes, null);
        }
    }
}
