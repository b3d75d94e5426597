/*
 * Holds the navbar's platform and category selection and announces each change through
 * CategoryChangedMessage. The platform list is fixed at construction. Categories come from the
 * repository once the icon index has loaded: either at once, if IndexLoadTask has already
 * completed, or when SystemIconsLoadedMessage arrives. The list is then rebuilt on the UI
 * dispatcher. Only the category setter writes global current state, while the platform setter also
 * clears the selection service. SetPlatform and SetCategory send PlatformSelectedMessage as well.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Velvotro.Core.Enums;
using Velvotro.Icons.Common.Enums;
using Velvotro.Virtualizing;
using Lunacy.Base;
using Lunacy.Mvvm;
using Elrevo.Messages;
using Elrevo.Services;
using static System.String;

namespace Elrevo.ViewModels
{
    public class IconsNavbarViewModel : ViewModelBase
    {
        #region Properties

        public ObservableRangeCollection<PlatformViewModel> Platforms { get; }
        List<string> _allCategories;
        PlatformViewModel _selectedPlatformViewModel;
        public PlatformViewModel SelectedPlatformViewModel
        {
            get => _selectedPlatformViewModel;
            set
            {
                _selectedPlatformViewModel = value;
                RaisePropertyChanged(nameof(SelectedPlatformViewModel));

                // remove selection after platform change
                IoC.Get<ISelectionService>().ClearSelection();

                // A null platform maps to All, and a null or empty category to "All". This setter
                // does not update the global current platform.
                Messenger.Default.Send(new CategoryChangedMessage(_selectedPlatformViewModel?.PlatformType ?? IconStyleType.All, IsNullOrEmpty(_selectedCategory) ? "All" : _selectedCategory));
            }
        }

        public ObservableRangeCollection<string> Categories { get; }

        private string _selectedCategory;
        public string SelectedCategory
        {
            get => _selectedCategory;
            set
            {
                _selectedCategory = value;
                RaisePropertyChanged(nameof(SelectedCategory));

                // A null category is stored and notified but sends no message and leaves the
                // global state unchanged.
                if (_selectedCategory == null) return;

                var type = _selectedPlatformViewModel?.PlatformType ?? IconStyleType.All;
                var category = IsNullOrEmpty(_selectedCategory) ? "All" : _selectedCategory;
                Messenger.Default.Send(new CategoryChangedMessage(type, category));

                Velvotro.Core.Icons8Core.CurrentPlatform = type;
                Velvotro.Core.Icons8Core.CurrentCategory = category;
            }
        }

        /// <summary>
        /// These entries always come first in Categories, ahead of the repository categories.
        /// </summary>
        private readonly string[] _predefinedCategories = { "All", "New", "Purchased", "Popular", "Randomized" };

        #endregion

        #region Ctor
        public IconsNavbarViewModel()
        {
            Platforms = new ObservableRangeCollection<PlatformViewModel>();
            Platforms.Add(new PlatformViewModel(IconStyleType.All));
		    Platforms.Add(new PlatformViewModel(IconStyleType.iOS));
            // All comes first and iOS second. The remaining enum values follow in declaration
            // order, skipping PurchasedVelvotro and values already added.
            Platforms.AddRange(
                Enum.GetValues(typeof (IconStyleType))
                    .Cast<IconStyleType>()
                    .Where(x => (x != IconStyleType.PurchasedVelvotro) && Platforms.All(p => p.PlatformType != x))
                    .Select(x => new PlatformViewModel(x))
                );

            _allCategories = new List<string>();
            // All is the first entry, so it is the initial platform.
            _selectedPlatformViewModel = Platforms.FirstOrDefault();
            
            Categories = new ObservableRangeCollection<string>();
            
            // If the index has already loaded, categories are filled now. The registration below
            // still follows, so a later message also triggers a load.
            if (IconsApp.IndexLoadTask.Status == TaskStatus.RanToCompletion)
            {
                OnCategoriesLoaded(null);
            }
          
            Messenger.Default.Register<SystemIconsLoadedMessage>(this, OnCategoriesLoaded);
        }
        #endregion

        #region Events

        void OnCategoriesLoaded(SystemIconsLoadedMessage message)
        {
            // Repository categories are appended to this list rather than replacing it.
            _allCategories.AddRange(IconsApp.Repo._data.Categories);

            DispatcherHelper.RunAsync(() =>
            {
                // Categories are not rebuilt while the user's own style is selected.
                if(SelectedPlatformViewModel == null || SelectedPlatformViewModel.PlatformType != IconStyleType.PurchasedVelvotro)
                {
                    LoadCategories();
                }
            });
        }

        #endregion

        void LoadCategories()
        {
            // The previous selection is kept so it can be restored after the list is cleared and
            // refilled.
            var selectedCategory = SelectedCategory;
            Categories.Clear();

            // "Popular" is filtered from the repository list because the predefined set already
            // contains it. For example, repository ["Arrows","Popular"] yields All, New,
            // Purchased, Popular, Randomized, Arrows.
            Categories.AddRange(_predefinedCategories.Concat(_allCategories.Where(c => c != "Popular")));

            var selected = selectedCategory != null ? Categories.FirstOrDefault(category => category == (selectedCategory)) : null;
            // The previous category is restored if it is still listed; otherwise the first entry,
            // "All", is used. Either way the setter sends CategoryChangedMessage.
            SelectedCategory = selected ?? Categories.FirstOrDefault();
        }
        public void SetPlatform(PlatformViewModel platformViewModel)
        {
            SelectedPlatformViewModel = platformViewModel;
            Messenger.Default.Send(new PlatformSelectedMessage());
        }
       

        public void SetCategory(string category)
        {
            SelectedCategory = category;
            Messenger.Default.Send(new PlatformSelectedMessage());
        }
    }
}
