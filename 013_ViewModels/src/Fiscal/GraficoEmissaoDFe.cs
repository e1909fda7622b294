/*
 * Carries chart data: a title, category labels with a separate list of category ids, HTML text, a
 * list of series and one extra pie series.
 */
using System.Collections.Generic;

namespace ViewModels.Fiscal
{
    public class GraficoEmissaoDFeViewModel
    {
        public string title { get; set; }
        public List<string> categories { get; set; }
        /// <summary>
        /// Nothing here keeps this list the same length as categories.
        /// </summary>
        public List<int> categoriesID { get; set; }
        public string html { get; set; }
        public List<Series> series { get; set; }
        public Series pie { get; set; }
    }
    public class Series
    {
        public string type { get; set; }
        public string name { get; set; }
        public decimal[] data { get; set; }
        public string color { get; set; }
        public string[] colors { get; set; }
        public string[] names { get; set; }
    }
}
