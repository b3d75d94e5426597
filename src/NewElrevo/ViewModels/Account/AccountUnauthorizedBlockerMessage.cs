/*
 * Empty message that asks the account dialog to open when no user is signed in.
 */
namespace NewElrevo.ViewModels.Account;

public record AccountUnauthorizedBlockerMessage();
