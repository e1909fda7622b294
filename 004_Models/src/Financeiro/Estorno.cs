/*
 * Maps a Financeiro.Estorno row for a company and establishment, holding a total, a reason, an
 * authorising user key and a count of accounts, and linked to many ContaPagamento rows. The
 * constructor starts ContaPagamentos as an empty HashSet, and TipoNome describes Tipo through
 * GenericEnum<ContaTipo>.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.dbo;

namespace Models.Financeiro
{
    [Table("Financeiro.Estorno")]
    public class Estorno
    {
        [Key]
        public long ID { get; set; }

        public System.Guid GUID { get; set; }

        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }

        public int EmpresaID { get; set; } 

        public long EstabelecimentoID { get; set; }

        public byte Tipo { get; set; }

        [Required]
        public decimal Total { get; set; }

        public string UsuarioAutorizacaoID { get; set; }

        public string Motivo { get; set; }

        /// <summary>
        /// Stored on its own; nothing here keeps it equal to the size of ContaPagamentos.
        /// </summary>
        public int QtdeContas { get; set; }

        public virtual Empresa  Empresa { get; set; }
        public virtual Estabelecimento Estabelecimento { get; set; }

        public virtual Seguranca.Usuario UsuarioAutorizacao { get; set; }

        public virtual ICollection<ContaPagamento> ContaPagamentos { get; set; }

        public Estorno()
        {
            ContaPagamentos = new HashSet<ContaPagamento>();
        }

        [NotMapped]
        public string TipoNome
        {
            get { return Enumerador.GenericEnum<Enumerador.Financeiro.ContaTipo>.GetDescription(Tipo); }
        }
    }
}
