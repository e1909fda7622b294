/*
 * Maps a lot or serial record of an item held in an establishment and sector to the
 * Movimentacao.ItemLote table. It has an optional expiry date and an optional MovimentoItem link.
 * DataVencimentoFormatado converts the nullable expiry between the stored DateTime and
 * day/month/year text. Quantidade is an unmapped decimal kept apart from the stored Qtde.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [Table("Movimentacao.ItemLote")]
    public class ItemLote
    {
        [Key]
        public Int64 ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public Int64 ItemID { get; set; }
        [Required]
        public Int64 EstabelecimentoID { get; set; }
        [Required]
        public Int64 SetorID { get; set; }
        public Decimal Qtde { get; set; }
        public String Lote { get; set; }
        public String Fabricacao { get; set; }
        public String Serie { get; set; }
        public DateTime? DataVencimento { get; set; }
        public Int64? MovimentoItemID { get; set; }

        public virtual Item Item { get; set; }
        public virtual dbo.Estabelecimento Estabelecimento { get; set; }
        public virtual MovimentoItem MovimentoItem { get; set; }
        public virtual Models.Estoque.Setor Setor { get; set; }

        [NotMapped]
        public string DataVencimentoFormatado
        {
            // With no date the getter returns an empty string rather than null. Otherwise it shows
            // only the day, month and four-digit year, dropping the time of day.
            get
            {
                if (!this.DataVencimento.HasValue)
                {
                    return "";
                }
                return this.DataVencimento.Value.ToString("dd/MM/yyyy");
            }
            set
            {
                // Setting null or "" leaves the stored date unchanged; it does not clear it. Other
                // text is parsed as pt-BR (day first) and throws if invalid.
                if (!String.IsNullOrEmpty(value))
                {
                    this.DataVencimento = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR"));
                }
            }
        }

        [NotMapped]
        public string EstabelecimentoGuid { get; set; }
        [NotMapped]
        public string SetorGuid { get; set; }
        /// <summary>
        /// Quantidade is NotMapped, so unlike Qtde it is never saved and starts at 0 on each loaded
        /// row.
        /// </summary>
        [NotMapped]
        public decimal Quantidade { get; set; }
    }
}
