/*
 * Join row linking one user to one FluxoTrabalho in CRM.FluxoTrabalhoUsuario, reached from the
 * workflow's FluxoTrabalhoUsuario collection.
 */
using Enumerador.CRM;
using Enumerador.dbo;
using Infra;
using Models.dbo;
using Models.Seguranca;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Crm
{
    [Table("CRM.FluxoTrabalhoUsuario")]
    public class FluxoTrabalhoUsuario
    {
        [Key]
        public long ID { get; set; }

        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }

        public DateTime Edicao { get; set; }

        /// <summary>
        /// A string key, unlike the long keys of the other CRM rows; it pairs with the Usuario
        /// navigation by name.
        /// </summary>
        public string UsuarioID { get; set; }

        public long FluxoTrabalhoID { get; set; }


        public virtual Usuario Usuario { get; set; }

        public virtual FluxoTrabalho FluxoTrabalho { get; set; }
    }
}
