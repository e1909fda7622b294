/*
 * Entity for the DocumentoFiscalFila table, one queued document job per row. It refers by GUID to
 * a company, an optional establishment and an optional document. It also carries model, type and
 * state bytes and two processing flags.
 */
namespace Models.Bancos.Gerenciador
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    public partial class DocumentoFiscalFila
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }

        public System.Guid EmpresaGUID { get; set; }
        public Nullable<System.Guid> EstabelecimentoGUID { get; set; }

        public byte Modelo { get; set; }
        public byte Tipo { get; set; }

        public byte Situacao { get; set; }
        public string Observacao { get; set; }
        public Nullable<System.Guid> DocumentoGUID { get; set; }
        /// <summary>
        /// Two independent flags, so a row can be marked for either kind of processing, both, or
        /// neither.
        /// </summary>
        public bool Processando { get; set; }
        public bool ProcessandoDistribuicaoDFe { get; set; }

        [NotMapped]
        public string TipoNome
        {
            get
            {
                // Resolves Tipo through the CargaTrabalhoTipo enum, the same lookup that
                // CargaTrabalho.TipoNome uses.
                return Enumerador.GenericEnum<Enumerador.Jobs.CargaTrabalhoTipo>.GetDescription(this.Tipo);
            }
        }
    }
}
