using System;

namespace Telnorex.Commons
{
    /// <summary>
    /// Addresses of the remote services. The base address comes from the TELNOREX_SERVER
    /// environment variable, read at each use, and every endpoint is built from it.
    /// </summary>
    public class Enviroment
    {
        private const string ServerUriVariable = "TELNOREX_SERVER";
        private const string DefaultServerUri = "http://127.0.0.1:5080/";

        /// <summary>
        /// Base address of the building API, the weather service and the backoffice, ending with '/'.
        /// </summary>
        public static string ServerUri
        {
            get
            {
                var uri = Environment.GetEnvironmentVariable(ServerUriVariable);
                return string.IsNullOrEmpty(uri) ? DefaultServerUri : uri;
            }
        }

        /// <summary>
        /// The environment the app talks to, built from the current ServerUri.
        /// </summary>
        public static Enviroment Debug => new Enviroment(ServerUri);

        public Enviroment(string serverUri)
        {
            LoginTokenUrl = $"{serverUri}oauth/token?grant_type=client_credentials&client_id=";
            ClientId = "telnorex-tablet";
            ClientSecret = "local-secret";
            Endpoints = new EnviromentEndpoints(serverUri);
        }

        /// <summary>
        /// Ends with the client id parameter, since the id is appended directly after it.
        /// </summary>
        public string LoginTokenUrl { get; }

        public string ClientId { get; }

        public string ClientSecret { get; }

        public EnviromentEndpoints Endpoints { get; }
    }

    /// <summary>
    /// Endpoint addresses of the building API.
    /// </summary>
    public class EnviromentEndpoints
    {
        public EnviromentEndpoints(string serverUri)
        {
            Login = $"{serverUri}api/login/";
            BuildingConsumption = $"{serverUri}api/building/consumption";
            Advices = $"{serverUri}api/v1/admin/advices";
            Savings = $"{serverUri}api/v1/data/instantaneous/savings";
            Instants = $"{serverUri}api/instants/";
            Sources = $"{serverUri}api/v1/admin/data/sources";
            Aggregations = $"{serverUri}api/aggregations/";
            Animations = $"{serverUri}api/v1/admin/animations";
            Feedbacks = $"{serverUri}api/v1/admin/feedbacks";
            Feedback = $"{serverUri}api/v1/admin/feedbacks";
        }

        /// <summary>
        /// Followed by the API client id.
        /// </summary>
        public string Login { get; }

        public string BuildingConsumption { get; }

        public string Advices { get; }

        public string Savings { get; }

        /// <summary>
        /// Followed by the object id and the instant type ("all" or a type name).
        /// </summary>
        public string Instants { get; }

        public string Sources { get; }

        /// <summary>
        /// Followed either by "{source}/{yearDonut|monthDonut|weekDonut}/{period}" or by
        /// "&amp;aggregation_source=…" pairs.
        /// </summary>
        public string Aggregations { get; }

        public string Animations { get; }

        public string Feedbacks { get; }

        public string Feedback { get; }
    }
}
