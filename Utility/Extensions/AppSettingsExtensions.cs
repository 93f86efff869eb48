using System.Configuration;

namespace Utility.Extensions
{
    public static class AppSettingsExtensions
    {
        /// <summary>
        /// The largest excess, in percent, that still accepts a box.
        /// </summary>
        public static int GetPorcExcesso()
        {
            return int.Parse(ConfigurationManager.AppSettings["PorcExcesso"]);
        }
    }
}
