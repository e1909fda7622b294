/*
 * Licenca entity for an Empresa, linked to a Usuario and optionally to a Representante, with
 * LicencaModulo and LicencaPeriodo child rows below it. TipoNome gives the stored Tipo byte as
 * text through GenericEnum<TipoLicenca>.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Enumerador;
using Enumerador.Gerencia;
using Models.Seguranca;

namespace Models.Gerencia
{
    [Table("Gerencia.Licenca")]
    public class Licenca
    {
        /// <summary>
        /// Starts both child collections empty, so rows can be added to a new instance directly.
        /// </summary>
        public Licenca()
        {
            this.LicencaModulo = new HashSet<LicencaModulo>();
            this.LicencaPeriodo = new HashSet<LicencaPeriodo>();
        }

        [Key]
        public long ID { get; set; }
        public int EmpresaID { get; set; }
        /// <summary>
        /// UsuarioID is a string, unlike the numeric keys beside it, and pairs with the Usuario
        /// navigation property.
        /// </summary>
        public string UsuarioID { get; set; }
        public DateTime Inicio { get; set; }
        public DateTime? Conclusao { get; set; }
        public byte Tipo { get; set; }
        public long? RepresentanteID { get; set; }
        // Relacionamento
        public virtual Models.dbo.Empresa Empresa { get; set; }
        public virtual Models.Seguranca.Usuario Usuario { get; set; }
        public virtual Models.Gerencia.Representante Representante { get; set; }
        public virtual ICollection<LicencaModulo> LicencaModulo { get; set; }
        public virtual ICollection<LicencaPeriodo> LicencaPeriodo { get; set; }
        [NotMapped]
        public string TipoNome
        {
            get
            {
                return GenericEnum<TipoLicenca>.GetDescription(this.Tipo);
            }
        }
    }
}
