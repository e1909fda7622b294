/*
 * Configuration of a CFe device for one establishment: DLL and log paths, activation and signature
 * strings, MFE integrator input, output and timeout, text encoding and input data version.
 * Ambiente, Fabricante and Modelo are raw bytes, and two formatted properties expose the dates as
 * pt-BR text.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Enumerador;
using Enumerador.Fiscal;

namespace Models.Fiscal
{
    [Table("Fiscal.EquipamentoCFe")]
    public class EquipamentoCFe
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        public long EstabelecimentoID { get; set; }
        public byte Ambiente { get; set; }
        public string Assinatura { get; set; }
        public string CaminhoDLL { get; set; }
        public string CaminhoLog { get; set; }
        public string CodigoAtivacao { get; set; }
        public bool EmProcessamento { get; set; }
        public byte Fabricante { get; set; }
        public string MFEIntegradorInput { get; set; }
        public string MFEIntegradorOutput { get; set; }
        public int MFEIntegradorTimeout { get; set; }
        public byte Modelo { get; set; }
        public string Nome { get; set; }
        public string NumeroSerial { get; set; }
        public int PaginaDeCodigo { get; set; }
        public bool UTF8 { get; set; }
        public decimal VersaoDadosEntrada { get; set; }

        [ForeignKey("EstabelecimentoID")]
        public virtual Models.dbo.Estabelecimento Estabelecimento { get; set; }

        [NotMapped]
        public string EdicaoFormatado
        {
            // Formats as day/month/four-digit year with 24-hour time to the second, so
            // milliseconds are dropped. The separators follow the current culture, since no
            // provider is given.
            get { return this.Edicao.ToString("dd/MM/yyyy HH:mm:ss"); }
            // Parses with pt-BR rules, so the day comes first. A null value gives
            // DateTime.MinValue, and text that cannot be parsed throws FormatException.
            set { this.Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }
        [NotMapped]
        public string EstabelecimentoGuid { get; set; }
        [NotMapped]
        public string InclusaoFormatado
        {
            // Same format and parsing as EdicaoFormatado, applied to Inclusao.
            get { return this.Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); }
            set { this.Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }
    }
}
