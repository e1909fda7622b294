/*
 * Entity for table Movimentacao.MovimentoMotivo: a named motive with a status, an optional Tipo
 * and an optional establishment, plus TipoNome text derived from Tipo.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Enumerador;
using Enumerador.Movimentacao;

namespace Models.Movimentacao
{
    [Table("Movimentacao.MovimentoMotivo")]
    public class MovimentoMotivo
    {
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public byte Status { get; set; }
        public byte? Tipo { get; set; }
        public int EmpresaID { get; set; }

        public String Nome { get; set; }
        public Nullable<long> EstabelecimentoID { get; set; }

        public virtual Models.dbo.Empresa Empresa { get; set; }
        public virtual Models.dbo.Estabelecimento Estabelecimento { get; set; }

        [NotMapped]
        public string EstabelecimentoGuid { get; set; }

        [NotMapped]
        public string TipoNome
        {
            get
            {
                if (!Tipo.HasValue)
                    return "Todos";

                // Widens the byte to int before the lookup, so a Tipo of 2 is passed as 2.
                return GenericEnum<MovimentoMotivoTipo>.GetDescription((int)Tipo.Value);
            }
        }
    }
}
