/*
 * Static wrapper around the cross-platform settings store (CrossSettings.Current) that keeps
 * account details, last-download times, weather location and display choices as key/value pairs
 * that outlive the process. Each property pairs a key constant with a default: the getter calls
 * GetValueOrDefault, so a key that was never written returns that default instead of failing, and
 * the setter calls AddOrUpdateValue. The store is shared process-wide, so a value written anywhere
 * is seen by every later read, and no call order is needed. The one exception to plain
 * pass-through is the password, which is salted and hashed before it is stored.
 */
namespace Telnorex.Commons
{
    using System;
    using System.Security.Cryptography;
    using static Telnorex.Models.ApartmentTypes;
    using Plugin.Settings;
    using Plugin.Settings.Abstractions;
 
    /// <summary>
    /// This is the Settings static class that can be used in your Core solution or in any
    /// of your client applications. All settings are laid out the same exact way with getters
    /// and setters. 
    /// </summary>
    public static class Settings
    {

        /// <summary>
        /// The key strings are the names under which values are kept on the device; changing one
        /// makes earlier stored values unreachable, and the getter then returns the default.
        /// </summary>
        private const string AccountEmailKey = "accountEmail_key";
        private static readonly string AccountEmailDefault = string.Empty;

		/// <summary>
		/// Only a salted hash of the password is stored under this key (see HashPassword).
		/// </summary>
		private const string AccountPasswordKey = "accountPassword_key";
		/// <summary>
		/// An empty default means a fresh install reads back "" as the password, the same value the
		/// setter writes unhashed on logout.
		/// </summary>
		private static readonly string AccountPasswordDefault = string.Empty;

		private const string AccountNbParentKey = "accountNbParent_key";
		/// <summary>
		/// Both household counts read as zero until a value has been saved.
		/// </summary>
		private static readonly int AccountNbParentDefault = 0;

        private const string AccountNbChildKey = "accountNbChild_key";
        private static readonly int AccountNbChildDefault = 0;

        private const string AccountAnimationKey = "accountAnimation_key";
        private static readonly bool AccountAnimationDefault = true;

        private const string AccountEnergyKey = "accountEnergy_key";
        private static readonly double AccountEnergyDefault = 0.1466;

        private const string AccountUrbanKey = "accountUrban_key";
        private static readonly double AccountUrbanDefault = 0.0366;

        private const string AccountAppartmentTypeKey = "accountAppartmentType_key";
        /// <summary>
        /// The apartment type is stored as the enum member's name, so the default reads back as the
        /// string "T2", not as an integer or an ApartmentTypes value.
        /// </summary>
        private static readonly string AccountAppartmentTypeDefault = T2.ToString();

        private const string DateTimeDownloadAdvicesKey = "dateTimeDownloadAdvices_key";
        /// <summary>
        /// DateTime.MinValue is returned for each download time until one has been saved, so a
        /// caller can tell "never downloaded" from a real time.
        /// </summary>
        private static readonly DateTime DateTimeDownloadAdvicesDefault = DateTime.MinValue;

        /// <summary>
        /// The stored key says "Consumption" while the property says Aggregated; existing values
        /// live under this exact string, so renaming it would lose them.
        /// </summary>
        private const string DateTimeDownloadAggregatedKey = "dateTimeDownloadConsumption_key";
        private static readonly DateTime DateTimeDownloadAggregatedDefault = DateTime.MinValue;

        private const string DateTimeDownloadInstantaneousKey = "dateTimeDownloadInstantaneous_key";
        private static readonly DateTime DateTimeDownloadInstantaneousDefault = DateTime.MinValue;

        private const string AccountNotificationIntrusionLevelPreferenceKey = "accountIntrusionLevelPreference_key";
        private static readonly int AccountNotificationIntrusionLevelPreferenceDefault = 3;

        private const string IsAllDataDownloadedKey = "isAllDataDownloaded_key";
        private static readonly bool IsAllDataDownloadedDefault = false;

        private const string IsFirstDownloadAfterConnectionKey = "isFirstDownloadAfterConnection_key";
        /// <summary>
        /// Starts true, so the first read on a fresh install reports a first download until a
        /// caller sets it to false.
        /// </summary>
        private static readonly bool IsFirstDownloadAfterConnectionDefault = true;

        private const string DateTimeDownloadWeatherKey = "dateTimeDownloadWeather_key";
        private static readonly DateTime DateTimeDownloadWeatherDefault = DateTime.MinValue;

        /// <summary>
        /// The location name defaults to empty, while latitude and longitude default to fixed
        /// coordinates, so the coordinates always read as numbers even when no name has been saved.
        /// </summary>
        private const string WeatherLocationKey = "weatherLocation_key";
        private static readonly string WeatherLocationDefault = string.Empty;

        private const string WeatherLocationLatKey = "weatherLocationLat_key";
        private static readonly double WeatherLocationLatDefault = 48.5734053;

        private const string WeatherLocationLngKey = "weatherLocationLng_key";
        private static readonly double WeatherLocationLngDefault = 7.7521113;

        private const string NePlusAfficherConversionEuroKey = "nePlusAfficherConversionEuro_key";
        static bool NePlusAfficherConversionEuroDefault = false;

        /// <summary>
        /// Fetched from CrossSettings.Current on every access rather than cached, so each property
        /// goes through whatever instance the plugin currently exposes.
        /// </summary>
        private static ISettings AppSettings
        {
            get
            {
                return CrossSettings.Current;
            }
        }
        public static string AccountEmailSettings
        {
            get { return AppSettings.GetValueOrDefault(AccountEmailKey, AccountEmailDefault); }
            set { AppSettings.AddOrUpdateValue(AccountEmailKey, value); }
        }

		/// <summary>
		/// Because the setter hashes, the getter returns "" or a "salt:hash" string and never the
		/// password itself; the hash cannot be turned back into the password.
		/// </summary>
		public static string AccountPasswordSettings
		{
			get { return AppSettings.GetValueOrDefault(AccountPasswordKey, AccountPasswordDefault); }
			// An empty value is kept as it is, so logging out still clears the saved password.
			set { AppSettings.AddOrUpdateValue(AccountPasswordKey, string.IsNullOrEmpty(value) ? value : HashPassword(value)); }
		}

		/// <summary>
		/// PBKDF2 (SHA-256) with a random salt, as "salt:hash" in Base64; the password itself is
		/// never written to the settings store.
		/// </summary>
		private static string HashPassword(string password)
		{
			// A new 16-byte salt is drawn on each call, so saving the same password twice stores
			// two different strings; checking a password means splitting at ':' and re-deriving
			// with that salt and the same parameters.
			var salt = RandomNumberGenerator.GetBytes(16);
			// 100000 iterations of PBKDF2 with SHA-256 produce a 32-byte key; changing the count,
			// algorithm or length makes previously stored hashes unverifiable.
			var hash = Rfc2898DeriveBytes.Pbkdf2(password, salt, 100000, HashAlgorithmName.SHA256, 32);
			// Base64 of 16 bytes is 24 characters and of 32 bytes is 44, so the stored value is 24
			// + 1 + 44 = 69 characters; Base64 never contains ':', so the first colon always
			// separates salt from hash.
			return Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(hash);
		}

		/// <summary>
		/// The remaining properties all follow the same read-with-default, write-through pattern;
		/// only their keys, types and defaults differ.
		/// </summary>
		public static int AccountNbParentSettings
		{
			get { return AppSettings.GetValueOrDefault(AccountNbParentKey, AccountNbParentDefault); }
			set { AppSettings.AddOrUpdateValue(AccountNbParentKey, value); }
		}

        public static int AccountNbChildSettings
        {
            get { return AppSettings.GetValueOrDefault(AccountNbChildKey, AccountNbChildDefault); }
            set { AppSettings.AddOrUpdateValue(AccountNbChildKey, value); }
        }

        public static bool AccountAnimationSettings
        {
            get { return AppSettings.GetValueOrDefault(AccountAnimationKey, AccountAnimationDefault); }
            set { AppSettings.AddOrUpdateValue(AccountAnimationKey, value); }
        }

        public static double AccountEnergySettings
        {
            get { return AppSettings.GetValueOrDefault(AccountEnergyKey, AccountEnergyDefault); }
            set { AppSettings.AddOrUpdateValue(AccountEnergyKey, value); }
        }

        public static double AccountUrbanSettings
        {
            get { return AppSettings.GetValueOrDefault(AccountUrbanKey, AccountUrbanDefault); }
            set { AppSettings.AddOrUpdateValue(AccountUrbanKey, value); }
        }

        public static string AccountAppartmentTypeSettings
        {
            get { return AppSettings.GetValueOrDefault(AccountAppartmentTypeKey, AccountAppartmentTypeDefault); }
            set { AppSettings.AddOrUpdateValue(AccountAppartmentTypeKey, value); }
        }

        /// <summary>
        /// Each download time is typed DateTime and goes through the plugin's DateTime overloads,
        /// so its key must not also be read or written as another type.
        /// </summary>
        public static DateTime DateTimeDownloadAdvices
        {
            get { return AppSettings.GetValueOrDefault(DateTimeDownloadAdvicesKey, DateTimeDownloadAdvicesDefault); }
            set { AppSettings.AddOrUpdateValue(DateTimeDownloadAdvicesKey, value); }
        }

        public static DateTime DateTimeDownloadAggregated
        {
            get { return AppSettings.GetValueOrDefault(DateTimeDownloadAggregatedKey, DateTimeDownloadAggregatedDefault); }
            set { AppSettings.AddOrUpdateValue(DateTimeDownloadAggregatedKey, value); }
        }

        public static DateTime DateTimeDownloadInstantaneous
        {
            get { return AppSettings.GetValueOrDefault(DateTimeDownloadInstantaneousKey, DateTimeDownloadInstantaneousDefault); }
            set { AppSettings.AddOrUpdateValue(DateTimeDownloadInstantaneousKey, value); }
        }

        public static int AccountNotificationIntrusionLevelPreference
        {
            get { return AppSettings.GetValueOrDefault(AccountNotificationIntrusionLevelPreferenceKey, AccountNotificationIntrusionLevelPreferenceDefault); }
            set { AppSettings.AddOrUpdateValue(AccountNotificationIntrusionLevelPreferenceKey, value); }
        }

        /// <summary>
        /// IsAllDataDownloaded starts false and IsFirstDownloadAfterConnection starts true, so a
        /// fresh install reports no data yet and a pending first download.
        /// </summary>
        public static bool IsAllDataDownloaded
        {
            get { return AppSettings.GetValueOrDefault(IsAllDataDownloadedKey, IsAllDataDownloadedDefault); }
            set { AppSettings.AddOrUpdateValue(IsAllDataDownloadedKey, value); }
        }

        public static bool IsFirstDownloadAfterConnection
        {
            get { return AppSettings.GetValueOrDefault(IsFirstDownloadAfterConnectionKey, IsFirstDownloadAfterConnectionDefault); }
            set { AppSettings.AddOrUpdateValue(IsFirstDownloadAfterConnectionKey, value); }
        }

        public static DateTime DateTimeDownloadWeather
        {
            get { return AppSettings.GetValueOrDefault(DateTimeDownloadWeatherKey, DateTimeDownloadWeatherDefault); }
            set { AppSettings.AddOrUpdateValue(DateTimeDownloadWeatherKey, value); }
        }

        public static string WeatherLocation
        {
            get { return AppSettings.GetValueOrDefault(WeatherLocationKey, WeatherLocationDefault); }
            set { AppSettings.AddOrUpdateValue(WeatherLocationKey, value); }
        }

        public static double WeatherLocationLatitude
        {
            get { return AppSettings.GetValueOrDefault(WeatherLocationLatKey, WeatherLocationLatDefault); }
            set { AppSettings.AddOrUpdateValue(WeatherLocationLatKey, value); }
        }

        public static double WeatherLocationLongitude
        {
            get { return AppSettings.GetValueOrDefault(WeatherLocationLngKey, WeatherLocationLngDefault); }
            set { AppSettings.AddOrUpdateValue(WeatherLocationLngKey, value); }
        }

        public static bool NePlusAfficherConversionEuro
        {
            get { return AppSettings.GetValueOrDefault(NePlusAfficherConversionEuroKey, NePlusAfficherConversionEuroDefault); }
            set { AppSettings.AddOrUpdateValue(NePlusAfficherConversionEuroKey, value); }
        }

    }
}
