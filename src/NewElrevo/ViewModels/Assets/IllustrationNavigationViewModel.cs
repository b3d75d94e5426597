/*
 * Keeps the illustration browser's style, category and search in step with the loader creator, and
 * sets the header text shown above the results. Navigation messages and the default selection both
 * change these three values, call Apply once, and then announce SelectedStyle and
 * SelectedCategory.
 */
using Lunacy.ViewModels;
using System.Linq;
using System.Threading.Tasks;
using Lunacy.Mvvm;
using NewElrevo.AssistTools;

namespace NewElrevo.ViewModels.Assets;

public class IllustrationNavigationViewModel : IllustrationNavigationBaseViewModel
{
    public string Header { get; private set; }

    public IllustrationNavigationViewModel()
    {
        // Paired with the unregister in CleanUp.
        Messenger.Default.Register<IllustrationsNavigationMessage>(this, OnIllustrationsNavigationMessage);
    }

    private void OnIllustrationsNavigationMessage(IllustrationsNavigationMessage obj)
    {
        // A title with no match keeps the current selection, so a message can change only the
        // search text.
        var style = Styles.FirstOrDefault(p => p.Title == obj.StyleTitle) ?? SelectedStyle;
        var category = Categories.FirstOrDefault(p => p.Title == obj.CategoryTitle) ?? SelectedCategory;

        LoaderCreator.ChangeStyle(style);
        LoaderCreator.ChangeCategory(category);
        LoaderCreator.ChangeSearchText(obj.SearchText);
        LoaderCreator.Apply();
        
        RaisePropertyChanged(nameof(SelectedStyle), nameof(SelectedCategory));
    }

    public override void CleanUp()
    {
        base.CleanUp();
        Messenger.Default.Unregister<IllustrationsNavigationMessage>(this, OnIllustrationsNavigationMessage);
    }

    protected override Task<bool> OnInit()
    {
        return LoaderCreator.Initialize().WithLoadingToast("Initialization...");
    }

    protected override void SelectByDefault()
    {
        // Both are null when their lists are empty.
        var style = Styles.FirstOrDefault();
        var category = Categories.FirstOrDefault();

        LoaderCreator.ChangeStyle(style);
        LoaderCreator.ChangeCategory(category);

        LoaderCreator.ChangeSearchText(null);
        LoaderCreator.Apply();

        RaisePropertyChanged(nameof(SelectedStyle), nameof(SelectedCategory));
    }

    protected override async Task OnLoaderCreated(ILoader loader, bool searchEnable)
    {
        if (searchEnable && loader is IllustrationsLoader illustrationsLoader)
        {
            // Waits for the total search count before choosing the header.
            var searchCount = await illustrationsLoader.FetchCountAllTask;
            // For example, 12 results for "cat" give "12 'cat' illustrations found". A count of
            // zero falls back to the category title, which is null when there is no category.
            Header = searchCount > 0 ? $"{searchCount} '{LoaderCreator.SearchText}' illustrations found" : LoaderCreator.CategoryViewModel?.Title;
        }
        else
        {
            Header = LoaderCreator.CategoryViewModel?.Title;
        }
        // The Header setter raises nothing itself, so the change is announced here.
        RaisePropertyChanged(nameof(Header));
    }
}
