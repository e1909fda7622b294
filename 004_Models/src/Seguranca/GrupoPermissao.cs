namespace Models.Seguranca
{
    using Microsoft.AspNet.Identity.EntityFramework;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// Permission group of a company, stored as an Identity role (AspNetRoles, discriminator
    /// GrupoPermissao). Name carries the Id after the description so two companies can hold
    /// groups of the same Descricao; access is limited to the ticked week days and hours.
    /// </summary>
    [TrackChanges("Grupo Permissão", "/Seguranca/GrupoPermissao")]
    public class GrupoPermissao : IdentityRole
    {
        public GrupoPermissao()
        {
            GrupoPermissaoEstabelecimento = new HashSet<GrupoPermissaoEstabelecimento>();
        }

        [Required]
        [Display(Name = "Descrição")]
        public string Descricao { get; set; }
        public TimeSpan AcessoHoraInicio { get; set; }
        public TimeSpan AcessoHoraFim { get; set; }
        public bool AcessoDomingo { get; set; }
        public bool AcessoSegunda { get; set; }
        public bool AcessoTerca { get; set; }
        public bool AcessoQuarta { get; set; }
        public bool AcessoQuinta { get; set; }
        public bool AcessoSexta { get; set; }
        public bool AcessoSabado { get; set; }
        public int EmpresaID { get; set; }

        public virtual ICollection<GrupoPermissaoEstabelecimento> GrupoPermissaoEstabelecimento { get; set; }

        /// <summary>Id of the group whose authorisations a new group copies.</summary>
        [NotMapped]
        public string Clonar { get; set; }

        [NotMapped]
        public string AcessoHoraInicioFormatado
        {
            get { return AcessoHoraInicio.ToString(@"hh\:mm"); }
            set { AcessoHoraInicio = TimeSpan.Parse(value); }
        }

        [NotMapped]
        public string AcessoHoraFimFormatado
        {
            get { return AcessoHoraFim.ToString(@"hh\:mm"); }
            set { AcessoHoraFim = TimeSpan.Parse(value); }
        }
    }
}
