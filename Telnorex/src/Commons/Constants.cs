namespace Telnorex.Commons
{
    using System.Collections.Generic;
    using Connectivity.Plugin;

    /// <summary>
    /// Values shared by the whole app: the API identifiers, the tokens of the current session, the
    /// flags of the running downloads, and the names the server data is matched against.
    /// Addresses are not here: they come from Enviroment.
    /// </summary>
    public static class Constants
    {
        #region Api

        /// <summary>
        /// Appended to the login endpoint, and put in place of {client_id} in the instants URL.
        /// </summary>
        public const string ApiClientId = "resident-01";

        /// <summary>
        /// Appended to the instants endpoint, and put in place of {object_id}.
        /// </summary>
        public const string ApiObjectId = "housing-01";

        /// <summary>
        /// "Bearer …" token from the OAuth call, sent as the Authorization header.
        /// </summary>
        public static string AuthenticationToken { get; set; }

        /// <summary>
        /// Token from the login call, sent as the automation-token header. Null until a login
        /// succeeds, and set back to null when the credentials change.
        /// </summary>
        public static string LoginToken { get; set; }

        public static bool IsInternetConnected => CrossConnectivity.Current.IsConnected;

        #endregion

        #region Running services

        public static bool IsServiceRunning { get; set; }

        public static bool IsServiceInstantaneousRunning { get; set; }

        public static bool IsServiceAggregatedRunning { get; set; }

        public static bool IsServiceAggregatedDetailsRunning { get; set; }

        public static bool IsServiceAdvicesRunning { get; set; }

        #endregion

        #region Data

        /// <summary>
        /// Room names as the sensors report them, compared without case.
        /// </summary>
        public const string MainRoom = "livingroom";

        public const string CommonRoom = "common";

        public const string DefaultCity = "Strasbourg";

        /// <summary>
        /// Top of the bonus chart, in euros.
        /// </summary>
        public const int MaxPrime = 100;

        /// <summary>
        /// Icon of the title bar button that goes back instead of opening the menu.
        /// </summary>
        public const string ImageBackPath = "back_arrow.png";

        public const int MillisecondsDelayToRefreshHome = 1000;

        public const int MillisecondsDelayToRefreshState = 10000;

        /// <summary>
        /// Instant types stored in each table; the screens find them again by SensorId.
        /// </summary>
        public static readonly IEnumerable<string> ConsumptionInstantaneousTypes = new List<string>
        {
            "data_comparaisonanneeglissante", "data_comparaisonvoisinsannee",
            "data_consommation_plusforteconsommation_annee", "data_consommation_progressionfacile_annee",
            "data_comparaisonmoisglissant", "data_comparaisonvoisinsmois",
            "data_consommation_plusforteconsommation_mois", "data_consommation_progressionfacile_mois",
            "data_comparaisonsemaineglissante", "data_comparaisonvoisinssemaine",
            "data_consommation_plusforteconsommation_sem", "data_consommation_progressionfacile_sem"
        };

        public static readonly IEnumerable<string> BonusInstantaneousTypes = new List<string>
        {
            "data_economies_euros", "data_consommation_prochainpalier", "data_bonus_euros"
        };

        public static readonly IEnumerable<string> CarbonFootprintInstantaneousTypes = new List<string>
        {
            "data_economies_batiment_co2"
        };

        public static readonly IEnumerable<string> BuildingInstantaneousTypes = new List<string>
        {
            "building"
        };

        public static readonly IEnumerable<string> HousingInstantaneousTypes = new List<string>
        {
            "housing"
        };

        /// <summary>
        /// Building sources the household sources are compared with.
        /// </summary>
        public static readonly IEnumerable<string> ConsumptionNeighbourSources = new List<string>
        {
            "data_consommation_voisins_lighting", "data_consommation_voisins_common",
            "data_consommation_voisins_heating", "data_consommation_voisins_hotwater",
            "data_consommation_voisins_slots_livingroom", "data_consommation_voisins_slots_kitchen",
            "data_consommation_voisins_slots_others"
        };

        #endregion
    }
}
