/*
 * Entity for table Gerencia.Fluxo: a titled item per company whose state is kept in several byte
 * codes. It also holds customer contact text, optional people given by Pessoa keys, and separate
 * development and quality sections. Attachments, history and comments hang off it as child
 * collections. StatusNome turns Status into text through FluxoStatus. DataAtendimento and
 * HoraAtendimento are plain strings outside the table that only callers set.
 */
using Enumerador.Gerencia;
using Models.dbo;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Gerencia
{
    [Table("Gerencia.Fluxo")]
    public class Fluxo
    {
        /// <summary>
        /// The child collections start empty, so items can be added before the context loads or
        /// saves them.
        /// </summary>
        public Fluxo()
        {
            this.FluxoAnexo = new HashSet<FluxoAnexo>();
            this.FluxoHistorico = new HashSet<FluxoHistorico>();
            this.FluxoComentario = new HashSet<FluxoComentario>();
        }

        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        /// <summary>
        /// Each of these byte codes ranges from 0 to 255; of them, only Status has a description
        /// property here.
        /// </summary>
        public byte Tipo { get; set; }
        public byte Modelo { get; set; }
        public byte Status { get; set; }
        public byte Situacao { get; set; }
        public byte Ambiente { get; set; }
        public byte Prioridade { get; set; }
        public byte Destino { get; set; }
        public DateTime DataHora { get; set; }
        public string Titulo { get; set; }
        public string Descricao { get; set; }
        public string ClienteResponsavel { get; set; }
        public string ClienteResponsavelTelefone { get; set; }
        /// <summary>
        /// These people are optional and null when unset. PessoaCriadoID, PessoaClienteID and the
        /// later development and quality IDs each pair with a Pessoa navigation below.
        /// </summary>
        public long? PessoaCriadoID { get; set; }
        public long? PessoaAtendenteID { get; set; }
        public long? PessoaClienteID { get; set; }
        public byte BugTipo { get; set; }
        /// <summary>
        /// Null until a delivery forecast is set.
        /// </summary>
        public DateTime? DesenvolvimentoPrevisaoEntrega { get; set; }
        public string DesenvolvimentoDescricao { get; set; }
        public long? DesenvolvimentoPessoaID { get; set; }
        public byte QualidadeTipo { get; set; }
        public byte QualidadeSituacao { get; set; }
        public byte QualidadeClassificacao { get; set; }
        public string QualidadeDescricao { get; set; }
        /// <summary>
        /// Null while no finish time is recorded.
        /// </summary>
        public DateTime? QualidadeFinalizado { get; set; }
        public long? QualidadePessoaID { get; set; }

        #region Relacionamentos
        public virtual Pessoa PessoaCriado { get; set; }

        public virtual Pessoa PessoaCliente { get; set; }

        public virtual Pessoa DesenvolvimentoPessoa { get; set; }

        public virtual Pessoa QualidadePessoa { get; set; }

        public virtual ICollection<FluxoAnexo> FluxoAnexo { get; set; }
        public virtual ICollection<FluxoHistorico> FluxoHistorico { get; set; }
        public virtual ICollection<FluxoComentario> FluxoComentario { get; set; }
        #endregion

        #region Não mapeados
        /// <summary>
        /// Description of Status, read through GenericEnum&lt;FluxoStatus&gt; and computed on each
        /// read.
        /// </summary>
        [NotMapped]
        public string StatusNome { get { return Enumerador.GenericEnum<FluxoStatus>.GetDescription((int)this.Status); } }
        [NotMapped]
        public string DataAtendimento { get; set; }
        [NotMapped]
        public string HoraAtendimento { get; set; }
        #endregion
    }
}
