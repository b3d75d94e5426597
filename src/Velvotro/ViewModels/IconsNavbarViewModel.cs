/*
 * Holds the platform and category lists for icon navigation and broadcasts a
 * CategoryChangedMessage when either selection changes. Categories come from
 * CategoriesLoadedMessage and are placed after fixed entries. SetPlatform and SetCategory each
 * change one selection, reset the other and then send PlatformSelectedMessage.
 * Static.CurrentPlatform and CurrentCategory are updated only by the SelectedCategory setter.
 */
using Velvotro.Core.Enums;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Velvotro.Messages;
using Velvotro.Virtualizing;
using System.Collections.Generic;
using System.Linq;
using Velvotro.Common;
using Velvotro.Core;

namespace Velvotro.ViewModels
{
    public class IconsNavbarViewModel : ViewModelBase
    {
        private List<string> _allCategories;
        public ObservableRangeCollection<PlatformViewModel> Platforms { get; }

        private PlatformViewModel _selectedPlatformViewModel;
        public PlatformViewModel SelectedPlatformViewModel
        {
            get => _selectedPlatformViewModel;
            set
            {
                _selectedPlatformViewModel = value;
                RaisePropertyChanged(nameof(SelectedPlatformViewModel));
                // Sends the current category, or "All" when none is set, but leaves the Static
                // values unchanged.
                var platformType = _selectedPlatformViewModel?.PlatformType ?? PlatformType.Any;
                var category = string.IsNullOrEmpty(_selectedCategory) ? "All" : _selectedCategory;
                var message = new CategoryChangedMessage(platformType, category);
                Messenger.Default.Send(message);
            }
        }

        public ObservableRangeCollection<string> Categories { get; }
        private readonly string[] _predefinedCategories = { "All", "New", "Popular", "Randomized" };

        private string _selectedCategory;
        public string SelectedCategory
        {
            get => _selectedCategory;
            set
            {
                _selectedCategory = value;
                RaisePropertyChanged(nameof(SelectedCategory));
                // A null category is only raised, never broadcast.
                if (_selectedCategory == null)
                    return;
                var platformType = _selectedPlatformViewModel?.PlatformType ?? PlatformType.Any;
                var category = string.IsNullOrEmpty(_selectedCategory) ? "All" : _selectedCategory;
                var message = new CategoryChangedMessage(platformType, category);
                Messenger.Default.Send(message);
                Static.CurrentPlatform = platformType;
                Static.CurrentCategory = category;
            }
        }

        public IconsNavbarViewModel()
        {
            Platforms = new ObservableRangeCollection<PlatformViewModel>();
            Platforms.Add(new PlatformViewModel(PlatformType.Any));
            Platforms.Add(new PlatformViewModel(PlatformType.IOS));
            // Any and IOS come first, followed by every other enum value in enum order, excluding
            // My and the two already added.
            Platforms.AddRange(typeof(PlatformType).GetEnumValues()
                .Cast<PlatformType>()
                .Where(x => x != PlatformType.My && Platforms.All(p => p.PlatformType != x))
                .Select(x => new PlatformViewModel(x)));
            _allCategories = new List<string>();
            // The backing field is set directly, so no message is sent during construction.
            _selectedPlatformViewModel = Platforms.FirstOrDefault();
            Categories = new ObservableRangeCollection<string>();
            Messenger.Default.Register<CategoriesLoadedMessage>(this, OnCategoriesLoaded);
        }

            
        private void OnCategoriesLoaded(CategoriesLoadedMessage message)
        {
            // Each message appends to the accumulated list, and nothing is removed; the visible
            // list is rebuilt on the UI thread.
            _allCategories.AddRange(message.AllCategories);
            DispatcherHelper.RunAsync(() =>
            {
                if (SelectedPlatformViewModel == null || SelectedPlatformViewModel.PlatformType != PlatformType.My)
                {
                    LoadCategories();
                }
            });
        }

        private void LoadCategories()
        {
            var selectedCategory = SelectedCategory;
            Categories.Clear();
            // Loaded "Popular" is skipped because it is already predefined: loading
            // ["Popular","Cats"] gives All, New, Popular, Randomized, Cats.
            Categories.AddRange(_predefinedCategories.Concat(_allCategories.Where(c => c != "Popular")));
            var foundCategory = selectedCategory == null ? null : Categories.FirstOrDefault(category => category == selectedCategory);
            // The previous selection is kept if it is still listed, otherwise the first entry
            // ("All") is used; either way the setter broadcasts.
            SelectedCategory = foundCategory ?? Categories.FirstOrDefault();
        }

        public void SetPlatform(PlatformViewModel platformViewModel)
        {
            // Clearing the field first makes the platform setter send category "All", and
            // SelectedCategory stays null until it is set again.
            _selectedCategory = null;
            SelectedPlatformViewModel = platformViewModel;
            Messenger.Default.Send(new PlatformSelectedMessage());
        }

        public void SetCategory(string category)
        {
            // The platform is reset to the first entry (Any) without a broadcast, so the category
            // setter below sends the only CategoryChangedMessage.
            _selectedPlatformViewModel = Platforms[0];
            RaisePropertyChanged(nameof(SelectedPlatformViewModel));
            SelectedCategory = category;
            Messenger.Default.Send(new PlatformSelectedMessage());
        }
    }
}
