/*
 * Draws one icon cell and handles its mouse input. Every instance takes the shared static GridSize
 * in layout. OnRender paints the selection fill, the image scaled to the view model's Size and
 * centred, a paid badge for non-exportable icons and a hover border. Mouse handlers select through
 * ISelectionService, open a shared tooltip after a delay, open the icon on double-click and drag
 * the selection out as temp files. Non-exportable icons show the paid prompt instead of being
 * opened or dragged.
 */
using Velvotro.Core.Extensions;
using Velvotro.Icons.Common.Model;
using Lunacy.Base;
using Lunacy.Logging;
using Elrevo.ViewModels;
using Elrevo.Services;
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Linq;
using System.Threading.Tasks;

namespace Elrevo.Views
{
    public class IconControl : Control
    {
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register(
            "ImageSource",
            typeof(ImageSource),
            typeof(IconControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// OnRender reads the view model's IsSelected, not this property.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
            "IsSelected",
            typeof(bool),
            typeof(IconControl),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        public ImageSource ImageSource
        {
            get => (ImageSource) GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }

        public bool IsSelected
        {
            get => (bool) GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        /// <summary>
        /// Filled from the application resources by GetPaidIndicator on first use;
        /// PaidIndicatorSize is set at the same time.
        /// </summary>
        public static ImageSource PaidIndicator { get; set; }
        public static Size PaidIndicatorSize { get; set; }
        /// <summary>
        /// Used as both the measure and the arrange result whatever space the parent offers; its
        /// default Size is 0x0, so it must be set before layout.
        /// </summary>
        public static Size GridSize { get; set; }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            return GridSize;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            return GridSize;
        }

        /// <summary>
        /// Hover-border pen, rebuilt and frozen only when BorderBrush changes.
        /// </summary>
        private Pen _pen;

        protected override void OnRender(DrawingContext drawingContext)
        {
            var imageSource = ImageSource;
            // With no image, nothing is drawn, not even the selection fill or the hover border.
            if (imageSource == null) return;
            // A hard cast: a DataContext that is not an IconViewModel throws here.
            var vm = (IconViewModel) DataContext;
            if (vm.IsSelected)
                drawingContext.DrawRectangle(Background, null, new Rect(RenderSize));
            // The longer side is scaled to vm.Size and the aspect ratio kept: a 200x100 image at
            // Size 48 draws as 48x24, and a square image as 48x48.
            var pixelSize = vm.Size;
            var width = imageSource.Width;
            var height = imageSource.Height;
            if (width > height)
            {
                //ресайз по ширине
                height = pixelSize * height / width;
                width = pixelSize;
            }
            else
            {
                width = pixelSize * width / height;
                height = pixelSize;
            }

            //центрирование на сетке
            var x = (RenderSize.Width - width) / 2;
            // With a 64x64 cell and a 48x24 image, x = 8 and y = 20.
            var y = (RenderSize.Height - height) / 2;
            drawingContext.DrawImage(imageSource, new Rect(x, y, width, height));

            if (!vm.IsExportable)
            {
                imageSource = GetPaidIndicator();
                width = PaidIndicatorSize.Width;
                height = PaidIndicatorSize.Height;
                // The badge keeps its resource's natural size and sits 1 unit in from the
                // bottom-right corner.
                x = RenderSize.Width - width - 1;
                y = RenderSize.Height - height - 1;
                drawingContext.DrawImage(imageSource, new Rect(x, y, width, height));
            }
            
            if (!vm.IsSelected && IsMouseOver)
            {
                // The half-unit inset centres the 1-unit stroke inside the cell, spanning 0.5 to
                // 63.5 in a 64-wide cell.
                var rect = new Rect(new Point(0.5, 0.5), new Point(RenderSize.Width - 0.5, RenderSize.Height - 0.5));
                if (_pen == null || _pen.Brush != BorderBrush)
                {
                    _pen = new Pen(BorderBrush, 1d);
                    _pen.Freeze();
                }
                drawingContext.DrawRectangle(null, _pen, rect);
            }
            base.OnRender(drawingContext);
        }

        protected override async void OnMouseEnter(MouseEventArgs e)
        {
            if (IconsList.IconsTooltip != null)
                IconsList.IconsTooltip.IsOpen = false;
            InvalidateVisual();
            base.OnMouseEnter(e);
            await Task.Delay(200); // that's because it's just too annoying
            // After the 200 ms wait the pointer or the data may have changed, so both are checked
            // again; the one shared tooltip is then re-pointed at this control.
            if (IsMouseOver && IconsList.IconsTooltip != null && this.DataContext is IconViewModel ivm &&
                !string.IsNullOrWhiteSpace(ivm.Icon.Name))
            {
                IconsList.IconsTooltip.DataContext = this.DataContext;
                IconsList.IconsTooltip.PlacementTarget = this;
                IconsList.IconsTooltip.IsOpen = true;
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            if (IconsList.IconsTooltip != null)
                IconsList.IconsTooltip.IsOpen = false;
            InvalidateVisual();
            base.OnMouseLeave(e);
        }

        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            // Every tested point reports this control as hit, so the transparent parts of the cell
            // still receive the mouse.
            return new PointHitTestResult(this, hitTestParameters.HitPoint);
        }

        public static ImageSource GetPaidIndicator()
        {
            if (PaidIndicator != null)
                return PaidIndicator;
            // The "PaidIndicatorImage" resource must be present, since its Width and Height are
            // read at once.
            PaidIndicator = (ImageSource) Application.Current.Resources["PaidIndicatorImage"];
            PaidIndicatorSize = new Size(PaidIndicator.Width, PaidIndicator.Height);
            return PaidIndicator;
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            try
            {
                var vm = DataContext as IconViewModel;
                if (vm == null)
                    return;
                if (!vm.IsExportable)
                {
                    vm.ShowPaidFUE();
                    return;
                }

                // A double-click opens the exported temp file with the shell's default handler;
                // any failure is only logged.
                if (e.ClickCount == 2)
                {
                    Process.Start(new ProcessStartInfo(vm.ExportToTempFile()) { UseShellExecute = true });
                }
            }
            catch (Exception exception)
            {
                Logger.Log(exception);
            }
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            if (!(DataContext is IconViewModel vm)) return;
            // A left release passes false to SelectIcon, and a right press passes true.
            IoC.Get<ISelectionService>().SelectIcon(vm, false);
        }

        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseRightButtonDown(e);
            if (!(DataContext is IconViewModel vm)) return;
            IoC.Get<ISelectionService>().SelectIcon(vm, true);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Any move with the left button held starts a drag; DoDragDrop blocks until the drop
            // ends.
            if (e.LeftButton != MouseButtonState.Pressed || DataContext is not IconViewModel vm) return;
            if (!vm.IsExportable)
            {
                vm.ShowPaidFUE();
                return;
            }

            var mainWindow = Application.Current.MainWindow;
            // For the length of the drag, leaving the window near an edge hides it; finally
            // detaches the handler and shows the window again, even after a failure.
            mainWindow.PreviewDragLeave += WindowOnPreviewDragLeave;
            try
            {
                // Dragging an unselected icon selects it first, and then the whole selection is
                // dragged.
                if (!vm.IsSelected)
                    IoC.Get<ISelectionService>().SelectIcon(vm, true);

                var selectedIcons = IoC.Get<ISelectionService>().SelectedItems.ToArray();

                var strings = new StringCollection();
                foreach (var icon in selectedIcons)
                    strings.Add(icon.ExportToTempFile());
                
                var dataObject = new DataObject();
                dataObject.SetFileDropList(strings);
                // Each selected icon is exported to a temp file for the file-drop list, and the
                // view models travel as well under a custom format for in-app targets that read
                // it.
                dataObject.SetData("icons8svg", selectedIcons);
                DragDrop.DoDragDrop(this, dataObject, DragDropEffects.Move);
            }
            catch (Exception exception)
            {
                Logger.Log(exception);
            }
            finally
            {
                mainWindow.PreviewDragLeave -= WindowOnPreviewDragLeave;
                if (!mainWindow.IsVisible)
                    mainWindow.Show();
            }
        }

        private void WindowOnPreviewDragLeave(object sender, DragEventArgs e)
        {
            var window = Application.Current.MainWindow;
            var mousePosition = e.GetPosition(window);
            var source = PresentationSource.FromVisual(window);
            // With no composition target there is no device transform to use, so the window is
            // left as it is.
            if (source?.CompositionTarget == null) return;
            var matrix = source.CompositionTarget.TransformToDevice;

            // A drag leaving within 15 units of the left or top edge, or past the right or bottom
            // limit, hides the main window and uncovers what lies behind it.
            if ((mousePosition.X < 15) ||
                (mousePosition.Y < 15) ||
                (mousePosition.X / matrix.M11 > window.Width - 15) ||
                (mousePosition.Y / matrix.M11 / matrix.M11 > window.Height - 15))
            {
                window.Hide();
            }
        }

        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            // Scrolling closes the shared tooltip so it does not stay on a cell that has moved
            // away.
            base.OnPreviewMouseWheel(e);
            if (IconsList.IconsTooltip != null)
                IconsList.IconsTooltip.IsOpen = false;
        }
    }
}
