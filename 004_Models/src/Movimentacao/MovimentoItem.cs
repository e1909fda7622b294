/*
 * Entity Framework maps one row of Movimentacao.MovimentoItem to this class: a priced line of a
 * movement with its quantity, discounts, freight and the ICMS, IPI, PIS and COFINS tax values.
 * ItemID and MovimentoID are required keys, while the CFOP, unit, NCM, sector, status, seller,
 * device and quote links are optional. Child rows for complements, composition, grid and lots hang
 * off the line through four collections that the constructor starts empty. The NotMapped members
 * exist only in memory and are never saved.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.dbo;
using Models.Configuracao;
using Models.Estoque;

namespace Models.Movimentacao
{
    /// <summary>
    /// One line of a movement. Valor keeps 10 decimals and Qde and Fator 4 (see EntitiesContext).
    /// The NotMapped fields carry the codes and names of an XML import and the screen.
    /// </summary>
    [Table("Movimentacao.MovimentoItem")]
    public class MovimentoItem
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public decimal Acrescimo { get; set; }
        /// <summary>
        /// CFOPID and the other nullable foreign keys in this class are optional links. Only ItemID
        /// and MovimentoID must always point at a row.
        /// </summary>
        public int? CFOPID { get; set; }
        public decimal COFINSAliquota { get; set; }
        public decimal COFINSBC { get; set; }
        public string COFINSCST { get; set; }
        public decimal COFINSValor { get; set; }
        public string Codigo { get; set; }
        public decimal Desconto { get; set; }
        public decimal Fator { get; set; }
        public decimal Frete { get; set; }
        public decimal ICMSAliquota { get; set; }
        public decimal ICMSAliquotaST { get; set; }
        public decimal ICMSBC { get; set; }
        /// <summary>
        /// This is the only nullable decimal in the class, so an ST calculation base can be absent
        /// (null) rather than zero. Every other tax amount defaults to 0.
        /// </summary>
        public decimal? ICMSBaseCalculoST { get; set; }
        public string ICMSCST { get; set; }
        public decimal ICMSFCPAliquota { get; set; }
        public decimal ICMSFCPBase { get; set; }
        public decimal ICMSFCPSTAliquota { get; set; }
        public decimal ICMSFCPSTBase { get; set; }
        public decimal ICMSFCPSTValor { get; set; }
        public decimal ICMSFCPValor { get; set; }
        public byte? ICMSModalidadeDeterminacaoBaseCalculoST { get; set; }
        public byte ICMSOrigem { get; set; }
        public decimal ICMSReducaoBCST { get; set; }
        public decimal ICMSSTMVA { get; set; }
        public decimal ICMSValor { get; set; }
        public decimal ICMSValorST { get; set; }
        public decimal IPIAliquota { get; set; }
        public decimal IPIBC { get; set; }
        public string IPICST { get; set; }
        public decimal IPIValor { get; set; }
        public long ItemID { get; set; }
        public int? MedidaID { get; set; }
        public long MovimentoID { get; set; }
        public int? NCMID { get; set; }
        public string Observacao { get; set; }
        public decimal OutrasDespesasValor { get; set; }
        public decimal PISAliquota { get; set; }
        public decimal PISBC { get; set; }
        public string PISCST { get; set; }
        public decimal PISValor { get; set; }
        public decimal Qde { get; set; }
        public decimal Seguro { get; set; }
        /// <summary>
        /// Sequencial is a short, so a movement can number its lines only up to 32767.
        /// </summary>
        public short Sequencial { get; set; }
        public long? SetorID { get; set; }
        public byte Situacao { get; set; }
        public int? StatusID { get; set; }
        public decimal Valor { get; set; }
        public decimal ValorBruto { get; set; }
        public decimal ValorTotal { get; set; }
        public long? VendedorID { get; set; }
        public int? DispositivoID { get; set; }
        public long? OrcamentoID { get; set; }

        public virtual Dispositivo Dispositivo { get; set; }
        public virtual Item Item { get; set; }
        public virtual Medida Medida { get; set; }
        public virtual Movimento Movimento { get; set; }
        public virtual Orcamento Orcamento { get; set; }
        public virtual Setor Setor { get; set; }
        /// <summary>
        /// Ties the Vendedor navigation, which points at a Pessoa, to the VendedorID column.
        /// </summary>
        [ForeignKey("VendedorID")]
        public virtual Pessoa Vendedor { get; set; }

        public virtual ICollection<MovimentoItemComplemento> MovimentoItemComplemento { get; set; }
        public virtual ICollection<MovimentoItemComposicao> MovimentoItemComposicao { get; set; }
        public virtual ICollection<MovimentoItemGrade> MovimentoItemGrade { get; set; }
        public virtual ICollection<MovimentoItemLote> MovimentoItemLote { get; set; }

        /// <summary>
        /// From here on, EF neither reads nor writes these members. After a load they keep their
        /// defaults until other code fills them in.
        /// </summary>
        [NotMapped]
        public string CFOPCodigo { get; set; }
        [NotMapped]
        public string CFOPNome { get; set; }
        [NotMapped]
        public string CustoAnterior { get; set; }
        [NotMapped]
        public string FatorMedida { get; set; }
        [NotMapped]
        public string ItemCodigo { get; set; }
        [NotMapped]
        public long? ItemMontagemID { get; set; }
        [NotMapped]
        public string ItemNome { get; set; }
        /// <summary>
        /// This flag is only held in memory, so every line read from the database starts with it
        /// false.
        /// </summary>
        [NotMapped]
        public bool JaAdicionadoNoBanco { get; set; }
        [NotMapped]
        public string MedidaSigla { get; set; }
        [NotMapped]
        public string NCMCodigo { get; set; }
        [NotMapped]
        public string NCMNome { get; set; }
        [NotMapped]
        public string UltimaMedida { get; set; }
        /// <summary>
        /// "N2" rounds Valor to two decimals in the current culture, although the column keeps
        /// more. For example, 1234.5678 shows as "1.234,57" under pt-BR and "1,234.57" under en-US.
        /// </summary>
        [NotMapped]
        public string ValorFormatado => Valor.ToString("N2");
        [NotMapped]
        public string ValorTotalFormatado => ValorTotal.ToString("N2");
        [NotMapped]
        public string XMLItemCodigo { get; set; }
        [NotMapped]
        public string XMLItemNome { get; set; }

        /// <summary>
        /// The four collections start as empty sets, so code can add child rows to a new line
        /// without first checking for null.
        /// </summary>
        public MovimentoItem()
        {
            MovimentoItemComplemento = new HashSet<MovimentoItemComplemento>();
            MovimentoItemComposicao = new HashSet<MovimentoItemComposicao>();
            MovimentoItemGrade = new HashSet<MovimentoItemGrade>();
            MovimentoItemLote = new HashSet<MovimentoItemLote>();
        }
    }
}
