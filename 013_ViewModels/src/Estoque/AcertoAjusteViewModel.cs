using System;

namespace ViewModels.Estoque
{
    /// <summary>
    /// One stock adjustment as the search lists it.
    /// </summary>
    public class AcertoAjusteViewModel
    {
        public long ID { get; set; }
        public string Codigo { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Emissao { get; set; }
        public short Natureza { get; set; }
        public byte Situacao { get; set; }
        public string EstabelecimentoNome { get; set; }
        public string AcertoAjusteMotivoNome { get; set; }
        public string SetorNome { get; set; }
        public string Observacao { get; set; }
        public string PessoaNome { get; set; }
    }
}
