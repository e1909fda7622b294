/*
 * Records one stock movement row: the item, its quantity and factor, the establishment and sector,
 * and the record it came from. That record can be a movement, a balance count, a transfer, an
 * adjustment, a return or a production order. Each of those source keys is nullable, so a row
 * carries only the ones that apply. Lot, serial and expiry data and a grid line and column are
 * optional too. The Nome properties turn the stored codes into text on each read.
 */
using Enumerador;
using Enumerador.Estoque;
using Enumerador.Movimentacao;
using Models.Estoque;
using Models.dbo;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [Table("Movimentacao.Estoque")]
    public class Estoque
    {
        //Atributos
        [Key]
        public Int64 ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public Int64? MovimentoID { get; set; }
        public Int64? MovimentoItemID { get; set; }
        public Int64? PessoaID { get; set; }
        /// <summary>
        /// PessoaNome and ItemNome are stored columns beside PessoaID and ItemID, so they keep
        /// whatever text was written even if the linked record changes.
        /// </summary>
        public string PessoaNome { get; set; }
        public byte Situacao { get; set; } = 0;
        /// <summary>
        /// A short, not a byte, and NaturezaNome reads it through MovimentoNatureza.
        /// </summary>
        public short Natureza { get; set; }
        public Int64 ItemID { get; set; }
        public string ItemNome { get; set; }
        public decimal Qde { get; set; }
        public DateTime Emissao { get; set; }
        public Int64? BalancoID { get; set; }
        public Int64? TransferenciaEstoqueID { get; set; }
        public Int64? AcertoAjusteID { get; set; }
        public Int64 EstabelecimentoID { get; set; }
        public int EmpresaID { get; set; }
        public Int64 SetorID { get; set; }
        public int? MedidaID { get; set; }
        public int? TrocaDevolucaoID { get; set; }
        public int? OrdemProducaoID { get; set; }
        public int? OrdemProducaoMateriaPrimaID { get; set; }
        public int? OrdemProducaoItemID { get; set; }
        public int? ColetagemID { get; set; }
        public decimal Fator { get; set; }
        public string Lote { get; set; }
        public string Fabricacao { get; set; }
        public string Serie { get; set; }
        public DateTime? Vencimento { get; set; }
        public int? LinhaID { get; set; }
        public int? ColunaID { get; set; }
        public byte? Tipo { get; set; }
        public Guid? TransacaoGUID { get; set; }
        public Guid? TransacaoPaiGUID { get; set; }

        //Relacionamento
        public virtual Models.Movimentacao.Item Item { get; set; }
        public virtual Movimento Movimento { get; set; }
        public virtual Models.dbo.Pessoa Pessoa { get; set; }
        /// <summary>
        /// Written as Models.Estoque because inside class Estoque the simple name Estoque means
        /// this class, not the namespace.
        /// </summary>
        public virtual Models.Estoque.Balanco Balanco { get; set; }
        public virtual Models.Estoque.TransferenciaEstoque TransferenciaEstoque { get; set; }
        public virtual Models.dbo.Estabelecimento Estabelecimento { get; set; }
        public virtual Models.Estoque.Setor Setor { get; set; }
        public virtual Models.Movimentacao.Medida Medida { get; set; }
        public virtual Models.Estoque.AcertoAjuste AcertoAjuste { get; set; }
        /// <summary>
        /// Linha and Coluna both reference GradeItem and pair with LinhaID and ColunaID.
        /// </summary>
        public virtual Models.Movimentacao.GradeItem Linha { get; set; }
        public virtual Models.Movimentacao.GradeItem Coluna { get; set; }

        //Não mapeados
        [NotMapped]
        public string NaturezaNome => GenericEnum<MovimentoNatureza>.GetDescription(this.Natureza);
        [NotMapped]
        public string SituacaoNome => GenericEnum<EstoqueSituacao>.GetDescription(this.Situacao);
        /// <summary>
        /// A null Tipo gives an empty string instead of a lookup, and global:: makes Enumerador
        /// resolve from the root namespace.
        /// </summary>
        [NotMapped]
        public string TipoNome => this.Tipo == null ? "" : GenericEnum<global::Enumerador.Estoque.EstoqueTipo>.GetDescription(Convert.ToByte(this.Tipo));
        /// <summary>
        /// Unmapped, so it is never saved and is 0 on every loaded row until code sets it.
        /// </summary>
        [NotMapped]
        public decimal EstoqueAtual { get; set; }
    }
}
