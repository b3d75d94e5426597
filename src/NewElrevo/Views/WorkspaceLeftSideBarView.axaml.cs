/*
 * Builds a user control whose content comes from its XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace NewElrevo.Views;

public partial class WorkspaceLeftSideBarView : UserControl
{
	public WorkspaceLeftSideBarView()
	{
		// Without this call, the control would have no content.
		AvaloniaXamlLoader.Load(this);
	}
}
