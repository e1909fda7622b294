/*
 * Maps a company's product category, with its Codigo, Nome, Imagem text and Status, to
 * Movimentacao.Categoria. The Formatado properties turn Inclusao and Edicao into date text and
 * parse it back.
 */
using Enumerador.Movimentacao;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [TrackChanges("Categoria", "Movimentacao/Categoria")]
    [Table("Movimentacao.Categoria")]
    public class Categoria
    {
        //Atributos
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        [StringLength(30, ErrorMessage = "Limite do campo {0} é {1} caracteres"), Display(Description = "Código")]
        public string Codigo { get; set; }
        [Required]
        [StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Nome { get; set; }
        public string Imagem { get; set; }
        [SkipTracking(false)]
        public Byte Status { get; set; } = 0;

        //Relacionamento
        public Models.dbo.Empresa Empresa { get; set; }

        //Não mapeados
        [NotMapped]
        public string InclusaoFormatado { get { return this.Inclusao.ToShortDateString(); } set { this.Inclusao = Convert.ToDateTime(value); } }
        [NotMapped]
        public string EdicaoFormatado { get { return this.Edicao.ToShortDateString(); } set { this.Edicao = Convert.ToDateTime(value); } }
    }
}
