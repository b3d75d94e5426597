/*
 * Wraps one export format for the format list: the display name is the upper-case enum name, and
 * the command posts a FormatChangedMessage, which ExportViewModel.FormatChanged handles to switch
 * the selection.
 */
using System;
using GalaSoft.MvvmLight.Command;
using Velvotro.Core;
using Velvotro.Core.Enums;
using Velvotro.Messages;
using Velvotro.ViewModels.ExportMenu.Base;

namespace Velvotro.ViewModels.ExportMenu
{
    public class FormatItemViewModel : ExportViewModelBase
    {
        public FormatType Format { get; }
        public System.Windows.Input.ICommand FormatChangedCommand { get; }

        public FormatItemViewModel(FormatType format)
        {
            Format = format;
            Name = Format.ToString().ToUpper();

            FormatChangedCommand = new RelayCommand<object>(FormatChanged);
        }

        public void FormatChanged(object parameter)
        {
            AppCore.Post.Send(new FormatChangedMessage(Format));
        }
    }
}
