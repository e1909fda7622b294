/*
 * One transaction record with its references and display flags. Conciliado is true when
 * JaConciliadoNome is exactly "Conciliado" or at least one reference is present. ConciliadoNome
 * and AuditoriaConciliadoNome turn that state and the audit id into "Sim"/"Não" labels. The
 * constructor starts the reference collection empty so that Any() has a collection to check.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ViewModels.Financeiro
{
    public class ConcilicaoBancariaTransacaoViewModel
    {
        public ConcilicaoBancariaTransacaoViewModel()
        {
            this.ConciliacaoBancariaTransacaoReferencia = new List<ConciliacaoBancariaTransacaoReferenciaViewModel>();
        }

        public long ID { get; set; }

        public long ConciliacaoOFXID { get; set; }

        public string Tipo { get; set; }

        /// <summary>
        /// Kept as text. DataFormatada reads DataImportada, not this string.
        /// </summary>
        public string Data { get; set; }

        public decimal Valor { get; set; }

        public string Identificador { get; set; }

        public string Descricao { get; set; }

        public string CodigoSeguranca { get; set; }

        public long? ContaID { get; set; }

        public DateTime DataImportada { get; set; }

        public string JaConciliadoNome { get; set; }

        public long? AuditoriaConciliacaoBancariaTransacaoID { get; set; }

        public virtual ICollection<ConciliacaoBancariaTransacaoReferenciaViewModel> ConciliacaoBancariaTransacaoReferencia { get; set; }

        public string DataFormatada => this.DataImportada.ToShortDateString();

        public string ValorFormatado => this.Valor.ToString("N");

        public bool Conciliado
        {
            get
            {
                // The string comparison is exact and case-sensitive, so "conciliado" does not
                // match. If the collection is set to null, Any() throws.
                if(this.JaConciliadoNome == "Conciliado" || this.ConciliacaoBancariaTransacaoReferencia.Any())
                    return true;
                else
                    return false;
            }
        }
        public string ConciliadoNome
        {
            get
            {
                if (this.Conciliado)
                    return "Sim";
                else
                    return "Não";
            }
        }

        public string AuditoriaConciliadoNome
        {
            get
            {
                // A null, zero or negative id gives "Não"; any positive id gives "Sim".
                if (this.AuditoriaConciliacaoBancariaTransacaoID != null && this.AuditoriaConciliacaoBancariaTransacaoID > 0)
                    return "Sim";
                else
                    return "Não";
            }
        }
    }
}
