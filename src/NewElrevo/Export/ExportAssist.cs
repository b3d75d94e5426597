/*
 * Helpers shared by exporters. They write a stream to a file and pick a file path that avoids
 * clashing with existing files. They fetch an item's name and content while keeping most fetch
 * errors from escaping. They also copy an item's file generator into the export settings and take
 * a purchase before a licensed element is exported.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Lunacy.Base;
using Lunacy.Logging;
using Lunacy.ViewModels;
using NewElrevo.Export;
using NewElrevo.ViewModels.Assets;

namespace NewElrevo.Export;

public static class ExportAssist
{
    public static async Task SaveToFile(Stream sourceStream, string fileName)
    {
        // FileMode.Create overwrites an existing file, and FileShare.None keeps others from
        // opening it until the copy ends. The final argument enables asynchronous I/O for
        // CopyToAsync.
        await using var fileStream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None, 4096, true);
        await sourceStream.CopyToAsync(fileStream);
    }

    /// <summary>
    /// The extension is appended as given, so the caller supplies its dot. With uniqueName false,
    /// the first path is returned even if that file exists.
    /// </summary>
    public static string GetFileName(string folder, string fileName, string fileExtension, bool uniqueName = true)
    {
        var validName = FixInvalidFileNameChars(fileName);

        var file = Path.Combine(folder, validName + fileExtension);
        if (!uniqueName)
            return file;
        var counter = 1;

        // For example, with folder "out", name "a/b" and ".png", if "a b.png" and "a b_1.png"
        // already exist, the result is "a b_2.png". The existence check and the later write are
        // separate steps.
        while (File.Exists(file))
        {
            file = Path.Combine(folder, $"{validName}_{counter}{fileExtension}");
            counter++;
        }

        return file;
    }
    
    /// <summary>
    /// Every character the platform rejects in file names becomes replaceTo. Null, empty or
    /// whitespace-only text comes back unchanged, as does the original string when nothing was
    /// replaced.
    /// </summary>
    private static string FixInvalidFileNameChars(string text, char replaceTo = ' ')
    {
        var stringBuilder = new StringBuilder(text);
        if (string.IsNullOrWhiteSpace(text))
            return text;

        var invalidPathDetected = false;
        var invalidFileNameChars = Path.GetInvalidFileNameChars();

        foreach (var invalidFileNameChar in invalidFileNameChars)
        {
            if (text.Contains(invalidFileNameChar))
            {
                stringBuilder.Replace(invalidFileNameChar, replaceTo);
                invalidPathDetected = true;
            }
        }

        if (invalidPathDetected)
            return stringBuilder.ToString();

        return text;
    }

    /// <summary>
    /// The name is read before the fetch, so it is present even when the content is not. Refusals
    /// are rethrown. Any other failure leaves the content slot null: a 404 is logged plainly, an
    /// HTTP error with no status or 200 is silent, and other errors are logged as errors.
    /// </summary>
    public static async Task<(IExportData exportData, string Name, object ExportData)> GetNameSourceTuple(this IExportData exportData, IExportInfo exportInfo, CancellationToken token)
    {
        var name = exportData.GetName();
        try
        {
            var data = await exportData.GetContent(exportInfo, token);
            return (exportData, name, data);
        }
        catch (ExportRefusedException)
        {
            throw;
        }
        catch (HttpRequestException ex)when(ex.StatusCode == HttpStatusCode.NotFound)
        {
            Logger.Log("Get export data: " + ex.Message);
        }
        catch (HttpRequestException ex)when(ex.StatusCode is null or HttpStatusCode.OK)
        {
        }
        catch (HttpRequestException ex)
        {
            Logger.Log("Get export data: " + ex.Message, LogStatus.Error);
        }
        catch(Exception ex)
        {
            Logger.Log(ex);
        }

        return (exportData, name, null);
    }
    
    /// <summary>
    /// Only items that carry their own generator change the settings; any other item leaves
    /// FileExportGenerator as it was.
    /// </summary>
    public static void TryUpdate(this IExportInfo exportInfo,  IExportData exportData)
    {
        if (exportData is not IExportDataWithInfo info) return;
        exportInfo.FileExportGenerator = info.FileExportGenerator;
    }
    
    /// <summary>
    /// Demo exports and items without a license model are returned as they are. Otherwise a
    /// purchase is taken with the format (the extension without its dot, e.g. ".svg" gives "svg")
    /// and the size as "WxH", e.g. "64x64".
    /// </summary>
    public static async Task<IExportData> TakePurchase(this IExportData exportData, IExportInfo exportInfo)
    {
        if (exportData is not IExportDataWithModel<ILicenseElement> dataModel || exportInfo.Mode == ExportMode.Demo)
            return exportData;

        var mode = exportInfo.Mode;
        var selector = IoC.Get<IWorkspaceSelector>().DetailViewModel;
        var format = exportInfo.FileExportGenerator.FileExtension[1..];
        var size = $"{exportInfo.Size.Width}x{exportInfo.Size.Height}";
        await selector?.TakePurchase(dataModel.Model, format, size)!;
        
        // The purchase is seen as having happened only if it changed exportInfo.Mode. In that case
        // the selected asset's page rebuilds the item so the export uses its purchased form.
        if (mode != exportInfo.Mode)
        {
            // When IsElementPurchasedOrFree returns null, the model's own IsPurchased flag
            // decides.
            if ((selector.IsElementPurchasedOrFree(dataModel.Model) ?? dataModel.Model.IsPurchased) &&
                IoC.Get<WorkspaceViewModel>().SelectedAsset.Page.CreateExportData(dataModel.Model) is { } data)
                exportData = data;
        }

        return exportData;
    }
}
