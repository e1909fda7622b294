/*
 * Records one change of position and salary for a person on a given date, linking the Cargo and
 * Pessoa rows through CargoID and PessoaID. Salario is a decimal, so amounts keep exact cents.
 */
namespace Models.RH
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("RH.AlteracaoCargoSalario")]
    public class AlteracaoCargoSalario
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public System.DateTime Data { get; set; }
        public long PessoaID { get; set; }
        public decimal Salario { get; set; }
        public Int32 CargoID { get; set; }

        public virtual Models.dbo.Cargo Cargo { get; set; }
        public virtual Models.dbo.Pessoa Pessoa { get; set; }
    }
}
