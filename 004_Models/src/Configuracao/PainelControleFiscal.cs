/*
 * Holds the fiscal section of a company's control panel: path strings for saving, schemas and
 * several file kinds, an optional email-model link, three groups of notification settings, and
 * flags that make NCM, CEST or tax group mandatory on products. Its ID is not generated by the
 * database. It takes the same value as the owning PainelControle's ID, and the two are linked
 * through ForeignKey("ID") on both sides.
 */
using Models.Seguranca;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Infra;
using Enumerador.Seguranca;

namespace Models.Configuracao
{
    [Table("Configuracao.PainelControleFiscal")]
    public class PainelControleFiscal
    {
        /// <summary>
        /// DatabaseGeneratedOption.None means an insert must supply ID itself, and that value has
        /// to match an existing PainelControle ID for the one-to-one link to hold.
        /// </summary>
        [Key]
        [DatabaseGeneratedAttribute(DatabaseGeneratedOption.None)]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public string PathSalvar { get; set; }
        public string PathSchemas { get; set; }
        public string ArquivosPathNFe { get; set; }
        public string ArquivosPathCan { get; set; }
        public string ArquivosPathInu { get; set; }
        public string ArquivosPathDPEC { get; set; }
        public string ArquivosPathCCe { get; set; }
        public string ArquivosPathEvento { get; set; }

        /// <summary>
        /// Nullable, so no email model is needed. The Nome and GUID beside it are not stored and
        /// stay null unless code fills them.
        /// </summary>
        public long? DFeModeloEmailID { get; set; }
        [NotMapped]
        [Display(Description = "Fiscal - Modelo Email DFe")]
        public string DFeModeloEmailNome { get; set; }
        [NotMapped]
        public string DFeModeloEmailGUID { get; set; }

        /// <summary>
        /// Each notification group pairs a non-null master switch with nullable per-channel flags,
        /// where null is distinct from false, and strings that hold the users or email addresses
        /// for the alert and email channels.
        /// </summary>
        public bool NotificarCertificaoVencer { get; set; }

        /// <summary>
        /// As a nullable byte, the number of days in advance is either absent or between 0 and 255.
        /// </summary>
        public byte? NotificarCertificaoVencerDiasAntecedencia { get; set; }

        public bool? NotificarCertificaoVencerPorAlerta { get; set; }

        public string NotificarCertificaoVencerPorAlertaUsuarios { get; set; }

        public bool? NotificarCertificaoVencerPorEmail { get; set; }

        public string NotificarCertificaoVencerPorEmailEmails { get; set; }

        public bool NotificarDFeCanceladas { get; set; }

        public bool? NotificarDFeCanceladasPorAlerta { get; set; }

        public string NotificarDFeCanceladasPorAlertaUsuarios { get; set; }

        public bool? NotificarDFeCanceladasPorEmail { get; set; }

        public string NotificarDFeCanceladasPorEmailEmails { get; set; }

        public bool NotificarDFeAutorizadas { get; set; }

        public bool? NotificarDFeAutorizadasPorAlerta { get; set; }

        public string NotificarDFeAutorizadasPorAlertaUsuarios { get; set; }

        public bool? NotificarDFeAutorizadasPorEmail { get; set; }

        public string NotificarDFeAutorizadasPorEmailEmails { get; set; }

        [SkipTracking(AuditoriaCampoTipo.Booleano)]
        [Display(Description = "Fiscal - Obrigatório preencher campo NCM no produto")]
        public bool ProdutoNCMObrigatorio { get; set; }

        [SkipTracking(AuditoriaCampoTipo.Booleano)]
        [Display(Description = "Fiscal - Obrigatório preencher campo CEST no produto")]
        public bool ProdutoCESTObrigatorio { get; set; }

        [SkipTracking(AuditoriaCampoTipo.Booleano)]
        [Display(Description = "Fiscal - Obrigatório preencher campo Grupo Tributação no produto")]
        public bool ProdutoGrupoTributacaoObrigatorio { get; set; }

        /// <summary>
        /// Navigation back to the owning panel, matched on this same ID.
        /// </summary>
        [ForeignKey("ID")]
        public virtual PainelControle PainelControle { get; set; }

        [NotMapped]
        public string InclusaoFormatado
        {
            get { return Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); }
            set { Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }

        [NotMapped]
        public string EdicaoFormatado
        {
            get { return Edicao.ToString("dd/MM/yyyy HH:mm:ss"); }
            set { Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }
    }
}
