/*
 * Carries a reversal request: one reason text that applies to a list of account ids.
 */
using System.Collections.Generic;

namespace ViewModels.Financeiro
{
    public class EstornoViewModel
    {
        public string Motivo { get; set; }

        public List<long> Ids { get; set; }
    }
}
