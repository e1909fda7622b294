/*
 * Veiculo entity owned by an Empresa, with an optional Proprietario Pessoa and two link
 * collections, VeiculoCondutor and VeiculoEstabelecimento, that tie it to Pessoa rows held as
 * Condutor and to Estabelecimento rows. Several properties carry SkipTracking markers, and their
 * effect lies in the code that reads that attribute. InclusaoFormatado and EdicaoFormatado are
 * unmapped string views over the two timestamps, used for both output and input.
 */
using Enumerador.Seguranca;
using Models.dbo;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Frota
{
    [Table("Frota.Veiculo")]
    public class Veiculo
    {
        /// <summary>
        /// Starts both link collections empty, so a new, unsaved vehicle can take rows without a
        /// null check.
        /// </summary>
        public Veiculo()
        {
            this.VeiculoCondutor = new HashSet<VeiculoCondutor>();
            this.VeiculoEstabelecimento = new HashSet<VeiculoEstabelecimento>();
        }

        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        [Required]
        [Display(Name = "Código")]
        public string Codigo { get; set; }
        [Required]
        [StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Nome { get; set; }
        /// <summary>
        /// SkipTracking appears in three forms here: AuditoriaCampoTipo.IgnorarSempre,
        /// AuditoriaCampoTipo.IgnorarSeDFE and a bare false. Properties with no marker, such as
        /// Nome or Placa, carry none.
        /// </summary>
        [SkipTracking(AuditoriaCampoTipo.IgnorarSempre)]
        public bool Ativo { get; set; }
        [SkipTracking(AuditoriaCampoTipo.IgnorarSempre)]
        [Display(Name = "Tração")]
        public bool Tracao { get; set; }
        [SkipTracking(false)]
        public byte? UFID { get; set; }
        public string Placa { get; set; }
        public string RENAVAM { get; set; }
        public string RNTRC { get; set; }
        [SkipTracking(false)]
        public byte? TipoCarroceria { get; set; }
        [SkipTracking(false)]
        public byte? TipoRodado { get; set; }
        [SkipTracking(AuditoriaCampoTipo.IgnorarSeDFE)]
        public decimal? Tara { get; set; }
        [SkipTracking(AuditoriaCampoTipo.IgnorarSeDFE)]
        public decimal? CapacidadeKG { get; set; }
        [SkipTracking(AuditoriaCampoTipo.IgnorarSeDFE)]
        public decimal? CapacidadeM3 { get; set; }
        [SkipTracking(false)]
        public long? ProprietarioID { get; set; }
        // Relacionamento
        public virtual Empresa Empresa { get; set; }
        public virtual Pessoa Proprietario { get; set; }
        public virtual ICollection<VeiculoCondutor> VeiculoCondutor { get; set; }
        public virtual ICollection<VeiculoEstabelecimento> VeiculoEstabelecimento { get; set; }
        /// <summary>
        /// The setter reads the text as pt-BR (day first) whatever the current culture; text it
        /// cannot parse throws FormatException, and a null yields DateTime.MinValue.
        /// </summary>
        [NotMapped]
        public string InclusaoFormatado
        {
            get
            {
                // In a custom format string, '/' and ':' are replaced by the current culture's
                // date and time separators. The output therefore matches what the pt-BR setter
                // reads only where those separators are '/' and ':'. HH gives a 24-hour clock.
                return this.Inclusao.ToString("dd/MM/yyyy HH:mm:ss");
            }
            set
            {
                this.Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR"));
            }
        }
        /// <summary>
        /// Same pt-BR (day first) parsing as InclusaoFormatado applies to the edit timestamp.
        /// </summary>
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
    }
}
