/*
 * Entity for table Estoque.Contagem: a named record dated by Data that ties a responsible Pessoa,
 * a sector and an establishment together and owns its ContagemItem rows. Situacao is stored as a
 * byte and shown through SituacaoNome, which looks up ContagemSituacao text on every read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Enumerador;
using Enumerador.Estoque;
using Enumerador.Financeiro;
using Enumerador.Seguranca;
namespace Models.Estoque
{
    [TrackChanges("Contagem", "Estoque/Contagem")]
    [Table("Estoque.Contagem")]
    public class Contagem
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public DateTime Data { get; set; }

        public int EmpresaID { get; set; }
        public String Nome { get; set; }
        public long ResponsavelID { get; set; }
        public long SetorID { get; set; }
        /// <summary>
        /// Nullable, so a Contagem can be saved with no DispositivoID; the other foreign keys here
        /// are plain long and always hold a value, 0 if never set.
        /// </summary>
        public Nullable<int> DispositivoID { get; set; }

        public long EstabelecimentoID { get; set; }

        [Display(Description = "Observação")]
        public string Observacao { get; set; }

        [Display(Description = "Situação")]
        [SkipTracking(AuditoriaCampoTipo.EdicaoRelatorio, typeof(ContagemSituacao))]
        public byte Situacao { get; set; }

        public virtual Setor Setor { get; set; }
        public virtual Models.dbo.Empresa Empresa { get; set; }
        public virtual Models.dbo.Estabelecimento Estabelecimento { get; set; }
        public virtual Models.dbo.Pessoa Responsavel { get; set; }
        public virtual ICollection<ContagemItem> ContagemItem { get; set; }

        public Contagem()
        {
            // Starts empty, never null on a new Contagem, so items can be added straight away.
            ContagemItem = new HashSet<ContagemItem>();
        }

        [NotMapped]
        public string SituacaoNome
        {
            get
            {
                // Passes the raw byte on each read, so the text always follows the current
                // Situacao.
                return GenericEnum<ContagemSituacao>.GetDescription(Situacao);
            }
        }
    }
}
