/*
 * Joins a Comissao to an Estabelecimento, one row per pair, with navigations to both. The
 * NotMapped GUID and name strings live only in memory and hold the GUIDs as text rather than as
 * Guid values.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.dbo;

namespace Models.Financeiro
{
    [Table("Financeiro.ComissaoEstabelecimento")]
    public class ComissaoEstabelecimento
    {
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int ComissaoID { get; set; }
        /// <summary>
        /// The two key columns differ in type: ComissaoID is int, while EstabelecimentoID is long.
        /// </summary>
        public long EstabelecimentoID { get; set; }

        //NAVEGAÇÃO
        public virtual Comissao Comissao { get; set; }
        public virtual Estabelecimento Estabelecimento { get; set; }

        //EXTRA
        [NotMapped]
        public string ComissaoGuid { get; set; }
        [NotMapped]
        public string EstabelecimentoGuid { get; set; }
        /// <summary>
        /// A NotMapped name with a Display description. It is neither loaded nor saved, so it stays
        /// null unless other code fills it.
        /// </summary>
        [NotMapped]
        [Display(Description = "Estabelecimento")]
        public string EstabelecimentoNome { get; set; }
    }
}
