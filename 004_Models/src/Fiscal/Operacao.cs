/*
 * Maps one row of the Fiscal.Operacao table through Entity Framework attributes. Keys, required
 * flags, length limits and SkipTracking markers sit on the stored columns, while NotMapped members
 * carry display text and GUIDs that are never stored. Virtual navigation properties link the row
 * to its Preco, Empresa, NaturezaOperacao and the users in OperacaoUsuario. Computed members turn
 * the stored Tipo byte and Modelo string into descriptions, and the two *Formatado properties
 * convert the timestamps to and from day-first text.
 */
using Enumerador;
using Enumerador.Fiscal;
using Enumerador.Seguranca;
using Models.dbo;
using Models.Movimentacao;
using Models.Seguranca;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Fiscal
{
    [Table("Fiscal.Operacao")]
    public class Operacao
    {
        /// <summary>
        /// Starts the user list as an empty HashSet, so OperacaoUsuario rows can be added to a new
        /// operation before it is saved.
        /// </summary>
        public Operacao()
        {
            OperacaoUsuario = new HashSet<OperacaoUsuario>();
        }

        [Key]
        public int ID { get; set; }

        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }

        public DateTime Edicao { get; set; }

        public int EmpresaID { get; set; }

        [Required, SkipTracking(AuditoriaCampoTipo.Binario), Display(Description = "Ativo")]
        public Boolean Ativo { get; set; }

        /// <summary>
        /// Limited to 80 characters. In the error message, {0} is filled with the field name and
        /// {1} with the limit.
        /// </summary>
        [Required, StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres"), Display(Description = "Nome")]
        public String Nome { get; set; }

        [Required]
        public String Modelo { get; set; }

        /// <summary>
        /// Stored as a byte holding an OperacaoTipo value; TipoNome reads its description.
        /// </summary>
        [Required, SkipTracking(AuditoriaCampoTipo.Enumerador, typeof(OperacaoTipo)), Display(Description = "Tipo")]
        public byte Tipo { get; set; }

        [Required, SkipTracking(AuditoriaCampoTipo.Binario), Display(Description = "Atualiza estoque")]
        public Boolean AtualizaEstoque { get; set; }

        [Required, SkipTracking(AuditoriaCampoTipo.Binario), Display(Description = "Gera financeiro")]
        public Boolean GeraFinanceiro { get; set; }

        [Required, SkipTracking(AuditoriaCampoTipo.Binario)]
        public Boolean Caixa { get; set; }

        [Required, SkipTracking(AuditoriaCampoTipo.Binario), Display(Description = "Desconto no Total")]
        public Boolean DescontoTotal { get; set; }

        [Required, SkipTracking(AuditoriaCampoTipo.Binario), Display(Description = "Encargos no Total")]
        public Boolean EncargoTotal { get; set; }

        [Required, SkipTracking(AuditoriaCampoTipo.Binario), Display(Description = "Frete no Total")]
        public Boolean FreteTotal { get; set; }

        [Required, SkipTracking(AuditoriaCampoTipo.Binario)]
        public Boolean VenderSemEstoque { get; set; }

        /// <summary>
        /// By Entity Framework naming convention, this is the key behind the Preco navigation.
        /// PrecoNome and PrecoGuid are NotMapped, so they only travel with the object.
        /// </summary>
        [Required, SkipTracking(false)]
        public int PrecoID { get; set; }

        [NotMapped, Display(Description = "Tabela de Preço")]
        public string PrecoNome { get; set; }

        [Required, SkipTracking(AuditoriaCampoTipo.Binario), Display(Description = "Acobertamento")]
        public Boolean Acobertamento { get; set; }

        /// <summary>
        /// Nullable, so an operation can have no additional percentage, unlike the required flags
        /// around it.
        /// </summary>
        [Display(Description = "Percentual Adicional"), SkipTracking(AuditoriaCampoTipo.Monetario)]
        public decimal? AdicionalPercentual { get; set; }

        [Required, SkipTracking(AuditoriaCampoTipo.Binario), Display(Description = "ERP Venda - Atualiza Estoque")]
        public Boolean ERPVendaAtualizaEstoque { get; set; }

        [Required, SkipTracking(AuditoriaCampoTipo.Binario), Display(Description = "ERP Venda - Gera Comissão")]
        public Boolean ERPVendaGeraComissao { get; set; }

        [Required, SkipTracking(AuditoriaCampoTipo.Binario), Display(Description = "ERP Venda - Gera Financeiro")]
        public Boolean ERPVendaGeraFinanceiro { get; set; }

        [SkipTracking(AuditoriaCampoTipo.Binario), Display(Description = "Não Informar Pagamento")]
        public bool NaoInformarPagamento { get; set; }

        public long? NaturezaOperacaoID { get; set; }

        [SkipTracking(AuditoriaCampoTipo.Binario), Display(Description = "Informar preço de venda")]
        public Boolean AtualizarPrecoVenda { get; set; }

        [Required, SkipTracking(AuditoriaCampoTipo.Binario), Display(Description = "ERP Compra - Atualiza Estoque")]
        public Boolean ERPCompraAtualizaEstoque { get; set; }

        [StringLength(250, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Mensagem { get; set; }

        public virtual Models.Movimentacao.Preco Preco { get; set; }

        public virtual Models.dbo.Empresa Empresa { get; set; }

        public virtual NaturezaOperacao NaturezaOperacao { get; set; }

        public virtual ICollection<OperacaoUsuario> OperacaoUsuario { get; set; }

        /// <summary>
        /// Recomputed from Tipo on every read, so changing Tipo changes this text; it is never
        /// stored.
        /// </summary>
        [NotMapped]
        public string TipoNome => GenericEnum<OperacaoTipo>.GetDescription(Tipo);

        /// <summary>
        /// Recomputed on each read by passing Modelo and TabelaField.Descricao to
        /// GenericEnum&lt;OperacaoModelo&gt;, then taking Descricao from the result.
        /// </summary>
        [Display(Description = "Modelo"), NotMapped]
        public string ModeloNome => GenericEnum<OperacaoModelo>.GetTabelaAttributeByField(TabelaField.Descricao, Modelo).Descricao;

        /// <summary>
        /// Uses the day-first format. The setter reads the text as pt-BR (day first) whatever the
        /// current culture.
        /// </summary>
        [NotMapped]
        public string InclusaoFormatado
        {
            // The / in the custom format becomes the current culture's date separator. Seconds are
            // the smallest unit written, so fractions of a second are dropped.
            get { return Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); }

            // Convert.ToDateTime throws FormatException on text it cannot parse, and returns
            // DateTime.MinValue for a null value.
            set { Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }

        [NotMapped]
        public string EdicaoFormatado
        {
            get { return Edicao.ToString("dd/MM/yyyy HH:mm:ss"); }

            set { Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }

        /// <summary>
        /// Carries the Preco GUID as text beside PrecoID; it is NotMapped, so it is not saved with
        /// the row.
        /// </summary>
        [NotMapped]
        public string PrecoGuid { get; set; }
    }
}
