/*
 * Entity for table Gerencia.AssinaturaOcorrencia: a dated, titled note on one Assinatura, made by
 * a user and carrying a Tipo code. It can optionally be tied to a Crm Tarefa through TarefaID.
 */
using Enumerador.Gerencia;
using Models.Crm;
using Models.Seguranca;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Gerencia
{
    [Table("Gerencia.AssinaturaOcorrencia")]
    public class AssinaturaOcorrencia
    {
        [Key]
        public long ID { get; set; }
        public DateTime Data { get; set; }
        public long AssinaturaID { get; set; }
        public string UsuarioID { get; set; }
        public string Titulo { get; set; }
        public string Descricao { get; set; }
        /// <summary>
        /// Null when the occurrence has no task; the Tarefa navigation then stays null as well.
        /// </summary>
        public long? TarefaID { get; set; }
        public byte Tipo { get; set; }

        #region Relacionamentos
        public virtual Assinatura Assinatura { get; set; }
        public virtual Usuario Usuario { get; set; }

        public virtual Tarefa Tarefa { get; set; }
        #endregion

        #region Não Mapeados
        /// <summary>
        /// Description of Tipo, read through GenericEnum&lt;AssinaturaOcorrenciaTipo&gt;. It is
        /// computed on read and is not a column.
        /// </summary>
        [NotMapped]
        public string TipoNome { get { return Enumerador.GenericEnum<AssinaturaOcorrenciaTipo>.GetDescription((int)this.Tipo); } }
        #endregion
    }
}
