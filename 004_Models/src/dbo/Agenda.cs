/*
 * Models an Agenda entry owned by an Empresa and a Pessoa, with an optional ClienteID, its start
 * and end, two notification settings, a visibility byte, and entry and exit timestamps with
 * location text. Comments and participants hang off it as AgendaComentario and AgendaParticipante
 * collections, which the constructor creates empty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.dbo
{
    public class Agenda
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        public long PessoaID { get; set; }
        public long? ClienteID { get; set; }
        /// <summary>
        /// StringLength caps Titulo at 250 characters during validation, and the message fills {0}
        /// with the display name and {1} with 250.
        /// </summary>
        [Display(Name = "Título"), StringLength(250, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Titulo { get; set; }
        public string Descricao { get; set; }
        public bool DiaInteiro { get; set; }
        /// <summary>
        /// Date and time are split: Inicio is a DateTime and InicioHora a separate TimeSpan,
        /// likewise Fim and FimHora; nothing here combines them or says how they relate when
        /// DiaInteiro is true.
        /// </summary>
        public DateTime Inicio { get; set; }
        public TimeSpan InicioHora { get; set; }
        public DateTime Fim { get; set; }
        public TimeSpan FimHora { get; set; }
        public string Onde { get; set; }
        public string Cor { get; set; }
        public bool NotificacaoEmail { get; set; }
        /// <summary>
        /// Each notification channel has a flag, a byte Qtde, a byte Tipo and an optional Hora, so
        /// Qtde and Tipo range only from 0 to 255.
        /// </summary>
        public byte NotificacaoEmailQtde { get; set; }
        public byte NotificacaoEmailTipo { get; set; }
        public TimeSpan? NotificacaoEmailHora { get; set; }
        public bool NotificacaoPopup { get; set; }
        public byte NotificacaoPopupQtde { get; set; }
        public byte NotificacaoPopupTipo { get; set; }
        public TimeSpan? NotificacaoPopupHora { get; set; }
        public byte Visibilidade { get; set; }
        public DateTime? EntradaDataHora { get; set; }
        public string EntradaLocalizacao { get; set; }
        /// <summary>
        /// LatLon values are strings, so their format is not fixed by the type.
        /// </summary>
        public string EntradaLatLon { get; set; }
        public DateTime? SaidaDataHora { get; set; }
        public string SaidaLocalizacao { get; set; }
        public string SaidaLatLon { get; set; }

        public virtual Empresa Empresa { get; set; }
        public virtual Pessoa Pessoa { get; set; }

        public virtual ICollection<AgendaComentario> AgendaComentario { get; set; }
        public virtual ICollection<AgendaParticipante> AgendaParticipante { get; set; }

        /// <summary>
        /// Comentario and Individual are NotMapped, so they are never saved or loaded with the row.
        /// </summary>
        [NotMapped]
        public string Comentario { get; set; }

        [NotMapped]
        public bool Individual { get; set; }

        /// <summary>
        /// Both collections start empty so a new Agenda can be filled before saving;
        /// Collection&lt;T&gt; keeps order and allows duplicates.
        /// </summary>
        public Agenda()
        {
            this.AgendaComentario = new Collection<AgendaComentario>();
            this.AgendaParticipante = new Collection<AgendaParticipante>();
        }
    }
}
