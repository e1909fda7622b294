/*
 * Keeps date as text; Data parses it with Convert.ToDateTime on every read, and DataFormatado
 * short-formats that result.
 */
using System;

namespace ViewModels.Integration
{
    public class FeriadoViewModel
    {
        public string date { get; set; }

        public string name { get; set; }

        public string type { get; set; }

        public DateTime Data => Convert.ToDateTime(date);

        public string DataFormatado => Data.ToShortDateString();
    }
}
