/*
 * Entity Framework link row of Movimentacao.PrecoUsuario pairing one Preco, by int PrecoID, with
 * one Usuario, by string UsuarioID, each through a virtual navigation property.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.Seguranca;

namespace Models.Movimentacao
{
    [Table("Movimentacao.PrecoUsuario")]
    public class PrecoUsuario
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int PrecoID { get; set; }
        public string UsuarioID { get; set; }

        public virtual Preco Preco { get; set; }
        public virtual Usuario Usuario { get; set; }
    }
}
