/*
 * Entity for the Estabelecimento table: a company's establishment with its GUID, name, CNPJ, an
 * API token string, two feature flags and the owning Empresa.
 */
namespace Models.Bancos.Gerenciador
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    public partial class Estabelecimento
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        /// <summary>
        /// By EF convention, this is the foreign key behind the Empresa navigation;
        /// EstabelecimentoID below is a separate column.
        /// </summary>
        public long EmpresaID { get; set; }
        public string Nome { get; set; }
        public long EstabelecimentoID { get; set; }
        public string CNPJ { get; set; }
        public string TokenAPIBI { get; set; }
        public bool PortalContador { get; set; }
        public bool Manifesto { get; set; }

        public virtual Empresa Empresa { get; set; }
    }
}
