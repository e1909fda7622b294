/*
 * Join entity mapped to Financeiro.ContaFinanceiraUsuario that links a ContaFinanceira to a
 * Usuario, whose key here is a string.
 */
using Models.Seguranca;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Financeiro
{
    [Table("Financeiro.ContaFinanceiraUsuario")]
    public class ContaFinanceiraUsuario
    {
        [Key]
        public int ID { get; set; }

        public Guid GUID { get; set; }

        public int ContaFinanceiraID { get; set; }

        public string UsuarioID { get; set; }

        /// <summary>
        /// These navigations are not virtual, unlike the other entities here, so Entity Framework
        /// does not lazy-load them.
        /// </summary>
        public ContaFinanceira ContaFinanceira { get; set; }

        public Usuario Usuario { get; set; }

        /// <summary>
        /// Not stored, and nothing in this class sets it.
        /// </summary>
        [NotMapped]
        [Display(Description = "Usuário Autorizado")]
        public string UsuarioNome { get; set; }
    }
}
