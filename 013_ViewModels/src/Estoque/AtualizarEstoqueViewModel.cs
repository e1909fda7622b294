using System;

namespace ViewModels.Estoque
{
    /// <summary>
    /// One stock movement as the back office sends it to a till (and as the repositories build it
    /// from an Estoque row): the related rows travel by GUID, dates as text.
    /// </summary>
    public class AtualizarEstoqueViewModel
    {
        public Guid Guid { get; set; }
        public string EstabelecimentoGuid { get; set; }
        public string ItemGuid { get; set; }
        public short Natureza { get; set; }
        public decimal Quantidade { get; set; }
        public decimal Fator { get; set; }
        public string SetorGuid { get; set; }
        public byte Situacao { get; set; }
        public string Emissao { get; set; }
        public string Lote { get; set; }
        public string Fabricacao { get; set; }
        public string Serie { get; set; }
        public string DataVencimento { get; set; }
        public string LinhaGuid { get; set; }
        public string ColunaGuid { get; set; }
        public byte Tipo { get; set; }
        public string TransacaoGuid { get; set; }
        public string TransacaoPaiGuid { get; set; }
    }
}
