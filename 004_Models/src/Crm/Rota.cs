/*
 * Maps a company's route to CRM.Rota. Each route holds its name, code, date, assigning person,
 * weekday switches, and the workflow and process its tasks use. Ordered task stops are RotaItem
 * rows and participants are RotaParticipantes rows, both started empty by the constructor.
 */
using Models.dbo;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace Models.Crm
{
    [Table("CRM.Rota")]
    [TrackChanges("Rota", "CRM/Rota")]
    public class Rota
    {
        public Rota()
        {
            RotaItem = new HashSet<RotaItem>();
            RotaParticipantes = new HashSet<RotaParticipantes>();
        }

        [Key]
        public long ID { get; set; }

        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }

        public DateTime Edicao { get; set; }

        public int EmpresaID { get; set; }

        [Required]
        [Display(Description = "Nome")]
        public string Nome { get; set; }

        public string Codigo { get; set; }

        public DateTime Data { get; set; }

        /// <summary>
        /// Non-nullable, so every route has an Alocador; EF pairs it with that Pessoa navigation by
        /// name.
        /// </summary>
        public long AlocadorID { get; set; }

        /// <summary>
        /// One switch per weekday; any combination, including none, can be stored.
        /// </summary>
        public bool Segunda { get; set; }

        public bool Terca { get; set; }

        public bool Quarta { get; set; }

        public bool Quinta { get; set; }

        public bool Sexta { get; set; }

        public bool Sabado { get; set; }

        public bool Domingo { get; set; }

        public string TarefaNome { get; set; }

        public long FluxoTrabalhoID { get; set; }

        public long ProcessoID { get; set; }

        public virtual Pessoa Alocador { get; set; }

        public virtual Empresa Empresa { get; set; }

        public virtual FluxoTrabalho FluxoTrabalho { get; set; }

        public virtual Processo Processo { get; set; }

        public virtual ICollection<RotaItem> RotaItem { get; set; }

        public virtual ICollection<RotaParticipantes> RotaParticipantes { get; set; }

    }
}
