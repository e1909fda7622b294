/*
 * Entity mapped to the Aeb.AtendimentoTipo table: a named attendance type owned by one company
 * through EmpresaID and Empresa, with a byte Tipo code.
 */
using Enumerador.Aeb;
using Models.dbo;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace Models.Aeb
{
    [Table("Aeb.AtendimentoTipo")]
    public class AtendimentoTipo
    {
        [Key]
        public int ID { get; set; }

        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }

        public DateTime Edicao { get; set; }

        public int EmpresaID { get; set; }

        public string Nome { get; set; }

        public byte Tipo { get; set; }

        public virtual Empresa Empresa { get; set; }

        /// <summary>
        /// Read-only and not mapped, so it is never stored and is recomputed from Tipo's enum
        /// description on each read.
        /// </summary>
        [NotMapped]
        public string TipoNome { get { return Enumerador.GenericEnum<TipoAtendimento>.GetDescription(this.Tipo); } }
    }
}
