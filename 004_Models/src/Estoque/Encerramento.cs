/*
 * Maps one row of table Estoque.Encerramento: a DataEncerramento date and a user string recorded
 * for one Empresa and Estabelecimento, tagged with TrackChanges and SkipTracking like the other
 * entities here.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Enumerador.Seguranca;
using Models.dbo;


namespace Models.Estoque
{
    [TrackChanges("Encerramento", "Estoque/Encerramento")]
    [Table("Estoque.Encerramento")]
    public class Encerramento
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public int EmpresaID { get; set; }

        [SkipTracking(false)]
        public long EstabelecimentoID { get; set; }

        /// <summary>
        /// A plain string with no navigation property, unlike the Usuario link on Balanco.
        /// </summary>
        [SkipTracking(false)]
        public string Usuario { get; set; }

        /// <summary>
        /// Non-nullable, so a new object holds DateTime.MinValue until it is set.
        /// </summary>
        [Display(Name = "Data Encerramento", Description = "Data Encerramento")]
        [SkipTracking(AuditoriaCampoTipo.Data)]
        public DateTime DataEncerramento { get; set; }


        public virtual Empresa Empresa { get; set; }

        public virtual Estabelecimento Estabelecimento { get; set; }
    }

}
