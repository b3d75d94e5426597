/*
 * Empty marker messages; the type alone names which login view to show.
 */
namespace Velvotro.Messages
{
    public class NeedToShowLogin
    {
    }

    public class NeedToShowRegister
    {
    }

    public class NeedToShowAuthentification
    {
    }

    public class NeedToShowAccount
    {
    }
}
