/*
 * Maps a company's task priority to CRM.Prioridade, with a required name of up to 80 characters
 * and a required colour.
 */
using Models.dbo;
using System;
using System.Data.Entity;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Crm
{
    [Table("CRM.Prioridade")]
    [TrackChanges("Prioridade Tarefas", "CRM/Prioridade")]
    public class Prioridade
    {
        [Key]
        public long ID { get; set; }

        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }

        public DateTime Edicao { get; set; }

        public int EmpresaID { get; set; }

        [Required]
        [StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Nome { get; set; }

        [Required]
        public string Cor { get; set; }

        /// <summary>
        /// Tipo and Tempo are optional; Tempo is an Int16, so when set it holds -32768 to 32767.
        /// </summary>
        public byte? Tipo { get; set; }

        public Int16? Tempo { get; set; }

        public virtual Empresa Empresa { get; set; }

    }
}
