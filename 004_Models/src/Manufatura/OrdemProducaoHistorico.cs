/*
 * Maps one history entry of a production order: a free-text description tied by OrdemProducaoID to
 * its order and by PessoaID to a person, both reachable through navigation properties.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.dbo;

namespace Models.Manufatura
{
    [Table("Manufatura.OrdemProducaoHistorico")]
    public class OrdemProducaoHistorico
    {
        [Key]
        public int ID { get; set; }

        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }

        public DateTime Edicao { get; set; }

        public int OrdemProducaoID { get; set; }

        public long PessoaID { get; set; }

        public string Descricao { get; set; }

        public virtual OrdemProducao OrdemProducao { get; set; }

        public virtual Pessoa Pessoa { get; set; }
    }
}
