/*
 * Links a code sent by one marketplace to a local FormaPagamento for one company and
 * establishment. MarketPlaceID, EstabelecimentoID and FormaPagamentoID are all non-nullable, so
 * each row needs a marketplace, an establishment and a payment method. The NotMapped Guid and name
 * strings are carried in memory only and are never stored.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.dbo;
using Models.Financeiro;

namespace Models.Movimentacao
{
    /// <summary>
    /// Maps a marketplace's payment code to a local payment method.
    /// </summary>
    [Table("Movimentacao.MarketPlaceFormaPagamento")]
    public class MarketPlaceFormaPagamento
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public int EmpresaID { get; set; }
        public long EstabelecimentoID { get; set; }
        public int FormaPagamentoID { get; set; }
        public string MarketPlaceCodigo { get; set; }
        public int MarketPlaceID { get; set; }

        public virtual Estabelecimento Estabelecimento { get; set; }
        public virtual FormaPagamento FormaPagamento { get; set; }
        public virtual MarketPlace MarketPlace { get; set; }

        [NotMapped]
        public string EdicaoFormatado { get { return Edicao.ToString("dd/MM/yyyy HH:mm:ss"); } set { Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); } }
        [NotMapped]
        public string EstabelecimentoGuid { get; set; }
        [NotMapped]
        public string FormaPagamentoGuid { get; set; }
        /// <summary>
        /// As with EdicaoFormatado, the output uses current-culture separators and the input is
        /// read day-first as pt-BR. A null string yields DateTime.MinValue.
        /// </summary>
        [NotMapped]
        public string InclusaoFormatado { get { return Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); } set { Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); } }
        [NotMapped]
        public string MarketPlaceGuid { get; set; }
        [NotMapped]
        public string MarketPlaceNome { get; set; }
    }
}
