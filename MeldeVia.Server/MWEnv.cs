/*
 * Plain data classes with public settable properties: MWEnvFile nests an MWauth carrying a url,
 * MWproduct holds route, name and version texts, and UPContainerSettingsAPI wraps a UPSettingsAPI.
 */
namespace MeldeVia.Server
{
    public class MWEnvFile
    {
        public MWauth auth { get; set; }
    }

    public class MWauth
    {
        public string url { get; set; }
    }

    public class MWproduct
    {
        public string route { get; set; }
        public string productname { get; set; }
        public string fileversion { get; set; }
        public string productversion { get; set; }
    }

    public class UPContainerSettingsAPI
    {
        public UPSettingsAPI settings { get; set; }
    }


}
