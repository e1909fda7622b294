/*
 * Entity Framework model of a company's e-mail template, with a required name, free-length content
 * and a kind, plus day-first text views of its timestamps.
 */
namespace Models.dbo
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// E-mail template of a company; Tipo (ModeloEmailTipo) decides which #tags# Conteudo may
    /// carry.
    /// </summary>
    [TrackChanges("Modelo de E-mail", "/Cadastro/ModeloEmail/")]
    public class ModeloEmail
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }

        /// <summary>
        /// Required rejects null, empty and whitespace-only names; longer than 80 characters fails
        /// with the field name and limit in the message.
        /// </summary>
        [Required, StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Nome { get; set; }
        /// <summary>
        /// No length attribute, so content of any size passes model validation.
        /// </summary>
        public string Conteudo { get; set; }
        /// <summary>
        /// A byte, so a value that matches no template kind can still be stored.
        /// </summary>
        public byte Tipo { get; set; }

        public virtual Empresa Empresa { get; set; }

        [NotMapped]
        public string InclusaoFormatado
        {
            get { return Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); }
            // Parses day first as pt-BR; null gives DateTime.MinValue, and empty text throws.
            set { Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }

        [NotMapped]
        public string EdicaoFormatado
        {
            get { return Edicao.ToString("dd/MM/yyyy HH:mm:ss"); }
            set { Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }
    }
}
