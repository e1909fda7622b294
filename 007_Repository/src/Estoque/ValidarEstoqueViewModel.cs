/*
 * Carries an item, a sector and a quantity as one plain record.
 */
using System;

namespace Repository.Estoque
{
    public class ValidarEstoqueViewModel
    {
        public Int64 ItemID { get; set; }
        public Int64 SetorID { get; set; }
        public decimal Quantidade { get; set; }
    }
}
