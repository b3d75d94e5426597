/*
 * Tracks a multi-selection of icon view models and keeps each one's IsSelected flag in step with
 * an internal list. SelectIcon reads the live keyboard modifiers to decide between toggling one
 * icon and replacing the whole selection. CopiedIcons is separate storage that selection changes
 * never touch.
 */
using System;
using System.Windows.Input;
using System.Collections.Generic;
using Elrevo.ViewModels;

namespace Elrevo.Services
{
    public class SelectionService : ISelectionService
    {
        /// <summary>
        /// Exposes the internal list itself as a read-only view, so callers see later changes
        /// without asking again.
        /// </summary>
        public IReadOnlyList<IconViewModel> SelectedItems => _items;

        public IconViewModel[] CopiedIcons { get; set; } = Array.Empty<IconViewModel>();


        public void SelectIcon(IconViewModel icon, bool rightButton)
        {
            var modifiers = Keyboard.Modifiers;
            // Only an exact match of Shift, Control or both counts. A combination that also
            // includes Alt falls through to the replace branch.
            if (modifiers == ModifierKeys.Shift || modifiers == ModifierKeys.Control ||
                modifiers == (ModifierKeys.Control | ModifierKeys.Shift))
            {
                if (icon is not null)
                {
                    if (icon.IsSelected)
                    {
                        // Right-clicking an icon that is already selected, with a modifier held,
                        // leaves the selection unchanged instead of deselecting it.
                        if (rightButton) return;
                        icon.IsSelected = false;
                        _items.Remove(icon);
                    }
                    else
                    {
                        // Caps the selection at 10 by dropping the oldest entries first. For
                        // example, with 10 icons selected, a Ctrl-click on an 11th removes the
                        // first one, and the count stays at 10.
                        while (_items.Count > 9)
                        {
                            _items[0].IsSelected = false;
                            _items.RemoveAt(0);
                        }
                        icon.IsSelected = true;
                        _items.Add(icon);
                    }
                }
            }
            else
            {
                // A plain right-click on a selected icon keeps the whole selection. A null icon
                // only clears it.
                if (rightButton && icon is not null && icon.IsSelected) return;
                ClearSelection();
                if (icon is not null)
                {
                    icon.IsSelected = true;
                    _items.Add(icon);
                }
            }
        }

        public void ClearSelection()
        {
            // Resets each flag before emptying the list, so no view model stays marked as
            // selected.
            foreach (var item in _items)
                item.IsSelected = false;
            _items.Clear();
        }

        private readonly List<IconViewModel> _items = new();
    }
}
