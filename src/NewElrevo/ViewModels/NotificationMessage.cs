/*
 * Carries the content MainViewModel places in its notification presenter.
 */
namespace NewElrevo.ViewModels;

public record struct NotificationMessage(object? Content);
