/*
 * Entity Framework entity mapped to Aeb.Observacao, holding a standard note's code and text for a
 * company and, optionally, one establishment.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.dbo;

namespace Models.Aeb
{
    /// <summary>
    /// A standard note that can be attached to order lines.
    /// </summary>
    [Table("Aeb.Observacao")]
    public class Observacao
    {
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public string Codigo { get; set; }
        public string Descricao { get; set; }
        public int EmpresaID { get; set; }
        /// <summary>
        /// Nullable, so a note may belong to no single establishment; in that case Estabelecimento
        /// is null.
        /// </summary>
        public long? EstabelecimentoID { get; set; }

        public virtual Estabelecimento Estabelecimento { get; set; }

        [NotMapped]
        public string EstabelecimentoGuid { get; set; }
    }
}
