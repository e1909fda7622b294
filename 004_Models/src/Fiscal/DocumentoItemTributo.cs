using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Fiscal
{
    [Table("Fiscal.DocumentoItemTributo")]
    public class DocumentoItemTributo
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public decimal? Aliquota { get; set; }
        public decimal? AliquotaReais { get; set; }
        public decimal BaseCalculo { get; set; }
        public string CST { get; set; }
        public string ClasseEnquadamento { get; set; }
        public short? CodigoEnquadramento { get; set; }
        public long DocumentoItemID { get; set; }
        public bool ExcluirICMSPisCofins { get; set; }
        public int? FormulaTributoID { get; set; }
        public decimal ICMSFCPAliquota { get; set; }
        public decimal ICMSFCPBase { get; set; }
        public decimal ICMSFCPSTAliquota { get; set; }
        public decimal ICMSFCPSTBase { get; set; }
        public decimal ICMSFCPSTValor { get; set; }
        public decimal ICMSFCPValor { get; set; }
        public long ItemID { get; set; }
        public byte? Modalidade { get; set; }
        public byte? MotivoDesoneracaoICMS { get; set; }
        public byte? Origem { get; set; }
        public decimal? QdeUnidPadrao { get; set; }
        public decimal? QdeVendida { get; set; }
        public decimal? ReducaoBase { get; set; }
        public decimal? STAliquota { get; set; }
        public decimal? STBaseCalculo { get; set; }
        public decimal? STMVA { get; set; }
        public byte? STModalidade { get; set; }
        public decimal? STReducaoBase { get; set; }
        public bool STSomarIPIBase { get; set; }
        public byte Tipo { get; set; }
        public int? TributoID { get; set; }
        public byte TributoTipo { get; set; }
        public decimal Valor { get; set; }
        public decimal ValorST { get; set; }
        public decimal? ValorUnidade { get; set; }

        [ForeignKey("DocumentoItemID")]
        public virtual DocumentoItem DocumentoItem { get; set; }
        [ForeignKey("FormulaTributoID")]
        public virtual FormulaTributo FormulaTributo { get; set; }
        [ForeignKey("ItemID")]
        public virtual Models.Movimentacao.Item Item { get; set; }
        [ForeignKey("TributoID")]
        public virtual Tributo Tributo { get; set; }

        [NotMapped]
        public string FormulaTributoGUID { get; set; }
        [NotMapped]
        public string ItemGUID { get; set; }
        [NotMapped]
        public string TributoGUID { get; set; }
    }
}
