/*
 * A plain data holder with settable properties and no logic, grouping item, establishment, sector
 * and stock figures into one flat record.
 */
using System;

namespace Repository.Estoque
{
    public class ConsultaEstoqueViewModel
    {
        public string ItemNome { get; set; }
        public Int64 ItemID { get; set; }
        public Int64 EstabelecimentoID { get; set; }
        public string EstabelecimentoNome { get; set; }
        public Int64 SetorID { get; set; }
        public string SetorNome { get; set; }
        public bool SetorAtivo { get; set; }
        public decimal Quantidade { get; set; }
        public decimal Custo { get; set; }
        public string Lote { get; set; }
        /// <summary>
        /// Kept as text, unlike Vencimento, so no date parsing happens here.
        /// </summary>
        public string Fabricacao { get; set; }
        public string Serie { get; set; }
        public DateTime? Vencimento { get; set; }
        /// <summary>
        /// Nullable, like ColunaId, so a record may carry no position.
        /// </summary>
        public int? LinhaId { get; set; }
        public int? ColunaId { get; set; }
        public Int64 ItemEstoqueID { get; set; }
        public decimal EstoqueMinimo { get; set; }
        public decimal EstoqueMaximo { get; set; }
    }
}
