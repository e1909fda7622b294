/*
 * Maps a cost record of an item to the Movimentacao.ItemCusto table. It splits the cost into
 * purchase, freight, insurance, IPI, ICMS and discount parts, next to the total, expected and
 * previous cost and Valor. The movement, production order, establishment, sector, unit and
 * quantity columns are nullable, so any of those links may be absent, leaving the matching virtual
 * property null. Two unmapped string properties expose Inclusao and Edicao as day/month/year text.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [Table("Movimentacao.ItemCusto")]
    public class ItemCusto
    {
        [Key]
        public Int64 ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public Int64? MovimentoID { get; set; }
        public Int32? OrdemProducaoID { get; set; }
        public Int64? EstabelecimentoID { get; set; }
        public Int64 ItemID { get; set; }
        public Decimal CustoTotal { get; set; }
        public Decimal CustoEsperado { get; set; }
        public Decimal CustoCompra { get; set; }
        public Decimal CustoFrete { get; set; }
        public Decimal CustoSeguro { get; set; }
        public Decimal CustoIPI { get; set; }
        public Decimal CustoICMS { get; set; }
        public Decimal CustoDesconto { get; set; }
        public Decimal Valor { get; set; }
        public Decimal CustoAnterior { get; set; }
        public Int64? SetorID { get; set; }
        public Int32? MedidaID { get; set; }
        public Decimal? Quantidade { get; set; }

        public virtual Item Item { get; set; }
        public virtual Movimento Movimento { get; set; }
        public virtual Manufatura.OrdemProducao OrdemProducao { get; set; }
        public virtual Medida Medida { get; set; }
        public virtual Models.Estoque.Setor Setor { get; set; }
        public virtual dbo.Estabelecimento Estabelecimento { get; set; }

        /// <summary>
        /// The formatted string drops the time of day. Reading back through the setter therefore
        /// sets the time to midnight; the text is read as pt-BR (day first) whatever the culture.
        /// </summary>
        [NotMapped]
        public string InclusaoFormatado { get { return this.Inclusao.ToString("dd/MM/yyyy"); } set { this.Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); } }
        /// <summary>
        /// Applies the same conversion as InclusaoFormatado to Edicao. Null text stores
        /// DateTime.MinValue through Convert.ToDateTime, and an empty string throws
        /// FormatException.
        /// </summary>
        [NotMapped]
        public string EdicaoFormatado { get { return this.Edicao.ToString("dd/MM/yyyy"); } set { this.Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); } }
        
    }
}
