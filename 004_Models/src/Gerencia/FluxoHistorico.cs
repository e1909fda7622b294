/*
 * Entity for table Gerencia.FluxoHistorico: a history entry on one Fluxo, with a Tipo code, a
 * description and the Pessoa who created it. TipoNome gives the text for Tipo.
 */
using Enumerador.Gerencia;
using Models.dbo;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Gerencia
{
    [Table("Gerencia.FluxoHistorico")]
    public class FluxoHistorico
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long FluxoID { get; set; }
        public byte Tipo { get; set; }
        public long CriadoPorID { get; set; }
        public string Descricao { get; set; }

        #region Relacionamentos
        public virtual Fluxo Fluxo { get; set; }
        public virtual Pessoa CriadoPor { get; set; }
        #endregion

        #region Não mapeados
        /// <summary>
        /// Description of Tipo, read through GenericEnum&lt;FluxoHistoricoTipo&gt;. LeadHistorico
        /// reads its own Tipo through the same enum.
        /// </summary>
        [NotMapped]
        public string TipoNome { get { return Enumerador.GenericEnum<FluxoHistoricoTipo>.GetDescription((int)this.Tipo); } }
        #endregion
    }
}
