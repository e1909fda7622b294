/*
 * Maps a Fiscal.OperacaoInterestadual row that holds an origin UF, a destination UF, a start and
 * optional end, and three percentages. TrackChanges gives it a display name and a path. Each UF
 * appears as a byte key, a name string and a virtual UF navigation.
 */
using Enumerador.Seguranca;
using Models.dbo;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Fiscal
{
    [TrackChanges("Operação Interestadual Fiscal", "Fiscal/OperacaoInterestadual")]
    [Table("Fiscal.OperacaoInterestadual")]
    public class OperacaoInterestadual
    {
        [Key]
        public int ID { get; set; }

        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }

        public DateTime Edicao { get; set; }

        public int EmpresaID { get; set; }

        /// <summary>
        /// Inicio is required while Conclusao is nullable, so a row can have a start and no end.
        /// </summary>
        [Required, Display(Description = "Início")]
        public DateTime Inicio { get; set; }

        [Display(Description = "Conclusão")]
        public DateTime? Conclusao { get; set; }

        /// <summary>
        /// UFOrigemID and UFDestinoID are both bytes that point at UF rows through the UFOrigem and
        /// UFDestino navigations.
        /// </summary>
        [Required, SkipTracking(false), Display(Name = "UF Origem")]
        public byte UFOrigemID { get; set; }

        [Display(Description = "UF Origem")]
        public string UFOrigemNome { get; set; }

        [Required, SkipTracking(false), Display(Name = "UF Destino")]
        public byte UFDestinoID { get; set; }

        [Display(Description = "UF Origem")]
        public string UFDestinoNome { get; set; }

        /// <summary>
        /// Aliquota, Partilha and FCPUFDestino all carry SkipTracking with
        /// AuditoriaCampoTipo.Percentual.
        /// </summary>
        [Display(Description = "Alíquota"), SkipTracking(AuditoriaCampoTipo.Percentual)]
        public decimal Aliquota { get; set; }

        [SkipTracking(AuditoriaCampoTipo.Percentual)]
        public decimal Partilha { get; set; }

        [Display(Description = "FCP UF Destino"), SkipTracking(AuditoriaCampoTipo.Percentual)]
        public decimal FCPUFDestino { get; set; }

        public virtual Empresa Empresa { get; set; }

        public virtual UF UFOrigem { get; set; }

        public virtual UF UFDestino { get; set; }
    }
}
