/*
 * Maps one row of table Estoque.Fechamento: a short Status, an int Periodo and a PeriodoData date
 * for one Empresa and Estabelecimento, owning a FechamentoItem collection that starts empty on
 * each new object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Estoque
{
    [TrackChanges("Fechamento", "Estoque/Fechamento")]
    [Table("Estoque.Fechamento")]
    public class Fechamento
    {
        public Fechamento()
        {
            this.FechamentoItem = new HashSet<FechamentoItem>();
        }

        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        /// <summary>
        /// A short code; no description helper is declared for it here, unlike the Situacao fields
        /// elsewhere.
        /// </summary>
        public short Status { get; set; }

        public int EmpresaID { get; set; }
        public long EstabelecimentoID { get; set; }
        /// <summary>
        /// NotMapped, so this string is carried on the object but never saved.
        /// </summary>
        [NotMapped]
        public string EstabelecimentoGuid { get; set; }

        /// <summary>
        /// Periodo and PeriodoData are stored separately; nothing here keeps them in step.
        /// </summary>
        public int Periodo { get; set; }
        public DateTime PeriodoData { get; set; }
        

        public virtual Models.dbo.Empresa Empresa { get; set; }
        public virtual Models.dbo.Estabelecimento Estabelecimento { get; set; }
        public virtual ICollection<FechamentoItem> FechamentoItem { get; set; }
    }
}
