/*
 * Entity for table Gerencia.Assinatura, holding dates, a license type, company keys and values. It
 * navigates to its person, its representative, its database and six child collections. Periodo
 * builds display text from the type and the newest AssinaturaPeriodo, so that collection must be
 * loaded or lazily loadable when Periodo is read. The quantity and value properties at the end are
 * not columns; they keep their defaults unless other code sets them.
 */
using Enumerador.Gerencia;
using Models.dbo;
using Models.Seguranca;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Models.Gerencia
{
    [Table("Gerencia.Assinatura")]
    public class Assinatura
    {
        /// <summary>
        /// Every child collection starts as an empty HashSet, so a new instance can be read or
        /// added to before the context fills it. Periodo relies on this to avoid reading a null
        /// collection on new objects.
        /// </summary>
        public Assinatura()
        {
            this.AssinaturaLog = new HashSet<AssinaturaLog>();
            this.AssinaturaOcorrencia = new HashSet<AssinaturaOcorrencia>();
            this.AssinaturaModulo = new HashSet<AssinaturaModulo>();
            this.AssinaturaPeriodo = new HashSet<AssinaturaPeriodo>();
            this.AssinaturaValor = new HashSet<AssinaturaValor>();
            this.AssinaturaUsuario = new HashSet<AssinaturaUsuario>();
        }

        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long PessoaID { get; set; }
        public DateTime Inicio { get; set; }
        public DateTime? Conclusao { get; set; }
        /// <summary>
        /// License type code, read through TipoLicenca in TipoNome and in Periodo.
        /// </summary>
        public byte Tipo { get; set; }
        public long? RepresentanteID { get; set; }
        public long? BaseDadosID { get; set; }
        public Guid EmpresaGUID { get; set; }
        public int EmpresaID { get; set; }
        public decimal Valor { get; set; }
        public decimal ValorRepresentante { get; set; }
        /// <summary>
        /// Extra days that Periodo adds to the end of the newest period, and only when more than
        /// one period exists. As a byte it ranges from 0 to 255.
        /// </summary>
        public byte DiasCarencia { get; set; }
        public string UsuarioPrincipalEmail { get; set; }
        public string UsuarioPrincipalNome { get; set; }
        public string SuporteEmail { get; set; }
        public string SuporteSenha { get; set; }
        public string AcessoRemoto { get; set; }

        #region Rels
        public virtual BaseDados BaseDados { get; set; }
        public virtual Pessoa Pessoa { get; set; }
        public virtual Representante Representante { get; set; }
        public virtual ICollection<AssinaturaLog> AssinaturaLog { get; set; }
        public virtual ICollection<AssinaturaModulo> AssinaturaModulo { get; set; }
        public virtual ICollection<AssinaturaOcorrencia> AssinaturaOcorrencia { get; set; }
        public virtual ICollection<AssinaturaPeriodo> AssinaturaPeriodo { get; set; }
        public virtual ICollection<AssinaturaValor> AssinaturaValor { get; set; }
        public virtual ICollection<AssinaturaUsuario> AssinaturaUsuario { get; set; }
        #endregion

        #region Não Mapeado
        [NotMapped]
        public string TipoNome { get { return Enumerador.GenericEnum<TipoLicenca>.GetDescription((int)this.Tipo); } }
        /// <summary>
        /// Text for the current term. For Anual or Mensal types whose newest period is closed, it
        /// returns " até dia: " followed by that period's end date. Otherwise it falls back to
        /// Inicio " a " Conclusao, using "Indefinido" when Conclusao is null.
        /// </summary>
        [NotMapped]
        public string Periodo {
            get {
                if (Tipo == (byte)TipoLicenca.Anual || Tipo == (byte)TipoLicenca.Mensal) {
                    // Takes the period with the latest Inicio. On an empty collection
                    // FirstOrDefault returns null, and the code drops to the fallback text.
                    var periodo = this.AssinaturaPeriodo.OrderByDescending(x => x.Inicio).FirstOrDefault();

                    if (periodo != null) {
                        if (periodo.Conclusao.HasValue) {
                            var conclusaoPeriodo = periodo.Conclusao.Value;
                            // Grace days apply only from the second period on. Example: the newest
                            // period ends on 10 March, DiasCarencia is 5 and two periods exist, so
                            // the result shows 15 March. With a single period, the same data shows
                            // 10 March.
                            if (this.AssinaturaPeriodo.Count > 1 && this.DiasCarencia > 0) {
                                conclusaoPeriodo = conclusaoPeriodo.AddDays(this.DiasCarencia);
                            }
                            // The short date format follows the current thread culture.
                            return " até dia: " + conclusaoPeriodo.ToShortDateString();
                        }
                    }
                }
                // Reached for other license types, when there is no period, or when the newest
                // period has no Conclusao.
                string conclusao = "Indefinido";
                if (this.Conclusao.HasValue)
                    conclusao = this.Conclusao.Value.ToShortDateString();
                return this.Inicio.ToShortDateString() + " a " + conclusao;
            }
        }
        /// <summary>
        /// These per-license counts and values are not mapped: they are never loaded from or saved
        /// to the table, and they start at zero.
        /// </summary>
        [NotMapped]
        public short EstabelecimentoQuantidade { get; set; }
        [NotMapped]
        public decimal EstabelecimentoValor { get; set; }
        [NotMapped]
        public decimal EstabelecimentoValorRepresentante { get; set; }
        [NotMapped]
        public short UsuarioQuantidade { get; set; }
        [NotMapped]
        public decimal UsuarioValor { get; set; }
        [NotMapped]
        public decimal UsuarioValorRepresentante { get; set; }
        [NotMapped]
        public short PDVWebQuantidade { get; set; }
        [NotMapped]
        public decimal PDVWebValor { get; set; }
        [NotMapped]
        public decimal PDVWebValorRepresentante { get; set; }
        [NotMapped]
        public short PDVDesktopQuantidade { get; set; }
        [NotMapped]
        public decimal PDVDesktopValor { get; set; }
        [NotMapped]
        public decimal PDVDesktopValorRepresentante { get; set; }
        [NotMapped]
        public short PDVMobileQuantidade { get; set; }
        [NotMapped]
        public decimal PDVMobileValor { get; set; }
        [NotMapped]
        public decimal PDVMobileValorRepresentante { get; set; }
        [NotMapped]
        public short MyHouseQuantidade { get; set; }
        [NotMapped]
        public decimal MyHouseValor { get; set; }
        [NotMapped]
        public decimal MyHouseValorRepresentante { get; set; }
        [NotMapped]
        public short IntegradorIPOSQuantidade { get; set; }
        [NotMapped]
        public short AutoAtendimentoQuantidade { get; set; }
        #endregion
    }
}
