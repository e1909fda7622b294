/*
 * Maps a named batch template for production orders, owned by a company and bound to one
 * establishment. It holds its lines as ModeloLoteOrdemProducaoItem children through a navigation
 * collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.dbo;

namespace Models.Manufatura
{
    [Table("Manufatura.ModeloLoteOrdemProducao")]
    public class ModeloLoteOrdemProducao
    {
        public ModeloLoteOrdemProducao()
        {
            // Starting with an empty set means code can add lines to a new template without a null
            // check, before it is saved.
            this.ModeloLoteOrdemProducaoItem = new HashSet<ModeloLoteOrdemProducaoItem>();
        }

        [Key]
        public int ID { get; set; }

        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }

        public DateTime Edicao { get; set; }

        public int EmpresaID { get; set; }

        [Required]
        [StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Nome { get; set; }

        /// <summary>
        /// Non-nullable, unlike the establishment id on ModeloOrdemProducao, so a batch template
        /// always carries an establishment id.
        /// </summary>
        [SkipTracking(false)]
        public long EstabelecimentoID { get; set; }

        public virtual Estabelecimento Estabelecimento { get; set; }

        public virtual ICollection<ModeloLoteOrdemProducaoItem> ModeloLoteOrdemProducaoItem { get; set; }

        [NotMapped]
        public string InclusaoFormatado
        {
            get { return Inclusao.ToShortDateString(); }
            set { Inclusao = Convert.ToDateTime(value); }
        }
        [NotMapped]
        public string EdicaoFormatado
        {
            get { return Edicao.ToShortDateString(); }
            set { Edicao = Convert.ToDateTime(value); }
        }
    }
}
