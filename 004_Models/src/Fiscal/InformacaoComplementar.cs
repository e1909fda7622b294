/*
 * Entity Framework mapping of a complementary-information entry in Fiscal.InformacaoComplementar.
 * It holds a required code of at most 30 characters and a required description, per company.
 * Unlike the other fiscal models here, it declares no navigation properties and no formatted date
 * properties.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Fiscal
{
    /// <summary>
    /// Informação Complementar
    /// </summary>
    [TrackChanges("Informação Complementar", "Fiscal/InformacaoComplementar")]
    [Table("Fiscal.InformacaoComplementar")]
    public class InformacaoComplementar
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        [Required()]
        [StringLength(30, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        [Display(Name = "Código", Description = "Código")]
        public string Codigo { get; set; }

        [Required()]
        [Display(Name = "Descrição", Description = "Descrição")]
        public string Descricao { get; set; }

        public int EmpresaID { get; set; }
    }
}
