/*
 * Maps a named document template owned by a company to CRM.ModeloDocumento; FluxoTrabalho and
 * Processo point at it through their Modelo navigation.
 */
using Models.dbo;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using Enumerador.CRM;

namespace Models.Crm
{
    [Table("CRM.ModeloDocumento")]
    [TrackChanges("Modelo de Documento", "CRM/ModeloDocumento")]
    public class ModeloDocumento
    {
        [Key]
        public long ID { get; set; }

        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }

        public DateTime Edicao { get; set; }

        [Required]
        [StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Nome { get; set; }

        /// <summary>
        /// Conteudo has no length limit here, unlike Nome, which is required and capped at 80
        /// characters.
        /// </summary>
        [SkipTracking(false)]
        public String Conteudo { get; set; }

        public int EmpresaID { get; set; }



        public virtual Empresa Empresa { get; set; }

    }
}
