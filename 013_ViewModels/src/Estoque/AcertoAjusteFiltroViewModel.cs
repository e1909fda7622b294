using System;
using System.Collections.Generic;

namespace ViewModels.Estoque
{
    /// <summary>
    /// Search filter of the stock adjustments (AcertoAjusteRepository.Pesquisa). Tipo 0 filters by
    /// emission date, 1 by inclusion date; Situacao 100 and Natureza 0 mean any.
    /// </summary>
    public class AcertoAjusteFiltroViewModel
    {
        public int EmpresaId { get; set; }
        public List<long> EstabelecimentoIds { get; set; } = new List<long>();
        public byte Tipo { get; set; }
        public string Inicio { get; set; }
        public string Fim { get; set; }
        public long SetorId { get; set; }
        public long MotivoId { get; set; }
        public byte Situacao { get; set; }
        public short Natureza { get; set; }

        public DateTime InicioDateTime { get { return Convert.ToDateTime(Inicio); } }
        public DateTime FimDateTime { get { return Convert.ToDateTime(Fim); } }
    }
}
