/*
 * Maps a named status row owned by an Empresa, tagged for TrackChanges with a label and a path,
 * and exposes both timestamps as dd/MM/yyyy HH:mm:ss text that can be set back.
 */
namespace Models.dbo
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using ViewModels;

    [TrackChanges("Situação de Participante", "/Cadastro/PessoaSituacao/")]
    public class PessoaSituacao
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }

        /// <summary>
        /// Nome is required with at most 80 characters, and the error message fills {0} with the
        /// field name and {1} with the limit.
        /// </summary>
        [Required, StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Nome { get; set; }

        public virtual Empresa Empresa { get; set; }

        /// <summary>
        /// The setter reads the text as pt-BR (day first) whatever the current culture, so it
        /// accepts the getter's dd/MM/yyyy text.
        /// </summary>
        [NotMapped]
        public string InclusaoFormatado
        {
            get{ return Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); }
            set{
                Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR"));
            }
        }
        
        [NotMapped]
        public string EdicaoFormatado
        {
            get{ return Edicao.ToString("dd/MM/yyyy HH:mm:ss"); }
            set{
                // Null sets Edicao to DateTime.MinValue, the same as the Inclusao setter does, and
                // text that cannot be parsed as a pt-BR date throws FormatException.
                Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR"));
            }
        }
    }
}
