using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [Table("Movimentacao.MovimentoFormaPagamentoParcela")]
    public class MovimentoFormaPagamentoParcela
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public byte Sequencia { get; set; }
        public decimal Valor { get; set; }
        public DateTime Vencimento { get; set; }
    }
}
