/*
 * Asks for Content to be shown as the dialog; a null Content closes it.
 */
namespace NewElrevo.ViewModels;

public record struct DialogMessage(IDialog? Content);
