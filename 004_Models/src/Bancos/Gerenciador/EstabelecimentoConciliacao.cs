/*
 * Entity for the EstabelecimentoConciliacao table, holding one establishment's reconciliation
 * settings. It stores an active flag, a type byte and a name, plus the merchant id and
 * authorization values as string columns. The iFood entities in the reconciliation context carry
 * its ID as EstabelecimentoConciliacaoID, with no navigation across the two contexts.
 */
namespace Models.Bancos.Gerenciador
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    public partial class EstabelecimentoConciliacao
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public long EmpresaID { get; set; }
        /// <summary>
        /// By EF convention, this is the foreign key behind the Estabelecimento navigation.
        /// </summary>
        public long EstabelecimentoID { get; set; }
        public bool Ativo { get; set; }
        public byte Tipo { get; set; }
        public string Nome { get; set; }

        public string MerchandId { get; set; }
        public string UserCode { get; set; }
        public string AuthorizationCodeVerifier { get; set; }
        public string AuthorizationCode { get; set; }
        public string RefreshToken { get; set; }

        public virtual Estabelecimento Estabelecimento { get; set; }
    }
}
