using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Telnorex.DataAccess.Databases.Entities;
using Telnorex.Models;
using Telnorex.Services;
using Xamarin.Forms;

namespace Telnorex.ViewModels
{
    /// <summary>
    /// Environmental balance of the building: one carousel page per saved set of building figures
    /// (the building's consumption, its carbon footprint), each a bar chart of its readings.
    /// </summary>
    public class EnvironmentalBalanceViewModel : BaseViewModel
    {
        private readonly StringFromHtmlFileService _stringFromHtmlFileService;

        public EnvironmentalBalanceViewModel(INavigation navigation) : base(navigation)
        {
            var solsatraService = new SolsatraService();
            _stringFromHtmlFileService = new StringFromHtmlFileService();
            CarouselContents = new ObservableCollection<CarouselContent>();
            AddPage("Consommation du bâtiment", solsatraService.GetSavedBuildingInstantaneous());
            AddPage("Empreinte carbone du bâtiment", solsatraService.GetSavedCarbonFootprintInstantaneous());
        }

        public ObservableCollection<CarouselContent> CarouselContents { get; }

        /// <summary>
        /// Rows [room, or sensor when there is no room; value]; a set with no reading adds no page.
        /// </summary>
        private void AddPage(string title, IEnumerable<InstantaneousEntity> readings)
        {
            var values = readings.Where(r => double.TryParse(r.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out _)).ToList();
            if (values.Count == 0)
            {
                return;
            }

            var chartData = string.Join(",", values.Select(r => $"[\"{(string.IsNullOrEmpty(r.Room) ? r.SensorId : r.Room)}\", {r.Value}]"));
            var total = values.Sum(r => double.Parse(r.Value, CultureInfo.InvariantCulture));
            CarouselContents.Add(new CarouselContent
            {
                Title = title,
                HtmlContent = _stringFromHtmlFileService.CreateCompleteFileContent(chartData, total, "Combo", false)
                    .Replace("\"kWh\"", $"\"{values[0].Unit}\"")
            });
        }
    }
}
