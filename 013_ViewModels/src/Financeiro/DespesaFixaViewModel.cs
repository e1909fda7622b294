/*
 * Holds one fixed-expense entry: value, discount, addition and total, the day, the competence as
 * text, and whether an account should be generated from it.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace ViewModels.Financeiro
{
    public class DespesaFixaViewModel
    {
        public long ID { get; set; }
        public decimal Valor { get; set; }
        public decimal Desconto { get; set; }
        public decimal Acrescimo { get; set; }
        public decimal Total { get; set; }
        public DateTime Dia { get; set; }
        public bool GerarConta { get; set; }
        public string Competencia { get; set; }
    }
}
