/*
 * Closes the open dialog when its overlay is clicked and, in the normal app variant only,
 * initializes the store service with the native window handle.
 */
using NewElrevo.ViewModels;
using Lunacy.Base;
using Lunacy.Gdf.Abstract;
using NewElrevo.Controls.CustomWindow;

namespace NewElrevo.Views
{
    public partial class MainWindow : CustomWindow
    {
        public MainWindow()
        {
            InitializeComponent();
            HostDialogOverlayClickEvent.AddClassHandler<MainWindow>((_, _) =>
            {
                MainViewModel.Locator.CloseDialogCommand.Execute(null);
            });
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            if (IoC.Get<IEnvironmentService>().AppVariant == AppVariantType.Normal)
            {
                var handle = TryGetPlatformHandle();
                // Without a platform handle, store initialization is skipped.
                if (handle != null)
                    IoC.Get<Lunacy.License.IStoreService>().Initialize(handle.Handle);
            }
        }
    }
}
