/*
 * Maps one line of a batch template: an item and quantity with entry and exit sectors, a person,
 * an area and a priority id. Only the item, the person and the parent template have navigation
 * properties.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.dbo;
using Models.Movimentacao;

namespace Models.Manufatura
{
    [Table("Manufatura.ModeloLoteOrdemProducaoItem")]
    public class ModeloLoteOrdemProducaoItem
    {
        [Key]
        public int ID { get; set; }

        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }

        public DateTime Edicao { get; set; }

        public int ModeloLoteOrdemProducaoID { get; set; }

        public long ItemID { get; set; }

        public decimal Qde { get; set; }

        [SkipTracking(false)]
        public long SetorEntradaID { get; set; }

        [SkipTracking(false)]
        public long SetorSaidaID { get; set; }

        public long PessoaID { get; set; }

        public int ManufaturaAreaID { get; set; }

        public int ManufaturaPrioridadeID { get; set; }

        public virtual ModeloLoteOrdemProducao ModeloLoteOrdemProducao { get; set; }

        public virtual Item Item { get; set; }

        public virtual Pessoa Pessoa { get; set; }

        // NotMapped
        [NotMapped]
        public DateTime Inicio { get; set; }

        // NotMapped
        [NotMapped]
        public string InicioHora { get; set; }

        /// <summary>
        /// PrevisaoConclusao and the Inicio fields above it are never stored. They carry a start
        /// time and a forecast time in memory, each as a DateTime plus a separate hour string, and
        /// an unset DateTime stays DateTime.MinValue.
        /// </summary>
        [NotMapped]
        public DateTime PrevisaoConclusao { get; set; }

        // NotMapped
        [NotMapped]
        public string PrevisaoConclusaoHora { get; set; }
    }
}
