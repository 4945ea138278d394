/*
 * Holds a fixed timestamp in Unix form and a lookup that maps a client code to its client id
 * string.
 */
using System;
using Act.SDK.Mapping.Extensions;

namespace Act.SDK.Mapping
{
    public static class ApiReleaseDate
    {
        public static readonly long APIReleaseDate = new DateTime(2000,02,07).UnixTimeFromDateTime();
        private static readonly string companionClientId = "YOUR_COMPANION_CLIENT_ID";
        private static readonly string outlookClientId = "YOUR_OUTLOOK_CLIENT_ID";
        private static readonly string nexusClientId = "YOUR_NEXUS_CLIENT_ID";

        /// <summary>
        /// Matching is exact and case-sensitive, so null (the default), an empty string or an
        /// unlisted code such as "outlk" all return the COMPANION id.
        /// </summary>
        public static string ClientId(string client = null)
        {
            switch (client)
            {
                case "COMPANION":
                    return companionClientId;
                case "OUTLK":
                    return outlookClientId;
                case "NEXUS":
                    return nexusClientId;
                default:
                    return companionClientId;
            }
        }
    }
}
