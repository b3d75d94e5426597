/*
 * Holds one shared instance of each application command as static read-only properties, created
 * when the class is first used. Views and other code therefore bind to and invoke the same object,
 * so any state a command keeps between its CanExecute and Execute calls is shared across the whole
 * application.
 */
using Lunacy.Input;

namespace NewElrevo.Commands
{
    public static class Commands
    {
        public static IOpCommand PopupOpen { get; } = new PopupOpenCommand();
        public static IOpCommand DialogOpen { get; } = new DialogOpenCommand();
        public static IOpCommand OpenUrl { get; } = new OpenUrlCommand();
        public static IOpCommand CreateIconsCollections { get; } = new CreateIconsCollectionsCommand();
        public static IOpCommand OpenIconPlatform { get; } = new OpenIconPlatformCommand();
        public static IOpCommand OpenIllustrationStyle { get; } = new OpenIllustrationStyleCommand();
        public static IOpCommand Rename { get; } = new RenameCommand();
        public static IOpCommand Delete { get; } = new DeleteCommand();
        /// <summary>
        /// Find, Copy and SelectAll are typed by their concrete classes rather than IOpCommand, so
        /// callers can reach members beyond the interface, such as FindCommand.IsFocused or
        /// CopyCommand's GetExportData and CanExport.
        /// </summary>
        public static FindCommand Find { get; } = new FindCommand();
        public static CopyCommand Copy { get; } = new CopyCommand();
        public static IOpCommand Paste { get; } = new PasteCommand();
        public static SelectAllCommand SelectAll { get; } = new SelectAllCommand();
        public static IOpCommand Export { get; } = new ExportCommand();
        public static IOpCommand Import { get; } = new ImportCommand();
        public static IOpCommand Subscribe { get; } = new SubscribeCommand();
        public static IOpCommand RetryLoad { get; } = new RetryLoadCommand();
    }
}
