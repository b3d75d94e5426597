/*
 * Holds display price strings for monthly icon, photo and illustration subscriptions as constants.
 */
namespace NewElrevo
{
    public class Prices
    {
        public const string IconsMonthlySubscriptionPrice = "$15";
        public const string PhotosMonthlySubscriptionPrice = "$9";
        public const string IllustrationsMonthlySubscriptionPrice = "$15";
    }
}
