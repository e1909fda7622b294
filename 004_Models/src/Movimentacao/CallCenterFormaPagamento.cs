/*
 * Entity Framework entity for Movimentacao.CallCenterFormaPagamento linking an EmpresaID to one
 * FormaPagamento; EmpresaID has no navigation property here, so it is a plain column.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.Financeiro;

namespace Models.Movimentacao
{
    [Table("Movimentacao.CallCenterFormaPagamento")]
    public class CallCenterFormaPagamento
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        public int FormaPagamentoID { get; set; }
        public virtual FormaPagamento FormaPagamento { get; set; }
    }
}
