/*
 * Maps a period row from Financeiro.PeriodoEncerramento, bounded by Inicio and Fim, with a flag
 * for credit cards. A null EstabelecimentoID leaves the row tied only to the company in EmpresaID.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Financeiro
{
    [Table("Financeiro.PeriodoEncerramento")]
    public class PeriodoEncerramento
    {
        [Key]
        public long ID { get; set; }
        public int EmpresaID { get; set; }
        public long? EstabelecimentoID { get; set; }
        public bool BloquearCartaoCredito { get; set; }
        public DateTime Fim { get; set; }
        public DateTime Inicio { get; set; }
        public string UsuarioID { get; set; }
    }
}
