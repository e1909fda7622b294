/*
 * Entity Framework entity for Movimentacao.AtualizaPrecoItem: one line under an AtualizaPreco
 * holding a Codigo, an optional ItemID, Preco and PrecoMinimo, a Situacao byte, and Linha and
 * Observacoes text. NotMapped properties expose the dates and status as text.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Enumerador;
using Enumerador.Movimentacao;

namespace Models.Movimentacao
{
    [TrackChanges("Tara", "Movimentacao/AtualizaPrecoItem")]
    [Table("Movimentacao.AtualizaPrecoItem")]
    public class AtualizaPrecoItem
    {
        #region Propriedades
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }        
        [Display(Description = "Código")]
        [StringLength(30, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Codigo { get; set; }
        /// <summary>
        /// Nullable, so a line can be saved without a resolved Item.
        /// </summary>
        public long? ItemID { get; set; }
        public decimal Preco { get; set; }
        public decimal PrecoMinimo { get; set; }
        public int AtualizaPrecoID { get; set; }
        public byte Situacao { get; set; }
        public string Linha { get; set; }
        public string Observacoes { get; set; }

        public virtual AtualizaPreco AtualizaPreco { get; set; }
        public virtual Item Item { get; set; }

        #endregion

        #region Parametros
        [NotMapped]
        public string InclusaoFormatado
        {
            // The getter gives the current-culture short date and drops the time. The setter
            // parses with Convert.ToDateTime in the current culture, so a null string sets
            // DateTime.MinValue and text that is not a date throws FormatException.
            // EdicaoFormatado works the same way on Edicao.
            get { return Inclusao.ToShortDateString(); }
            set { Inclusao = Convert.ToDateTime(value); }
        }
        [NotMapped]
        public string EdicaoFormatado
        {
            get { return Edicao.ToShortDateString(); }
            set { Edicao = Convert.ToDateTime(value); }
        }

        [NotMapped]
        public string ItemGuid { get; set; }
        /// <summary>
        /// Read-only; the description is recomputed from Situacao through
        /// GenericEnum&lt;AtualizaPrecoStatusTipo&gt; on each read.
        /// </summary>
        [NotMapped]
        public string SituacaoNome { get { return GenericEnum<AtualizaPrecoStatusTipo>.GetDescription(Situacao); } }

        #endregion
    }
}
