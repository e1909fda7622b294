using System;

namespace ViewModels.Estoque
{
    /// <summary>
    /// Filter of the purchase requests (SolicitacaoCompraRepository). Tipo 0 filters by emission, 1
    /// by inclusion, anything else by delivery limit; Situacao 10 and zero ids mean any.
    /// </summary>
    public class SolicitacaoCompraFiltroViewModel
    {
        public int EmpresaId { get; set; }
        public long EstabelecimentoId { get; set; }
        public byte Tipo { get; set; }
        public string Inicio { get; set; }
        public string Fim { get; set; }
        public byte Situacao { get; set; }
        public long SolicitanteID { get; set; }
        public long SetorID { get; set; }
        public long ItemID { get; set; }
        public int CategoriaID { get; set; }

        public DateTime InicioDateTime { get { return Convert.ToDateTime(Inicio); } }
        public DateTime FimDateTime { get { return Convert.ToDateTime(Fim); } }
    }
}
