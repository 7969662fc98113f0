using System.Globalization;
using System.IO;
using System.Reflection;

namespace Telnorex.Services
{
    /// <summary>
    /// Builds the HTML page of a chart from the templates shipped in the assembly
    /// (Resources/Charts): donut.html for "Donut", area.html for "Area", and combo.html (bars) for
    /// every other chart type. The template's DONNEESAREMPLACER, TOTALAREMPLACER and
    /// UNITEAREMPLACER are replaced by the rows, the total and the unit (€ or kWh).
    /// </summary>
    public class StringFromHtmlFileService
    {
        public string CreateCompleteFileContent(string chartData, double total, string chartType, bool isEuro)
        {
            string template;
            var name = chartType == "Donut" ? "donut" : chartType == "Area" ? "area" : "combo";
            using (var stream = typeof(StringFromHtmlFileService).GetTypeInfo().Assembly.GetManifestResourceStream($"Charts.{name}.html"))
            using (var reader = new StreamReader(stream))
            {
                template = reader.ReadToEnd();
            }

            return template.Replace("DONNEESAREMPLACER", chartData)
                .Replace("TOTALAREMPLACER", System.Math.Round(total, 2).ToString(CultureInfo.InvariantCulture))
                .Replace("UNITEAREMPLACER", isEuro ? "€" : "kWh");
        }
    }
}
