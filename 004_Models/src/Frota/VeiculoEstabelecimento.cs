/*
 * Link row pairing one Veiculo with one Estabelecimento by their IDs.
 * Veiculo.VeiculoEstabelecimento collects these rows, so one vehicle can be tied to several
 * Estabelecimento rows, and one Estabelecimento to several vehicles.
 */
using Models.dbo;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Frota
{
    [Table("Frota.VeiculoEstabelecimento")]
    public class VeiculoEstabelecimento
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long VeiculoID { get; set; }
        public long EstabelecimentoID { get; set; }
        // Relacionamento
        public virtual Veiculo Veiculo { get; set; }
        public virtual Estabelecimento Estabelecimento { get; set; }
    }
}
