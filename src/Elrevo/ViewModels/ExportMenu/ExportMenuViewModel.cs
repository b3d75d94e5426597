/*
 * Keeps the export menu title in step with the current export settings. After Init registers for
 * ExportChangedMessage, each message rebuilds Title from the upper-cased format name and a short
 * size summary. Dispose removes that registration. Title reads "SVG 50" until the first message
 * arrives.
 */
using Velvotro.Core;
using Lunacy.Base;
using Lunacy.Logging;
using Lunacy.Mvvm;
using Elrevo.Messages;
using Elrevo.Messages.FUE;
using Velvotro.Core.Interfaces;
using System;
using System.Linq;
using Velvotro.Core.Enums;

namespace Elrevo.ViewModels.ExportMenu;

public class ExportMenuViewModel : ViewModelBase
{
    private string _title = "SVG 50";

    public void Init()
    {
        Messenger.Default.Register<ExportChangedMessage>(this, ExportChanged);
    }

    public void Dispose()
    {
        Messenger.Default.Unregister<ExportChangedMessage>(this, ExportChanged);
    }

    private void ExportChanged(ExportChangedMessage message)
    {
        var sizes = message.Sizes.Select(s => s.Size).ToArray();

        string sizesJoin;
        // A single size is shown alone, with an x suffix when it is 8 or less: 4 gives "4x" and 50
        // gives "50". Two sizes are listed. Three or more show only the smallest and largest, so
        // 16, 32, 64 gives "16˽64".
        switch (message.Sizes.Length)
        {
            case 1:
                sizesJoin = sizes[0] <= 8 ? sizes[0] + "x" : sizes[0] + "";
                break;

            case 2:
                sizesJoin = $"{sizes[0]}, {sizes[1]}";
                break;

            default:
                sizesJoin = $"{sizes.Min()}˽{sizes.Max()}";
                break;
        }

        Title = message.Format.ToString().ToUpper() + " " + sizesJoin;
    }

    public string Title
    {
        get => _title;
        private set
        {
            _title = value;
            RaisePropertyChanged(nameof(Title));
        }
    }
}
