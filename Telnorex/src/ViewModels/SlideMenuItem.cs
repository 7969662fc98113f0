using System;
using Xamarin.Forms;

namespace Telnorex.ViewModels
{
    /// <summary>
    /// One entry of the slide menu: its icon, its title and the page it opens.
    /// </summary>
    public class SlideMenuItem
    {
        public string IconImage { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Creates the page to open; a new page each time the entry is chosen.
        /// </summary>
        public Func<Page> CreatePage { get; set; }
    }
}
