/*
 * Maps a per-company service-order priority to Movimentacao.OrdemServicoPrioridade. The class is
 * marked for change tracking under a label and a path, and Nome is required.
 */
using Enumerador.Seguranca;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [Table("Movimentacao.OrdemServicoPrioridade")]
    [TrackChanges("Prioridade O.S", "Movimentacao/OrdemServicoPrioridade")]
    public class OrdemServicoPrioridade
    {
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        [Required]
        public string Nome { get; set; }
    }
}
