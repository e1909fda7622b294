/*
 * Log entry for Pdv.SincronizadorLog: a message with byte Tipo and Situacao codes plus an Inclusao
 * stamp. TipoNome and SituacaoNome turn the codes into text through description lookups on the
 * matching enums, and InclusaoFormatado renders the stamp; none of the three is stored.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Pdv
{
    [Table("Pdv.SincronizadorLog")]
    public class SincronizadorLog
    {
        [Key]
        public Int64 ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public Int32 EmpresaID { get; set; }
        public Int64 EstabelecimentoID { get; set; }
        public string Mensagem { get; set; }
        public byte Situacao { get; set; }
        public byte Tipo { get; set; }
        [NotMapped]
        public string TipoNome
        {
            get
            {
                return Enumerador.GenericEnum<Enumerador.Pdv.SincronizadorLogTipo>.GetDescription(this.Tipo);
            }
        }
        [NotMapped]
        public string SituacaoNome
        {
            get
            {
                return Enumerador.GenericEnum<Enumerador.Pdv.SincronizadorLogSituacao>.GetDescription(this.Situacao);
            }
        }
        [NotMapped]
        public string InclusaoFormatado
        {
            get
            {
                // Unlike the text in Instalacao, this one keeps seconds. The / and : still take
                // the current culture's separators.
                return Inclusao.ToString("dd/MM/yyyy HH:mm:ss");
            }
        }
    }
}
