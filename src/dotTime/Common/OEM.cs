using System;
using System.Configuration;

namespace dotTime.Common
{
    public enum OEMApplicationID
    {
        TimeSummit,
        TimeSummitEnterprise
    }

    /// <summary>
    /// The edition this program is, from the OEMApplicationID setting of App.config.
    /// </summary>
    public static class OEM
    {
        public static OEMApplicationID ApplicationID => (OEMApplicationID)Enum.Parse(typeof(OEMApplicationID), ConfigurationManager.AppSettings["OEMApplicationID"] ?? "TimeSummit");
    }

    public static class StringManipulation
    {
        /// <summary>
        /// The last characters of the text, the whole text when it is shorter.
        /// </summary>
        public static string Right(string text, int length)
        {
            return text.Length <= length ? text : text.Substring(text.Length - length);
        }
    }
}
