/*
 * Entity Framework entity for Movimentacao.CaixaHistorico: a Descricao text recorded against one
 * Caixa, with Inclusao and Edicao times and the string UsuarioID of the related Usuario.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.Seguranca;

namespace Models.Movimentacao
{
    [Table("Movimentacao.CaixaHistorico")]
    public class CaixaHistorico
    {
        #region Propriedades

        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long CaixaID { get; set; }
        public string Descricao { get; set; }
        public string UsuarioID { get; set; }

        public virtual Usuario Usuario { get; set; }
        public virtual Caixa Caixa { get; set; }
        #endregion
    }
}
