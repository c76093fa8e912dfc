/*
 * Runs any TryParse-style method and falls back to a default on failure; for example,
 * TryParse("x", int.TryParse, 7) returns 7.
 */
namespace Torritix.QuickConnect.ServiceModel.Internal
{
    internal static class ConfigurationUtils
    {
        public delegate bool TryParseHandler<T>(string value, out T result);

        public static T TryParse<T>(string value, TryParseHandler<T> handler, T defaultValue)
            where T : struct
        {
            T result;
            if (handler(value, out result)) return result;
            return defaultValue;
        }
    }
}
