/*
 * Holds one vacation period for a person of a company as a start and an end date, with unmapped
 * properties that format each date for display.
 */
namespace Models.Ponto
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("Ponto.Ferias")]
    public class Ferias
    {
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        public long PessoaID { get; set; }
        public DateTime DataInicio { get; set; }
        public DateTime DataFim { get; set; }
        
        public virtual Models.dbo.Empresa Empresa { get; set; }
        public virtual Models.dbo.Pessoa Pessoa { get; set; }

        /// <summary>
        /// Recomputed from DataInicio on each read using the current culture's short date pattern;
        /// DataFimFormatada does the same for DataFim.
        /// </summary>
        [NotMapped]
        public string DataInicioFormatada
        {
            get { return DataInicio.ToShortDateString(); }
        }
        [NotMapped]
        public string DataFimFormatada
        {
            get { return DataFim.ToShortDateString(); }
        }
    }
}
