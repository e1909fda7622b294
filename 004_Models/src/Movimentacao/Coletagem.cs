/*
 * Entity Framework entity for Movimentacao.Coletagem. It is a header with start and optional end
 * times, a responsible Pessoa, a final Item, a Situacao byte, and value and quantity totals. It
 * owns ColetagemAdicional and ColetagemItem children. Read-only NotMapped properties format the
 * times and status, and Finalizado is an in-memory flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Enumerador.Movimentacao;
using Models.dbo;

namespace Models.Movimentacao
{
    [Table("Movimentacao.Coletagem")]
    public class Coletagem
    {
        /// <summary>
        /// Both child collections start as empty HashSets, so children can be added to a new
        /// Coletagem without null checks.
        /// </summary>
        public Coletagem()
        {
            this.ColetagemAdicional = new HashSet<ColetagemAdicional>();
            this.ColetagemItem = new HashSet<ColetagemItem>();
        }
        #region Propriedades

        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        public long EstabelecimentoID { get; set; }
        public DateTime Inicio { get; set; }
        public DateTime? Fim { get; set; }
        public long ResponsavelID { get; set; }
        public long ItemFinalID { get; set; }
        public byte Situacao { get; set; }
        /// <summary>
        /// ValorTotal and QuantidadeTotal are stored as set; nothing in this class sums them from
        /// the children.
        /// </summary>
        public decimal ValorTotal { get; set; }
        public decimal QuantidadeTotal { get; set; }

        public virtual Estabelecimento Estabelecimento { get; set; }
        public virtual Item ItemFinal { get; set; }
        public virtual Pessoa Responsavel { get; set; }
        public virtual ICollection<ColetagemAdicional> ColetagemAdicional { get; set; }
        public virtual ICollection<ColetagemItem> ColetagemItem { get; set; }

        #endregion

        #region Parametros

        [NotMapped]
        public string SituacaoNome { get { return Enumerador.GenericEnum<ColetagemSituacao>.GetDescription(Situacao); } }

        [NotMapped]
        public string InclusaoFormatado
        {
            get { return Inclusao.ToString("dd/MM/yyyy HH:mm"); }
        }

        [NotMapped]
        public string InicioFormatado
        {
            get { return Inicio.ToString("dd/MM/yyyy HH:mm"); }
        }

        [NotMapped]
        public string FimFormatado
        {
            // Fim is nullable, and a null value gives an empty string; the pattern uses 24-hour
            // time and the culture's separators.
            get { return Fim != null ? Fim.Value.ToString("dd/MM/yyyy HH:mm") : ""; }
        }
        /// <summary>
        /// A settable NotMapped flag; nothing in this class ties it to Fim or Situacao.
        /// </summary>
        [NotMapped]
        public bool Finalizado { get; set; }

        #endregion
    }
}
