/*
 * Entity for table Movimentacao.AtualizaPreco: a record naming a file (required, at most 80
 * characters) and a Preco reached through PrecoID, with a status byte and notes, owning
 * AtualizaPrecoItem rows. Its text date properties format and parse with the current thread
 * culture, unlike the fixed pt-BR handling in Secao, SubCategoria, Tamanho and TrocaDevolucao.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Enumerador;
using Enumerador.Movimentacao;

namespace Models.Movimentacao
{
    [TrackChanges("Tara", "Movimentacao/AtualizaPreco")]
    [Table("Movimentacao.AtualizaPreco")]
    public class AtualizaPreco
    {

        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public int EmpresaID { get; set; }

        [Required]
        [StringLength(maximumLength: 80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string NomeArquivo { get; set; }

        public int PrecoID { get; set; }

        public byte Situacao { get; set; }

        public string Observacoes { get; set; }

        public Models.dbo.Empresa Empresa { get; set; }

        /// <summary>
        /// ForeignKey ties the Preco navigation to the PrecoID column.
        /// </summary>
        [ForeignKey("PrecoID")]
        public virtual Preco Preco { get; set; }

        public virtual ICollection<AtualizaPrecoItem> AtualizaPrecoItem { get; set; }

        public AtualizaPreco()
        {
            AtualizaPrecoItem = new HashSet<AtualizaPrecoItem>();
        }

        [NotMapped]
        public string InclusaoFormatado
        {
            get
            {
                // ToShortDateString drops the time, so writing this text back through the setter
                // sets Inclusao to midnight of that day.
                return Inclusao.ToShortDateString();
            }
            set
            {
                // Parses with the current culture, day-first under pt-BR but month-first under
                // en-US; null gives DateTime.MinValue and unparsable text throws FormatException.
                Inclusao = Convert.ToDateTime(value);
            }
        }

        [NotMapped]
        public string EdicaoFormatado
        {
            get
            {
                return Edicao.ToShortDateString();
            }
            set
            {
                Edicao = Convert.ToDateTime(value);
            }
        }

        [NotMapped]
        public string SituacaoNome
        {
            get
            {
                return GenericEnum<AtualizaPrecoStatusTipo>.GetDescription(Situacao);
            }
        }
    }
}
