/*
 * Base for a workspace tab that exposes a page and follows that page's loader model. Setting Page
 * announces it and copies the page's Model into LoaderModel, which notifies bindings and raises
 * LoaderModelChanged only when the value actually differs. Open and Close are empty hooks for
 * subclasses.
 */
using System;
using Lunacy.Mvvm;
using Lunacy.ViewModels;

namespace NewElrevo.ViewModels.Assets
{
    public abstract class WorkspaceAsset : ViewModelBase, IWorkspaceAsset, ITabElement
    {
        private IWorkspaceAssetPage<LoaderBaseViewModel> page;
        private LoaderBaseViewModel loaderModel;

        public string Title { get; }

        public IWorkspaceAssetPage<LoaderBaseViewModel> Page
        {
            get => page;
            protected set
            {
                page = value;
                RaisePropertyChanged(nameof(Page));
                // A null page clears the loader model, and subscribers then receive null.
                LoaderModel = page?.Model;
            }
        }

        public LoaderBaseViewModel LoaderModel
        {
            get => loaderModel;
            private set
            {
                if (loaderModel == value)
                {
                    return;
                }

                loaderModel = value;
                RaisePropertyChanged(nameof(LoaderModel));
                LoaderModelChanged?.Invoke(this, value);
            }
        }

        protected WorkspaceAsset(string title)
        {
            Title = title;
        }

        public event EventHandler<LoaderBaseViewModel> LoaderModelChanged;

        public virtual void Open()
        {
        }

        public virtual void Close()
        {
        }
    }
}
