/*
 * Holds one group of icon view models for an icons list. Its name and sub-name drive the display
 * flags: the arrow shows only when both are non-blank, and the group is empty when neither is.
 */
using Velvotro.Virtualizing;
using Lunacy.Mvvm;

namespace Elrevo.ViewModels;

public class GroupViewModel : ViewModelBase
{
	public ObservableRangeCollection<IconViewModel> Icons { get; } = new ObservableRangeCollection<IconViewModel>();

	public string Name { get; }

	public string SubName { get; }

	public int Order { get; }

	public bool IsNameSet => !string.IsNullOrWhiteSpace(Name);

	public bool IsSubNameSet => !string.IsNullOrWhiteSpace(SubName);

	public bool IsEmpty => !IsNameSet && !IsSubNameSet;

	public bool ShowArrow => IsNameSet && IsSubNameSet;

	public IconsListViewModel Ancestor { get; }

	public GroupViewModel(string name, string subName, int order, IconsListViewModel ancestor)
	{
		Name = name;
		SubName = subName;
		Order = order;
		Ancestor = ancestor;
	}
}
