/*
 * Maps a survey question to CRM.Pergunta, holding its company, type and text, with its answer
 * options in PerguntaItem rows. The constructor starts the option set empty, so Opcoes and code
 * that adds options never meet null. TipoNome and Opcoes are read-only, unmapped text for display.
 */
using Enumerador.CRM;
using Models.dbo;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Enumerador.Seguranca;
using Enumerador;

namespace Models.Crm
{
    [Table("CRM.Pergunta")]
    [TrackChanges("Pergunta", "CRM/Pergunta")]
    public class Pergunta
    {
        public Pergunta()
        {
            PerguntaItem = new HashSet<PerguntaItem>();
        }

        [Key]
        public long ID { get; set; }

        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }

        public DateTime Edicao { get; set; }

        public int EmpresaID { get; set; }

        /// <summary>
        /// Byte holding a PerguntaTipo value, shown as text by TipoNome.
        /// </summary>
        [SkipTracking(AuditoriaCampoTipo.ENUM, typeof(PerguntaTipo))]
        public byte Tipo { get; set; }

        [SkipTracking(AuditoriaCampoTipo.BOOLEANO)]
        [Display(Description = "Obrigatório descrição do 'Outro/a'?")]
        public bool ObrigatorioDescricao { get; set; }

        [Required]
        [StringLength(300, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        [Display(Description = "Nome")]
        public string Nome { get; set; }

        public virtual Empresa Empresa { get; set; }

        public virtual ICollection<PerguntaItem> PerguntaItem { get; set; }

        #region Formatacao

        [Display(Description = "Tipo")]
        [NotMapped]
        public string TipoNome
        {
            get { return GenericEnum<PerguntaTipo>.GetDescription((int)this.Tipo); }
        }

        [NotMapped]
        public string Opcoes
        {
            get
            {
                // With no options this returns Nenhum. Otherwise the option names are joined with
                // a bare comma in collection order, e.g. options Sim and Não give Sim,Não.
                if (this.PerguntaItem.Any() == false)
                    return "Nenhum";

                return string.Join(",", this.PerguntaItem.Select(x => x.Nome));
            }
        }

        #endregion Formatacao
    }
}
