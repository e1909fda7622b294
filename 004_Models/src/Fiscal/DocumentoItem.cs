using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Fiscal
{
    [Table("Fiscal.DocumentoItem")]
    public class DocumentoItem
    {
        public DocumentoItem()
        {
            this.DocumentoItemGrade = new HashSet<DocumentoItemGrade>();
            this.DocumentoItemLote = new HashSet<DocumentoItemLote>();
            this.DocumentoItemTributo = new HashSet<DocumentoItemTributo>();
        }

        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public decimal AliquotaIntUFDestinatario { get; set; }
        public decimal AliquotaInterestadual { get; set; }
        public decimal BaseCalculoUFDestinatario { get; set; }
        public int CFOPID { get; set; }
        public bool CompoeValorTotal { get; set; }
        public decimal DescontoPercentual { get; set; }
        public decimal DescontoValor { get; set; }
        public long DocumentoID { get; set; }
        public decimal Fator { get; set; }
        public decimal Frete { get; set; }
        public decimal IIBaseCalculo { get; set; }
        public decimal IIDespesaAduaneira { get; set; }
        public decimal IIIOF { get; set; }
        public decimal IIValor { get; set; }
        public decimal ImpostoEstadual { get; set; }
        public decimal ImpostoImportadosFederal { get; set; }
        public decimal ImpostoMunicipal { get; set; }
        public decimal ImpostoNacionalFederal { get; set; }
        public decimal ImpostoTotal { get; set; }
        public string InformacaoAdicional { get; set; }
        public long ItemID { get; set; }
        public long? ItemMontagemID { get; set; }
        public string ItemNome { get; set; }
        public short ItemSequencia { get; set; }
        public int? MedidaID { get; set; }
        public string MedidaNome { get; set; }
        public int? NCMID { get; set; }
        public decimal OutrasDespesasPercentual { get; set; }
        public decimal OutrasDespesasValor { get; set; }
        public string PedidoCompra { get; set; }
        public int? PedidoCompraItem { get; set; }
        public decimal PercFCPUFDestino { get; set; }
        public decimal PercProvisorio { get; set; }
        public decimal Preco { get; set; }
        public decimal PrecoTotal { get; set; }
        public decimal Quantidade { get; set; }
        public int? RegraTributacaoID { get; set; }
        public decimal Seguro { get; set; }
        public decimal SubTotal { get; set; }
        public bool TributoAutomatico { get; set; }
        public decimal ValorICMSFCPUFDestino { get; set; }
        public decimal ValorICMSUFDestinatario { get; set; }
        public decimal ValorICMSUFRemetente { get; set; }
        public decimal ValorPautaFiscal { get; set; }

        [ForeignKey("CFOPID")]
        public virtual Models.Sped.CFOP CFOP { get; set; }
        [ForeignKey("DocumentoID")]
        public virtual Documento Documento { get; set; }
        [ForeignKey("ItemID")]
        public virtual Models.Movimentacao.Item Item { get; set; }
        [ForeignKey("MedidaID")]
        public virtual Models.Movimentacao.Medida Medida { get; set; }
        [ForeignKey("NCMID")]
        public virtual Models.Sped.NCM NCM { get; set; }
        [ForeignKey("RegraTributacaoID")]
        public virtual RegraTributacao RegraTributacao { get; set; }
        public virtual ICollection<DocumentoItemGrade> DocumentoItemGrade { get; set; }
        public virtual ICollection<DocumentoItemLote> DocumentoItemLote { get; set; }
        public virtual ICollection<DocumentoItemTributo> DocumentoItemTributo { get; set; }

        [NotMapped]
        public string CFOPCodigo { get; set; }
        [NotMapped]
        public string ItemGUID { get; set; }
        [NotMapped]
        public string MedidaGUID { get; set; }
        [NotMapped]
        public string NCMCodigo { get; set; }
    }
}
