/*
 * Immutable record holding one news item, its button target and its expiry time.
 */
using System;

namespace Elrevo.ViewModels.FUE
{
    public record NewsData(Guid Id, string Header, string Message, string ButtonText, string ButtonUrl, DateTime ExpireDate);
}
