/*
 * Entity for the Dispositivo table, one registered device per row. It holds the device's names,
 * host computer, OS, CPU, memory, version and last update time, an active flag and a pending
 * count, and is tied to a company and an establishment.
 */
namespace Models.Bancos.Gerenciador
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    public partial class Dispositivo
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        /// <summary>
        /// By EF convention, EmpresaID and EstabelecimentoID are the foreign keys behind the
        /// virtual Empresa and Estabelecimento navigations, which EF can lazy-load.
        /// </summary>
        public long EmpresaID { get; set; }
        public long EstabelecimentoID { get; set; }
        public bool Ativo { get; set; }
        public string Nome { get; set; }
        public string Apelido { get; set; }
        public string ComputadorNome { get; set; }
        public string SO { get; set; }
        public string CPU { get; set; }
        public string Memoria { get; set; }
        public System.DateTime Atualizacao { get; set; }
        public byte Tipo { get; set; }
        public string Versao { get; set; }
        public int CaixasQtdePendentes { get; set; }

        public virtual Empresa Empresa { get; set; }
        public virtual Estabelecimento Estabelecimento { get; set; }
    }
}
