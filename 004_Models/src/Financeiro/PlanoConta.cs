/*
 * Maps a chart-of-accounts entry that can point to another PlanoConta both as its counterpart and
 * as its origin, and also to a Pessoa. The NotMapped members are not stored in the table; they
 * carry derived text, names and GUID strings next to the stored keys.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Enumerador;
using Enumerador.Financeiro;

namespace Models.Financeiro
{
    [Table("Financeiro.PlanoConta")]
    public class PlanoConta
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public byte Status { get; set; }
        public int EmpresaID { get; set; }
        public bool Analitica { get; set; }
        public string Codigo { get; set; }
        public string ContaContabil { get; set; }
        public bool ExibirNaCompra { get; set; }
        public bool ExibirNoPDV { get; set; }
        public byte Natureza { get; set; }
        public string Nome { get; set; }
        public long? PessoaID { get; set; }
        public long? PlanoContaContrapartidaID { get; set; }
        public long? PlanoContaOrigemID { get; set; }
        public byte QuantidadeContasMinimoMes { get; set; }
        public byte Tipo { get; set; }

        [ForeignKey("PessoaID")]
        public virtual Models.dbo.Pessoa Pessoa { get; set; }
        /// <summary>
        /// Both self-references use nullable keys, so an entry with no counterpart or origin keeps
        /// null in PlanoContaContrapartidaID and PlanoContaOrigemID.
        /// </summary>
        [ForeignKey("PlanoContaContrapartidaID")]
        public virtual PlanoConta PlanoContaContrapartida { get; set; }
        [ForeignKey("PlanoContaOrigemID")]
        public virtual PlanoConta PlanoContaOrigem { get; set; }

        /// <summary>
        /// Built on each read from the two stored fields, so a Codigo of "1.01" and a Nome of
        /// "Caixa" give "1.01 - Caixa". String concatenation treats a null part as empty, which
        /// leaves a bare " - " on that side.
        /// </summary>
        [NotMapped]
        public string CodigoNome { get { return Codigo + " - " + Nome; } }
        /// <summary>
        /// The setter parses with the pt-BR culture, which reads the first number as the day. The
        /// getter's "/" and ":" take the current culture's separators. Text that does not parse
        /// throws a FormatException, and a null string sets DateTime.MinValue.
        /// </summary>
        [NotMapped]
        public string EdicaoFormatado
        {
            get { return this.Edicao.ToString("dd/MM/yyyy HH:mm:ss"); }
            set { this.Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }
        /// <summary>
        /// Same formatting and parsing rules as EdicaoFormatado, applied to Inclusao.
        /// </summary>
        [NotMapped]
        public string InclusaoFormatado
        {
            get { return this.Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); }
            set { this.Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }
        [NotMapped]
        public string PessoaGUID { get; set; }
        [NotMapped]
        public string PessoaNome { get; set; }
        [NotMapped]
        public string PlanoContaOrigemGUID { get; set; }
        [NotMapped]
        public string PlanoContaOrigemNome { get; set; }
    }
}
