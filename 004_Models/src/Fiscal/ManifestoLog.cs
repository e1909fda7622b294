/*
 * Entity Framework mapping of one log entry in Fiscal.ManifestoLog, stored per company and
 * establishment. It keeps the environment, the ultNSU and maxNSU pair, the response time, the
 * status code and message, and an optional key, recipient, protocol, event type, NSU, XML and file
 * name. The short Ambiente is described through the Ambiente enum both by its SkipTracking
 * attribute and by the NotMapped AmbienteNome. Nothing here links a log row to a Manifesto row;
 * the two share only the company and establishment keys.
 */
using Enumerador;
using Enumerador.Fiscal;
using Enumerador.Seguranca;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Fiscal
{
    [TrackChanges("ManifestoLog", "Fiscal/ManifestoLog")]
    [Table("Fiscal.ManifestoLog")]
    public class ManifestoLog
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public byte Status { get; set; }

        public int EmpresaID { get; set; }

        public long EstabelecimentoID { get; set; }

        /// <summary>
        /// Ambiente is stored as a short, while the other enum-like fields in these models are
        /// bytes.
        /// </summary>
        [SkipTracking(AuditoriaCampoTipo.EnumTabelaReferenciada, typeof(Ambiente))]
        public short Ambiente { get; set; }

        public long ultNSU { get; set; }
        public long maxNSU { get; set; }
        public DateTime dhResp { get; set; }
        public string xMotivo { get; set; }
        public short cStat { get; set; }
        public byte Schema { get; set; }
        public string Chave { get; set; }
        public string CNPJCPFDestinatario { get; set; }
        public string Protocolo { get; set; }
        public byte? EventoTipo { get; set; }
        public string XML { get; set; }
        public long? NSU { get; set; }
        public string Arquivo { get; set; }

        public virtual Models.dbo.Empresa Empresa { get; set; }
        public virtual Models.dbo.Estabelecimento Estabelecimento { get; set; }

        #region Campos Fora do Padrão do Database

        #region Data
        /// <summary>
        /// AmbienteNome is computed from Ambiente on every read and is never stored.
        /// </summary>
        [NotMapped]
        public string AmbienteNome { get { return GenericEnum<Ambiente>.GetDescription(Ambiente); } }

        #endregion

        #endregion

    }
}
