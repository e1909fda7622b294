/*
 * Entity Framework maps this class to a named Sped.IBPT row for one UF. Its tax rows hang off it
 * through IBPTImpostos.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Sped
{
    [Table("Sped.IBPT")]
    public class IBPT
    {
        /// <summary>
        /// The set starts empty, so tax rows can be added to a new IBPT without a null check.
        /// </summary>
        public IBPT()
        {
            this.IBPTImpostos = new HashSet<IBPTImpostos>();
        }

        [Key]
        public int ID { get; set; }
        public string Nome { get; set; }
        public byte UFID { get; set; }

        public virtual ICollection<IBPTImpostos> IBPTImpostos { get; set; }
    }
}
