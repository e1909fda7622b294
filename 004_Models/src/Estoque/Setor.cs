/*
 * Stock sector entity tied to one establishment and company, marked with TrackChanges under the
 * given label and path, with SkipTracking markers on some fields. Unmapped helpers render Inclusao
 * and Edicao as day/month/year 24-hour text and parse such text back under pt-BR. Another unmapped
 * helper carries an establishment GUID as text, and a third turns Ativo into a Sim/Não label.
 */
namespace Models.Estoque
{
    using Enumerador;
    using Enumerador.Seguranca;
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using Enumerador.Geral;

    [TrackChanges("Setor", "Estoque/Setor")]
    [Table("Estoque.Setor")]
    public class Setor
    {
        public Setor()
        {

          
        }

        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        [Required]
        [SkipTracking(false)]
        [Display(Description = "Estabelecimento")]
        public long EstabelecimentoID { get; set; }
        /// <summary>
        /// MaxLength sets the column size and a validation limit, so a Nome over 80 characters
        /// fails validation. Codigo and Sigla are capped at 30 and 8 characters in the same way.
        /// </summary>
        [Required]
        [MaxLength(80)]
        public string Nome { get; set; }
        [Display(Description = "Código")]
        [MaxLength(30)]
        public string Codigo { get; set; }
        [MaxLength(8)]
        public string Sigla { get; set; }
        [SkipTracking]
        public bool PadraoVenda { get; set; }
        [SkipTracking]
        public bool UtilizarNaCompra { get; set; }
        [SkipTracking(AuditoriaCampoTipo.NaoAuditar)]
        public bool Ativo { get; set; }

        public virtual Models.dbo.Estabelecimento Estabelecimento { get; set; }
        public virtual Models.dbo.Empresa Empresa { get; set; }
        
        [NotMapped]
        public string InclusaoFormatado { get
            {
                // HH is the 24-hour clock, so half past two in the afternoon shows as 14:30:00.
                return this.Inclusao.ToString("dd/MM/yyyy HH:mm:ss");
            }

           set
            {
                // The text is read as pt-BR (day first), whatever the current culture, so the
                // getter's text reads back the same; null yields DateTime.MinValue.
                this.Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR"));
            }
        }

        [NotMapped]
        public string EdicaoFormatado
        {
            get
            {
                return this.Edicao.ToString("dd/MM/yyyy HH:mm:ss");
            }
            set
            {
                this.Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR"));
            }
        }

        /// <summary>
        /// Not stored, and nothing in this class reads or fills it.
        /// </summary>
        [NotMapped]
        public string EstabelecimentoGuid { get; set; }

        [NotMapped]
        public string AtivoFormatado
        {
            get
            {
                if (!this.Ativo)
                    return "Não";
                else
                    return "Sim";
            }
        }
    }
}
