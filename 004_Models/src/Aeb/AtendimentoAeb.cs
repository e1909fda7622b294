/*
 * Entity Framework entity mapped to Aeb.Atendimento, describing a numbered range of tables or
 * tickets. Each range belongs to a room, an attendance type and an establishment, each reachable
 * through a navigation property, and Ativo marks whether the range is in use.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.dbo;

namespace Models.Aeb
{
    /// <summary>
    /// A table or ticket of an establishment (numbered from De to Ate), of an AtendimentoTipo.
    /// </summary>
    [Table("Aeb.Atendimento")]
    public class AtendimentoAeb
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public int AmbienteID { get; set; }
        /// <summary>
        /// Ate is the upper end of the range that starts at De.
        /// </summary>
        public int Ate { get; set; }
        public int AtendimentoTipoID { get; set; }
        public bool Ativo { get; set; }
        public string Codigo { get; set; }
        public int De { get; set; }
        public int EmpresaID { get; set; }
        public long EstabelecimentoID { get; set; }
        public string Senha { get; set; }

        public virtual Ambiente Ambiente { get; set; }
        public virtual AtendimentoTipo AtendimentoTipo { get; set; }
        public virtual Estabelecimento Estabelecimento { get; set; }

        /// <summary>
        /// These NotMapped members are not saved in the table: three carry related GUIDs as text,
        /// and Lote is a flag kept only in memory.
        /// </summary>
        [NotMapped]
        public string AmbienteGuid { get; set; }
        [NotMapped]
        public string AtendimentoTipoGuid { get; set; }
        [NotMapped]
        public string EstabelecimentoGuid { get; set; }
        [NotMapped]
        public bool Lote { get; set; }
    }
}
