/*
 * Stores one SPEDFiscal record in Fiscal.SPEDFiscal. It holds the company, the establishment, a
 * Pessoa and a Contador, the period from Inicio to Fim, byte options, bool flags and a Caminho
 * string. Nome is a NotMapped string kept only in memory.
 */
using Models.dbo;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Fiscal
{
    [TrackChanges("SPED Fiscal", "Fiscal/SPEDFiscal")]
    [Table("Fiscal.SPEDFiscal")]
    public class SPEDFiscal
    {
        /// <summary>
        /// Key still applies to ID across the blank line, because an attribute binds to the next
        /// declaration.
        /// </summary>
        [Key]

        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        public long EstabelecimentoID { get; set; }
        public long PessoaID { get; set; }
        /// <summary>
        /// EF pairs Contador with ContadorID by name, so Contador and Pessoa are two separate
        /// references to Pessoa rows.
        /// </summary>
        public long ContadorID { get; set; }
        public DateTime Inicio { get; set; }
        public DateTime Fim { get; set; }
        /// <summary>
        /// Perfil, Finalidade and Inventario are raw bytes with no name properties here, and
        /// nothing in this class checks the order of Inicio and Fim.
        /// </summary>
        public byte Perfil { get; set; }
        public string Caminho { get; set; }
        public byte Finalidade { get; set; }
        public byte Inventario { get; set; }
        public bool Saidas { get; set; }
        public bool Entradas { get; set; }
        public bool GerarInventario { get; set; }
        /// <summary>
        /// InventarioID is nullable and has no navigation, so EF keeps only the number.
        /// </summary>
        public int? InventarioID { get; set; }
        public bool BlocoK { get; set; }

        //NAVEGACAO
        public virtual Empresa Empresa { get; set; }
        public virtual Estabelecimento Estabelecimento { get; set; }
        public virtual Pessoa Pessoa { get; set; }
        public virtual Pessoa Contador { get; set; }

        //EXTRA
        [NotMapped]
        public string Nome { get; set; }
    }
}
