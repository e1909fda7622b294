/*
 * Maps a messaging setup in Configuracao.Mensageria: a type, integrator and model code for a
 * company and an optional establishment, plus the endpoint Url and Token. Three read-only
 * properties turn those byte codes into descriptions through GenericEnum, each with its own enum.
 */
using Enumerador;
using Enumerador.Configuracao;
using Infra;
using Models.dbo;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Configuracao
{
    [Table("Configuracao.Mensageria")]
    public class Mensageria
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }

        public DateTime Edicao { get; set; }

        public int EmpresaID { get; set; }
        public long? EstabelecimentoID { get; set; }

        public byte Tipo { get; set; }

        public byte Integrador { get; set; }

        public byte Modelo { get; set; }

        public string Url { get; set; }

        public string Token { get; set; }

        public virtual Empresa Empresa { get; set; }
        public virtual Estabelecimento Estabelecimento { get; set; }

        /// <summary>
        /// Unlike the computed versions in other models, these are plain in-memory strings with no
        /// link to Inclusao or Edicao, so they stay null until code assigns them.
        /// </summary>
        [NotMapped]
        public string InclusaoFormatado { get; set; }
        [NotMapped]
        public string EdicaoFormatado { get; set; }

        [NotMapped]
        public string EstabelecimentoGuid { get; set; }

        [NotMapped]
        public string TipoNome
        {
            get { return GenericEnum<MensageriaTipo>.GetDescription(Tipo); }
        }

        [NotMapped]
        public string IntegradorNome
        {
            get { return GenericEnum<MensageriaIntegrador>.GetDescription(Integrador); }
        }

        [NotMapped]
        public string ModeloNome
        {
            // Modelo is always described as a MensageriaWhatsappModelo, whatever value Tipo holds.
            get { return GenericEnum<MensageriaWhatsappModelo>.GetDescription(Modelo); }
        }
    }
}
