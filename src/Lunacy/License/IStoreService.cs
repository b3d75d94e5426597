namespace Lunacy.License;

/// <summary>
/// The app store the program was installed from, when it sells through one.
/// </summary>
public interface IStoreService
{
    /// <summary>
    /// Raised when a store purchase needs a signed-in account.
    /// </summary>
    event EventHandler NeedToShowLogin;

    void Initialize(IntPtr mainWindowHandle);
}

/// <summary>
/// No store: nothing is sold through it and it never asks for a sign-in.
/// </summary>
public class DummyStoreService : IStoreService
{
    public event EventHandler? NeedToShowLogin;

    public void Initialize(IntPtr mainWindowHandle)
    {
    }
}
