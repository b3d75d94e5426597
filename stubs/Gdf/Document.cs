// A stand-in for the design editor's document and render engine (not its code): the members NewElrevo's services touch, and nothing drawn.
namespace Lunacy.Gdf
{
    public class Layer
    {
        public bool IsDisposed { get; set; }

        public bool IsComponentGenerated { get; set; }
    }

    public class TextLayer : Layer
    {
        public string Text { get; set; } = string.Empty;
    }

    public class PageLayer : Layer;

    public class PrototypingPrototype;

    public class AutoLayoutPrototype;
}

namespace Lunacy.Gdf.Abstract
{
    /// <summary>
    /// An open design document; this program opens none.
    /// </summary>
    public interface IDoc
    {
        Lunacy.Imaging.IImageCacheService ImageCache { get; }
    }

    public interface ITabsService;

    public interface ILayoutGuide;

    public interface IStyle;
}

namespace Lunacy.Gdf.Services
{
    public interface IGdfTabsService : Lunacy.Gdf.Abstract.ITabsService
    {
        Lunacy.Gdf.Abstract.IDoc? CurrentDoc { get; }
    }

    public class ClipboardLayerArg;

    public class PasteSourceOperation;
}

namespace Lunacy.DTO
{
    public class DocumentInfo;
}
