/*
 * Maps an integration record in Configuracao.Integracao: a named, typed entry for one company and
 * optionally one establishment, with an active flag, a status byte and login fields. TipoNome and
 * InclusaoFormatado only derive text from stored columns.
 */
using Infra;
using Models.dbo;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Enumerador;
using Enumerador.Configuracao;
using Enumerador.Seguranca;

namespace Models.Configuracao
{
    [Table("Configuracao.Integracao")]
    public class Integracao
    {
        [Key]
        public long ID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public Guid GUID { get; set; }
        public int EmpresaID { get; set; }
        /// <summary>
        /// Nullable, so an integration can exist with no establishment attached.
        /// </summary>
        public long? EstabelecimentoID { get; set; }
        public byte Tipo { get; set; }
        [SkipTracking(AuditoriaCampoTipo.Booleano)]
        public bool Ativo { get; set; }
        public string Nome { get; set; }
        [SkipTracking(false)]
        public byte Status { get; set; }
        public string Usuario { get; set; }
        public string Senha { get; set; }

        public virtual Estabelecimento Estabelecimento { get; set; }

        [NotMapped]
        public string InclusaoFormatado
        {
            // Read-only, unlike the printer and panel models, which also parse this string back
            // into the date.
            get { return Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); }
        }
        [NotMapped]
        public string TipoNome
        {
            get { return GenericEnum<IntegracaoTipo>.GetDescription(Tipo); }
        }
        [NotMapped]
        public string EstabelecimentoGuid { get; set; }
    }
}
