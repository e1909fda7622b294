/*
 * Entity row naming a database by Nome, with its Conexao string, an Ativo flag and a QtdeClientes
 * count. AtivoFormatado gives the flag as display text.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Gerencia
{
    [Table("Gerencia.BaseDados")]
    public class BaseDados
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public bool Ativo { get; set; }
        public string Nome { get; set; }
        public string Conexao { get; set; }
        public int QtdeClientes { get; set; }
        [NotMapped]
        public string AtivoFormatado
        {
            get
            {
                // false yields "Não" and true yields "Sim"; the result is computed on each read
                // and never stored.
                if (Ativo == false)
                {
                    return "Não";
                }
                else
                {
                    return "Sim";
                }
            }
        }
    }
}
