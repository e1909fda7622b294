/*
 * Maps one row of table Estoque.Balanco through Entity Framework, the parent of the BalancoItem
 * rows in its BalancoItem collection. It links to an Empresa, an Estabelecimento, a responsible
 * Pessoa, a Setor and a Usuario, and keeps a start time, an optional end time and a byte state
 * code that SituacaoNome turns into text. Finalizar and Simples are NotMapped flags, so they
 * travel with the object but never reach the table.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.SqlClient;

using Enumerador.Estoque;
using Models.dbo;
using Models.Seguranca;

namespace Models.Estoque
{
    [Table("Estoque.Balanco")]
    public class Balanco
    {
        /// <summary>
        /// The collection starts as an empty HashSet, so items can be added to a new instance
        /// without a null check.
        /// </summary>
        public Balanco()
        {
            this.BalancoItem = new HashSet<BalancoItem>();
        }

        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public int EmpresaID { get; set; }

        /// <summary>
        /// A long can't be null, so [Required] never rejects a zero ID here.
        /// </summary>
        [Required]
        [SkipTracking(false)]
        [Display(Description = "Estabelecimento")]
        public long EstabelecimentoID { get; set; }

        public byte Situacao { get; set; }

        public long ResponsavelID { get; set; }

        public DateTime Inicio { get; set; }
        public DateTime? Fim { get; set; }

        public string Nome { get; set; }
        /// <summary>
        /// Stored as a byte, so it only holds 0 to 255.
        /// </summary>
        public byte Quantidade { get; set; }

        public long SetorID { get; set; }
        public long Contador1ID { get; set; }
        /// <summary>
        /// Only Contador1ID is non-nullable; the second and third may stay null.
        /// </summary>
        public long? Contador2ID { get; set; }
        public long? Contador3ID { get; set; }

        public bool ZerarEstoque { get; set; }

        /// <summary>
        /// Held as a string, unlike the numeric keys beside it.
        /// </summary>
        public string UsuarioID { get; set; }

        public virtual Estabelecimento Estabelecimento { get; set; }

        public virtual Empresa Empresa { get; set; }

        [ForeignKey("ResponsavelID")]
        public virtual Pessoa Responsavel { get; set; }

        public virtual Setor Setor { get; set; }

        public virtual Usuario Usuario { get; set; }

        public virtual ICollection<BalancoItem> BalancoItem { get; set; }

        [NotMapped]
        public string SituacaoNome
        {
            // Not stored: recomputed on each read from the byte code through GenericEnum over
            // BalancoSituacao.
            get { return Enumerador.GenericEnum<BalancoSituacao>.GetDescription(Situacao); }
        }

        [NotMapped]
        public bool Finalizar { get; set; }

        [NotMapped]
        public bool Simples { get; set; }

    }
}
