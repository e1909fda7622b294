/*
 * Maps a company's manufacturer record, with length-checked Codigo and Nome, to
 * Movimentacao.Fabricante, plus text views of its timestamps.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [TrackChanges("Fabricante", "Movimentacao/Fabricante")]
    [Table("Movimentacao.Fabricante")]
    public class Fabricante
    {
        //Atributos
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        [StringLength(30, ErrorMessage = "Limite do campo {0} é {1} caracteres"), Display(Description = "Código")]
        public string Codigo { get; set; }
        public int EmpresaID { get; set; }
        [Required]
        [StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Nome { get; set; }

        //Relacionamento
        public virtual Models.dbo.Empresa Empresa { get; set; }

        //Não mapeados
        [NotMapped]
        public string InclusaoFormatado { get { return this.Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); } set { this.Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); } }
        [NotMapped]
        public string EdicaoFormatado { get { return this.Edicao.ToString("dd/MM/yyyy HH:mm:ss"); } set { this.Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); } }
    }
}
