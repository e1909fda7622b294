using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Localizacao
{
    /// <summary>
    /// A unit (store) a cash register and its payment methods belong to.
    /// </summary>
    [Table("Localizacao.Unidade")]
    public class Unidade
    {
        //Atributos
        [Key]
        public int ID { get; set; }

        //Relacionamento
        public virtual ICollection<Models.Financeiro.FormaPagamento> FormasPagamento { get; set; }
    }
}
