using Microsoft.Extensions.Configuration;
using System;
using System.Globalization;

namespace RemitInboundAPI.Common.Helper
{
    public static class Utilities
    {
        /// <summary>
        /// Read a setting ("Section:Key") from appsettings.json in the running program's folder
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string ReadAppSettings(string key)
        {
            IConfiguration config = new ConfigurationBuilder()
                .SetBasePath(AppContext.BaseDirectory)
                .AddJsonFile("appsettings.json")
                .Build();
            return config[key];
        }

        /// <summary>
        /// Show amount with two decimal places
        /// </summary>
        /// <param name="amount"></param>
        /// <returns></returns>
        public static string ShowDecimal(string amount)
        {
            return FormatNumber(amount, "0.00");
        }

        /// <summary>
        /// Show exchange rate with more decimal places
        /// </summary>
        /// <param name="rate"></param>
        /// <returns></returns>
        public static string ShowDecimalRate(string rate)
        {
            return FormatNumber(rate, "0.000000");
        }

        private static string FormatNumber(string value, string format)
        {
            if (!decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal number))
                return value;
            return number.ToString(format, CultureInfo.InvariantCulture);
        }
    }
}
