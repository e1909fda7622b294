using System;

namespace ViewModels.Estoque
{
    /// <summary>
    /// Parameters of one stock movement that EstoqueRepository.AtualizaEstoque records (Tipo 0 sale
    /// or purchase, 1 exchange/return, 2 production order), and one line of a stock check.
    /// Two instances are equal when item, sector, lot, manufacture, series and grid cell match,
    /// so ValidaEstoqueItens can group lines by that key.
    /// </summary>
    public class AtualizaEstoqueParametroViewModel
    {
        public long ItemId { get; set; }
        public string ItemNome { get; set; }
        public long EstabelecimentoId { get; set; }
        public long SetorId { get; set; }
        public int? MedidaId { get; set; }
        public DateTime Emissao { get; set; }
        public byte Situacao { get; set; }
        public short Natureza { get; set; }
        public byte Tipo { get; set; }
        public byte TipoSaida { get; set; }
        public decimal Qtde { get; set; }
        public decimal Fator { get; set; }
        public long? MovimentoId { get; set; }
        public long? MovimentoItemId { get; set; }
        public Guid MovimentoGuid { get; set; }
        public Guid MovimentoItemGuid { get; set; }
        public int? TrocaDevolucaoId { get; set; }
        public int? OrdemProducaoId { get; set; }
        public int OrdemProducaoItemId { get; set; }
        public int OrdemProducaoMateriaPrimaId { get; set; }
        public Guid OrdemProducaoGuid { get; set; }
        public Guid OrdemProducaoItemGuid { get; set; }
        public string Lote { get; set; }
        public string Fabricacao { get; set; }
        public string Serie { get; set; }
        public DateTime? Vencimento { get; set; }
        public int? LinhaId { get; set; }
        public int? ColunaId { get; set; }

        public override bool Equals(object obj)
        {
            var o = obj as AtualizaEstoqueParametroViewModel;
            return o != null && ItemId == o.ItemId && ItemNome == o.ItemNome && SetorId == o.SetorId && Lote == o.Lote
                && Fabricacao == o.Fabricacao && Serie == o.Serie && LinhaId == o.LinhaId && ColunaId == o.ColunaId;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int h = ItemId.GetHashCode();
                foreach (var v in new object[] { ItemNome, SetorId, Lote, Fabricacao, Serie, LinhaId, ColunaId })
                    h = h * 31 + (v == null ? 0 : v.GetHashCode());
                return h;
            }
        }
    }
}
