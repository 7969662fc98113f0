namespace Telnorex.Models
{
    /// <summary>
    /// One page of the environmental balance carousel: its title and the HTML of its chart.
    /// </summary>
    public class CarouselContent
    {
        public string Title { get; set; }

        public string HtmlContent { get; set; }
    }
}
