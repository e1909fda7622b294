/*
 * Holds one state entry with its Sigla and Nome; PessoaEndereco reads Nome through Municipio.UF.
 */
namespace Models.dbo
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    public class UF
    {
        [Key]
        public byte ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public string Sigla { get; set; }
        public string Nome { get; set; }
    }
}
