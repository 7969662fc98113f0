/*
 * Holds one SQLite row of ready-to-show strings: current and tomorrow's temperatures with titles,
 * home temperature and place, bonus, CO2, light, store and economy texts, and image values for the
 * three temperatures.
 */
using SQLite.Net.Attributes;

namespace Telnorex.DataAccess.Databases.Entities
{
    public class HomeEntity : EntityBase
    {
        public HomeEntity()
        {
        }

        #region Properties

        /// <summary>
        /// Saving again with the same Id through InsertOrReplaceItem replaces this row rather than
        /// adding a second one.
        /// </summary>
        [PrimaryKey]
        public override int Id { get; set; }

        /// <summary>
        /// Kept as text, so SQLite stores it exactly as given and nothing here parses it.
        /// </summary>
        public string RefreshDateTime { get; set; }

        public string ActualTempText { get; set; }
        public string TomorrowMorningTitleText { get; set; }
        public string TomorrowMorningTempText { get; set; }
        public string TomorrowNoonTitleText { get; set; }
        public string TomorrowNoonTempText { get; set; }
        public string HomeTempText { get; set; }
        public string HomePlaceText { get; set; }
        public string BonusText { get; set; }
        public string Co2Text { get; set; }
        public string LightText { get; set; }
        public string StoreText { get; set; }
        public string EconomyWattText { get; set; }
        public string EconomyEuroText { get; set; }
        /// <summary>
        /// These three image values pair with ActualTempText, TomorrowMorningTempText and
        /// TomorrowNoonTempText.
        /// </summary>
        public string ActualTempImage { get; set; }
        public string TomorrowMorningTempImage { get; set; }
        public string TomorrowNoonTempImage { get; set; }

        #endregion
    }
}
