/*
 * Holds an ID and a period date; the empty constructor sets nothing.
 */
using System;

namespace ViewModels.Gerencia
{
    public class FechamentoViewModel
    {
        public FechamentoViewModel()
        {
        }

        public long ID { get; set; }
        public DateTime Periodo { get; set; }
    }
}
