namespace Lunacy.Base;

/// <summary>
/// Carries only a message, with no inner exception.
/// </summary>
public class IoCException(string message) : Exception(message);
