/*
 * Declares the message classes for navigation requests (login, register, authentification,
 * account), category and platform choices, collection edits, color, format, size and export
 * changes, and named UI events. Nearly all are immutable after construction. The exceptions are
 * AddIconToCollectionMessage.CollectionIndex and SizeChangedMessage.IsCustom, which have public
 * setters.
 */
using System.Windows.Media;
using Elrevo.ViewModels;
using Velvotro.Core.Model;
using Velvotro.Icons.Common.Enums;
using Velvotro.Icons.Common.Model;
using Lunacy.Base;
using Velvotro.Core.Enums;

namespace Elrevo.Messages
{
    public class NeedToShowLogin
    {
    }

    public class NeedToShowRegister
    {
    }

    public class NeedToShowAuthentification
    {
    }

    public class NeedToShowAccount
    {
    }



    public sealed class CategoryChangedMessage
    {
        /// <summary>
        /// Exposed as public readonly fields rather than properties, and assigned once in the
        /// constructor.
        /// </summary>
        public readonly IconStyleType SelectedPlatform;
        public readonly string SelectedCategory;

        public CategoryChangedMessage(IconStyleType selectedPlatform, string selectedCategory)
        {
            SelectedPlatform = selectedPlatform;
            SelectedCategory = selectedCategory;
        }
    }

    public class PlatformSelectedMessage
    {
    }

    public class CollectionSelectedMessage
    {
        public Collection Collection { get; }

        public CollectionSelectedMessage(Collection collection)
        {
            Collection = collection;
        }
    }

    public class RequestUploadSvgMessage
    {
    }

    public class DeleteIconFromCollectionMessage
    {
        public Icon Icon { get; }
        public Collection Collection { get; }

        public DeleteIconFromCollectionMessage(Icon icon, Collection collection)
        {
            Icon = icon;
            Collection = collection;
        }
    }

    public class AddUserIconsToCollectionMessage
    {
        /// <summary>
        /// The array is stored as passed, not copied, so later changes made by the sender are
        /// visible to the receiver.
        /// </summary>
        public string[] Files { get; }
        public Collection Collection { get; }

        public AddUserIconsToCollectionMessage(string[] files, Collection collection)
        {
            Files = files;
            Collection = collection;
        }
    }

    /// <summary>
    /// Its two constructors fill different members. The view-model overload leaves CollectionIndex
    /// at 0, and the index overload leaves Collection null. A receiver must decide which form it
    /// got, and index 0 alone cannot tell the two apart.
    /// </summary>
    public class AddIconToCollectionMessage
    {
        public CollectionViewModel? Collection { get; }
        public int CollectionIndex { get; set; }

        public AddIconToCollectionMessage(CollectionViewModel vm)
        {
            Collection = vm;
        }

        public AddIconToCollectionMessage(int index)
        {
            CollectionIndex = index;
        }
    }

    public class RequestColorChangeMessage
    {
        public Color Color { get; }

        public RequestColorChangeMessage(Color color)
        {
            Color = color;
        }
    }

    public class ColorChangedMessage
    {
        public Color Color { get; }

        public ColorChangedMessage(Color color)
        {
            Color = color;
        }
    }

    public class ExportChangedMessage
    {
        public FormatType Format { get; }
        /// <summary>
        /// Held by reference as passed. A receiver sees any later edits the sender makes to the
        /// array.
        /// </summary>
        public ExportSize[] Sizes { get; }

        public ExportChangedMessage(FormatType format, ExportSize[] sizes)
        {
            Format = format;
            Sizes = sizes;
        }
    }

    public class FormatChangedMessage
    {
        public FormatType Format { get; }

        public FormatChangedMessage(FormatType format)
        {
            Format = format;
        }
    }

    public class ExportSize
    {
        public bool IsAbstract { get; }
        public int Size { get; }
        public bool IsCustom { get; }

        /// <summary>
        /// The parameter order is size, isAbstract, isCustom. This differs from the order the
        /// properties are declared, so positional calls must follow this signature.
        /// </summary>
        public ExportSize(int size, bool isAbstract, bool isCustom)
        {
            Size = size;
            IsAbstract = isAbstract;
            IsCustom = isCustom;
        }
    }

    public class SizeChangedMessage
    {
        public int Size { get; }
        /// <summary>
        /// The constructor does not set this, so it defaults to false unless assigned afterwards.
        /// </summary>
        public bool IsCustom { get; set; }

        public SizeChangedMessage(int size)
        {
            Size = size;
        }
    }

    public class UIMessage
    {
        public string EventName { get; }

        public UIMessage(string eventName)
        {
            EventName = eventName;
        }
    }
}
