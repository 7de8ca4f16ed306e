/*
 * Stand-in for the localization library (I2.Loc): the game's current language code, which the
 * host sets.
 */
namespace I2.Loc
{
    public static class LocalizationManager
    {
        public static string CurrentLanguageCode = "en";
    }
}
