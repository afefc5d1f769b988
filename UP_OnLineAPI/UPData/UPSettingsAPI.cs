using MideNex;

namespace UPData
{
    /// <summary>
    /// The settings of the UP OnLine API (root "settings" of appsettings.json and the custom settings file).
    /// </summary>
    public class UPSettingsAPI
    {
        /// <summary>
        /// Returns or sets the K2_Server API service.
        /// </summary>
        public K2WebService K2_Server { get; set; }
        /// <summary>
        /// Returns or sets who may call each API.
        /// </summary>
        public UPRequests requests { get; set; }
    }

    public class UPRequests
    {
        public UPCompaniesAPI Companies { get; set; }
        public UPTasksAPI Tasks { get; set; }
        public UPRequestsAPI Requests { get; set; }
    }

    public class UPCompaniesAPI
    {
        public K2RequestAPICall get { get; set; }
    }

    public class UPTasksAPI
    {
        public K2RequestAPICall get { get; set; }
        public K2RequestAPICall post { get; set; }
    }

    public class UPRequestsAPI
    {
        public K2RequestAPICall servicestatus { get; set; }
        public K2RequestAPICall startservice { get; set; }
        public K2RequestAPICall stopservice { get; set; }
        public K2RequestAPICall pauseservice { get; set; }
        public K2RequestAPICall continueservice { get; set; }
        public K2RequestAPICall get { get; set; }
        public K2RequestAPICall log { get; set; }
        public K2RequestAPICall post { get; set; }
        public K2RequestAPICall retry { get; set; }
        public K2RequestAPICall delete { get; set; }
    }
}
