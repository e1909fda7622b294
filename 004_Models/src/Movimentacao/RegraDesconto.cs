/*
 * Maps a rule owned by an Empresa, named by Nome and carrying a byte Status, together with its
 * five child collections: categories, establishments, items, collaborators and value tables. Each
 * child row points back to the rule through an int RegraDescontoID.
 */
namespace Models.Movimentacao
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [Table("Movimentacao.RegraDesconto")]
    public class RegraDesconto
    {
        public RegraDesconto()
        {
            // All five sets start empty, so a new rule can gain children without null checks; only
            // the Empresa reference starts null.
            this.RegraDescontoCategoria = new System.Collections.Generic.HashSet<RegraDescontoCategoria>();
            this.RegraDescontoEstabelecimento = new System.Collections.Generic.HashSet<RegraDescontoEstabelecimento>();
            this.RegraDescontoItem = new System.Collections.Generic.HashSet<RegraDescontoItem>();
            this.RegraDescontoColaborador = new System.Collections.Generic.HashSet<RegraDescontoColaborador>();
            this.RegraDescontoTabela = new System.Collections.Generic.HashSet<RegraDescontoTabela>();
        }
    
        [Key]
        public int ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        /// <summary>
        /// Status is a raw byte with no enum mapped in this class.
        /// </summary>
        public byte Status { get; set; }
        public int EmpresaID { get; set; }

        /// <summary>
        /// Rejects a null, empty or over-80-character name. In the message, {0} and {1} get the
        /// field name and the limit.
        /// </summary>
        [Required]
        [StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Nome { get; set; }

        public virtual ICollection<RegraDescontoCategoria> RegraDescontoCategoria { get; set; }
        public virtual ICollection<RegraDescontoEstabelecimento> RegraDescontoEstabelecimento { get; set; }
        public virtual ICollection<RegraDescontoItem> RegraDescontoItem { get; set; }
        public virtual ICollection<RegraDescontoColaborador> RegraDescontoColaborador { get; set; }
        public virtual ICollection<RegraDescontoTabela> RegraDescontoTabela { get; set; }
        public virtual Models.dbo.Empresa Empresa { get; set; }
    }
}
