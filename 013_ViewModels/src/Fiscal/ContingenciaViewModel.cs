/*
 * Carries a contingency flag with an optional date and a justification text.
 */
using System;

namespace ViewModels.Fiscal
{
    public class ContingenciaViewModel
    {
        public bool Sim { get; set; }
        public DateTime? Data { get; set; }
        public string Justificativa { get; set; }
    }
}
