/*
 * Link row pairing one Veiculo with one Pessoa held as Condutor. Veiculo.VeiculoCondutor collects
 * these rows, and VeiculoID and CondutorID match the two navigation properties by name.
 */
using Models.dbo;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Frota
{
    [Table("Frota.VeiculoCondutor")]
    public class VeiculoCondutor
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long VeiculoID { get; set; }
        public long CondutorID { get; set; }
        // Relacionamento
        public virtual Veiculo Veiculo { get; set; }
        public virtual Pessoa Condutor { get; set; }
    }
}
