/*
 * Maps a company's document type to the Financeiro.TipoDocumento table through Entity Framework,
 * with a required name of at most 80 characters and a required code of at most 30, and carries
 * TrackChanges with a label and a route. CodigoNome joins the two for display and is not stored.
 */
using System.Data.Entity;
using System.Data.Entity.Spatial;
using System.Data.Entity.ModelConfiguration.Conventions;
using System;
using Models;
using Models.dbo;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Enumerador.Seguranca; 

namespace Models.Financeiro
{
    [Table("Financeiro.TipoDocumento"), TrackChanges("Tipo de Documento", "/Financeiro/TipoDocumento")]
	public class TipoDocumento    
	{
        [Key ]
        public long ID { get; set; } // ID (Primary key)

        /// <summary>
        /// Nosso identificador único global
        /// </summary>  
        public System.Guid GUID { get; set; }


        /// <summary>
        /// Data de Inclusão
        /// </summary>  
        public System.DateTime Inclusao { get; set; }


        /// <summary>
        /// Data última alteração
        /// </summary>  
        public System.DateTime Edicao { get; set; }


        public int EmpresaID { get; set; }


        /// <summary>
        /// The ErrorMessage placeholders take the field name as {0} and the limit as {1}, so an
        /// 85-character name is rejected with the limit shown as 80.
        /// </summary>
        [Required, StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Nome { get; set; } // Nome (length: 80)


        [Required, Display(Description = "Código"), StringLength(30, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Codigo { get; set; } // Codigo (length: 30)


        #region [ Rotina de Navegação - Relacionamento com as tabelas ]
        public virtual Models.dbo.Empresa Empresa { get; set; }


        [NotMapped]
        public string CodigoNome
        {
            get
            {
                // Built on each read and never stored; Codigo "NF" with Nome "Nota" gives "NF
                // Nota", and a null Nome yields "NF " with the trailing space.
                return $"{ this.Codigo } { this.Nome }";
            }
        }
        #endregion
    }
}
