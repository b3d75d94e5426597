/*
 * Declares a parameterless delegate that returns nothing and carries no data.
 */
namespace Velvotro.Controls
{
    public delegate void NeedToSeePricingHandler();
}
