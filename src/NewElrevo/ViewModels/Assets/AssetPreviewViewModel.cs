/*
 * Dialog view model that holds one preview item, loads it and asks the dialog host to show or hide
 * it through messenger messages. OpenDialog cancels any earlier load, creates a fresh token, and
 * runs the item's PreLoad and Load while the Loading blocker is held; failures are logged rather
 * than rethrown. Show and Hide only send a DialogMessage, with this view model or null as its
 * content.
 */
using System;
using System.Threading;
using System.Windows.Input;
using Lunacy.Events;
using Lunacy.Logging;
using Lunacy.Mvvm;
using Lunacy.Threading;
using Velvotro.Tools;

namespace NewElrevo.ViewModels.Assets
{
    public sealed class AssetPreviewViewModel : ViewModelBase, IDialog
    {
        public Blocker Loading { get; } = new();

        private CancellationTokenSource _cancellationTokenSource = new();

        private ICommand openCommand;

        public AssetPreviewItemViewModel Preview { get; set; }

        public ICommand OpenCommand => openCommand ??= Lunacy.Mvvm.ViewModelBase.Make(() => Show(true));

        public override void CleanUp()
        {
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource.Dispose();
        }

        /// <summary>
        /// The method is async void, so the catch below is the only place load errors are observed;
        /// without it they would surface on the synchronization context. Preview must be set before
        /// calling.
        /// </summary>
        public async void OpenDialog()
        {
            if (Preview == null) throw new NullReferenceException(nameof(Preview));

            // Cancelling before replacing the source means a load started by a previous call sees
            // its token cancelled.
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource.Dispose();
            _cancellationTokenSource = new CancellationTokenSource();

            try{
                using (Loading.Block())
                {
                    BasicAnalytics.Default.Custom("open_asset_preview");
                    await Preview.PreLoad(_cancellationTokenSource.Token);
                    await Preview.Load(_cancellationTokenSource.Token);
                    RaisePropertyChanged(nameof(Preview));
                }
            }catch(Exception ex){
                Logger.Log(ex, null, LogLevel.Error);
            }
        }

        public void Show(bool showForce = false)
        {
            // Without showForce the message is only sent when a preview already is the dialog's
            // content; OpenCommand passes true to show it regardless.
            if (MainViewModel.Locator.Dialog.Content is AssetPreviewViewModel || showForce)
            {
                Lunacy.Mvvm.Messenger.Default.Send(new DialogMessage(this));
            }
        }

        public void Hide()
        {
            Lunacy.Mvvm.Messenger.Default.Send(new DialogMessage(null));
        }
    }
}
