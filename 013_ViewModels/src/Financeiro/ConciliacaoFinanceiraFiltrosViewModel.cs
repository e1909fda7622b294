/*
 * Plain filter record with no logic: company and establishment ids, type, date range, situation,
 * conciliator byte and two further ids. All properties are value types, so unset ones read as 0 or
 * DateTime.MinValue.
 */
using System;

namespace ViewModels.Financeiro
{
    public class ConciliacaoFinanceiraFiltrosViewModel
    {
        public int empresaId { get; set; }

        public long estabelecimentoId { get; set; }

        public byte tipo { get; set; }

        public DateTime inicio { get; set; }

        public DateTime fim { get; set; }

        public byte situacao { get; set; }

        public byte conciliador { get; set; }

        public long administradoraId { get; set; }

        public long contaFinanceiraId { get; set; }
   }
}
