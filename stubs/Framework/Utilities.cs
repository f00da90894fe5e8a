// Stand-in for the SupportAssist client framework: date, task, parsing and device-model
// helpers, the warranty server keys and the key-code converter.

namespace Torritix.SupportAssist.Client.Utilities
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Seconds since 1970-01-01 UTC.
        /// </summary>
        public static long ToUnixTimeStamp(this DateTime dateTime) => new DateTimeOffset(dateTime).ToUnixTimeSeconds();

        /// <summary>
        /// The local time of a Unix time stamp in seconds.
        /// </summary>
        public static DateTime ConvertToSystemDateTimeFromUnixTimeStamp(this long unixTimeStamp) =>
            DateTimeOffset.FromUnixTimeSeconds(unixTimeStamp).LocalDateTime;
    }

    public static class TaskExtensions
    {
        public static T GetAsyncResult<T>(this Task<T> task) => task.ConfigureAwait(false).GetAwaiter().GetResult();
    }

    public static class HandlerUtilities
    {
        private static readonly string[] _consumerFamilies = { "Lumen", "Nova", "Orbit" };
        private static readonly string[] _commercialFamilies = { "Bastion", "Meridian", "Keystone" };

        /// <summary>
        /// True when the model names a consumer product family.
        /// </summary>
        public static bool IsConsumerLob(string deviceModel) => IsOfFamily(deviceModel, _consumerFamilies);

        /// <summary>
        /// True when the model names a commercial product family.
        /// </summary>
        public static bool IsCommercailLob(string deviceModel) => IsOfFamily(deviceModel, _commercialFamilies);

        public static TimeSpan CalculateEndDays(DateTime endDate, DateTime startDate) => endDate - startDate;

        private static bool IsOfFamily(string deviceModel, string[] families) =>
            !string.IsNullOrEmpty(deviceModel) && families.Any(family => deviceModel.Contains(family, StringComparison.OrdinalIgnoreCase));
    }

    public static class ExtensionUtility
    {
        public static bool GetBoolValueFromString(string value, bool defaultValue) =>
            bool.TryParse(value, out bool result) ? result : defaultValue;
    }

    public static class EnumUtility<T> where T : struct, Enum
    {
        /// <summary>
        /// Parses a member name, ignoring case; an unknown or empty name gives the first member.
        /// </summary>
        public static T Parse(string value) =>
            Enum.TryParse(value, true, out T result) && Enum.IsDefined(result) ? result : Enum.GetValues<T>()[0];
    }

    /// <summary>
    /// The keys of the warranty server for each environment.
    /// </summary>
    public class TorritixServerAccessProvider
    {
        public static TorritixServerAccessProvider Instance { get; } = new();

        public static string AccessProviderKey => "sa-client-access-provider-7f3c";

        public string SITWarrantyEApiKey => "sit-eapi-4b1d9e";
        public string UATWarrantyEApiKey => "uat-eapi-82c0f5";
        public string PRODWarrantyEApiKey => "prod-eapi-d61a37";
        public string SITWarrantyAccessCard => "sit-card-0e7f42";
        public string UATWarrantyAccessCard => "uat-card-9a35cb";
        public string PRODWarrantyAccessCard => "prod-card-5c28e1";
    }
}

namespace Torritix.SupportAssist.Client.Utilities.KeyCodeConverters
{
    public interface IKeyCodeConverter
    {
    }

    public class KeyCodeConverter : IKeyCodeConverter
    {
    }
}
