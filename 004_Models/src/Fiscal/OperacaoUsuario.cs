/*
 * Maps a Fiscal.OperacaoUsuario row linking one Operacao to one Usuario. Operacao.OperacaoUsuario
 * holds these rows for each operation.
 */
using Models.dbo;
using Models.Seguranca;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Fiscal
{
    [Table("Fiscal.OperacaoUsuario")]
    public class OperacaoUsuario
    {
        [Key]
        public int ID { get; set; }

        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }

        public DateTime Edicao { get; set; }

        public int OperacaoID { get; set; }

        /// <summary>
        /// This key is a string, unlike the integer keys beside it. UsuarioNome below is NotMapped
        /// display text for it.
        /// </summary>
        public string UsuarioID { get; set; }

        public virtual Operacao Operacao { get; set; }

        public virtual Usuario Usuario { get; set; }

        [Display(Description = "Usuário Autorizado"), NotMapped]
        public string UsuarioNome { get; set; }
    }
}
