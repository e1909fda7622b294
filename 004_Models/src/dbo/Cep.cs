/*
 * Postal-code row that links a CEP string, a street and a neighbourhood to one Municipio through
 * MunicipioID. Unlike its sibling entities, it has no tracking attribute, validation or formatted
 * dates.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.dbo
{
    public class Cep
    {
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public string CEP { get; set; }
        public string Logradouro { get; set; }
        public string Bairro { get; set; }
        public int MunicipioID { get; set; }

        public virtual Municipio Municipio { get; set; }

    }
}
