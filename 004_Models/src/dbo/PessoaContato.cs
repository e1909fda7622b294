/*
 * Stores one contact entry of a Pessoa, typed by a ContatoTipo byte, and derives its type name
 * and, for phone-like types, a prefixed number text.
 */
namespace Models.dbo
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using Enumerador.Seguranca;
    using ViewModels;
    using Enumerador.dbo;

    public class PessoaContato
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public long PessoaID { get; set; }

        /// <summary>
        /// SkipTracking names ContatoTipo as the enum behind this byte.
        /// </summary>
        [Required]
        [Display(Description = "Tipo do Contato")]
        [SkipTracking(AuditoriaCampoTipo.Enumerador, typeof(ContatoTipo))]
        public byte Tipo { get; set; }

        [Required, StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        [Display(Description = "Descrição do Contato", Name = "Descrição do Contato")]
        public string Descricao { get; set; }

        [Display(Description = "Observação do Contato", Name = "Observação do Contato")]
        public string Observacao { get; set; }
        public bool Principal { get; set; }

        public virtual Pessoa Pessoa { get; set; }

        [NotMapped]
        public string TipoNome
        {
            get { return Enumerador.GenericEnum<Enumerador.dbo.ContatoTipo>.GetDescription(Tipo); }
        }
        
        [NotMapped]
        public string PessoaContatoGuid { get; set; }

        [NotMapped]
        public string DescricaoFormatado
        {
            get
            {
                // Only Celular, Telefone and Whatsapp get a prefix; other types return Descricao
                // as stored.
                if (Tipo == (byte)ContatoTipo.Celular || Tipo == (byte)ContatoTipo.Telefone || Tipo == (byte)ContatoTipo.Whatsapp)
                {
                    if (!string.IsNullOrEmpty(Descricao))
                    {
                        // An 8-character value gets "859" in front and a 9-character one gets
                        // "85", so "12345678" becomes "85912345678". Any other length, including a
                        // value that already carries the prefix, is returned unchanged, and
                        // because no digit check is made, any 8 or 9 characters are prefixed.
                        if (Descricao.Length == 8)
                        {
                            return "859" + Descricao;
                        }
                        else if (Descricao.Length == 9)
                        {
                            return "85" + Descricao;
                        }
                    }
                }
                return Descricao;
            }
        }
    }
}
