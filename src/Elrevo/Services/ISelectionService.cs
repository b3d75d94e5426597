/*
 * Contract for icon selection. It exposes the currently selected icons and a settable list of
 * copied icons, selects one icon with a flag for right-button clicks, and clears the selection.
 */
using Elrevo.ViewModels;
using System.Collections.Generic;

namespace Elrevo.Services
{
    public interface ISelectionService
    {
        IconViewModel[] CopiedIcons { get; set; }

        IReadOnlyList<IconViewModel> SelectedItems { get; }

        void SelectIcon(IconViewModel icon, bool rightButton);

        void ClearSelection();
    }
}
