/*
 * Records the commission on one movement for a person, a department or both, with date,
 * percentage, value and situation. The movement key is required, while the person and department
 * keys are nullable.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.dbo;

namespace Models.Movimentacao
{
    /// <summary>
    /// The commission of one person (or department) on a movement.
    /// </summary>
    [Table("Movimentacao.MovimentoComissao")]
    public class MovimentoComissao
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public DateTime Data { get; set; }
        /// <summary>
        /// Percentual and Valor are stored separately, and nothing here derives one from the other.
        /// </summary>
        public decimal Percentual { get; set; }
        public long? PessoaID { get; set; }
        public byte Situacao { get; set; }
        public decimal Valor { get; set; }
        public int? DepartamentoID { get; set; }
        public long MovimentoID { get; set; }

        public virtual Departamento Departamento { get; set; }
        public virtual Pessoa Pessoa { get; set; }
        public virtual Movimento Movimento { get; set; }

        [NotMapped]
        public string PessoaNome { get; set; }
    }
}
