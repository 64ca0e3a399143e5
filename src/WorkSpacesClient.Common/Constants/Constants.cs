namespace WorkSpacesClient.Common.Constants
{
    public static class Constants
    {
        public static class HighlanderConstants
        {
            /// <summary>The WSP SDK's configuration file, shipped beside the client.</summary>
            public const string HighlanderConfigIniFile = "wsp.ini";
        }
    }
}
