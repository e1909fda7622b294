/*
 * Stores one address of a Pessoa, with a Municipio for city and state, and builds three text forms
 * of it: a readable line, a comma-joined line ending in BRAZIL, and a line that skips empty parts
 * and ends in BRASIL. City and state names come from Municipio and its UF, so they stay empty
 * unless Municipio is loaded.
 */
namespace Models.dbo
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using Enumerador.Seguranca;
    using ViewModels;
    using Enumerador.dbo;

    public class PessoaEndereco
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public long PessoaID { get; set; }

        /// <summary>
        /// The StringLength limits here (CEP 10, Logradouro 100, Numero 30, Bairro 60) are checked
        /// by validation; Complemento and PontoReferencia have no limit in this class.
        /// </summary>
        [Display(Description = "CEP"), StringLength(10, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string CEP { get; set; }

        [Required, StringLength(100, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        [Display(Description = "Logradouro do Endereço", Name = "Logradouro do Endereço")]
        public string Logradouro { get; set; }

        [Display(Description = "Número do Endereço"), StringLength(30, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Numero { get; set; }
        public string Complemento { get; set; }
        public string PontoReferencia { get; set; }

        [Display(Description = "Bairro"), StringLength(60, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Bairro { get; set; }

        /// <summary>
        /// MunicipioID is required and is the key EF pairs with Municipio by naming convention;
        /// BairroEstabelecimentoID has no navigation in this class.
        /// </summary>
        [Required]
        [Display(Description = "Municipio/UF", Name = "Municipio/UF do Endereço")]
        public int MunicipioID { get; set; }
        public long? BairroEstabelecimentoID { get; set; }

        [Display(Description = "Tipo de endereço")]
        [SkipTracking(AuditoriaCampoTipo.Enumerador, typeof(EnderecoTipo))]
        public byte Tipo { get; set; }

        public virtual Municipio Municipio { get; set; }
        public virtual Pessoa Pessoa { get; set; }

        [NotMapped]
        public string TipoNome
        {
            get { return Enumerador.GenericEnum<EnderecoTipo>.GetDescription(Tipo); }
        }

        [NotMapped]
        public string EnderecoFormatado
        {
            get
            {
                string cidade = "";
                string uf = "";

                // When Municipio is loaded, its UF must be loaded too, since UF.Nome is read
                // without a check.
                if (this.Municipio != null)
                {
                    cidade = this.Municipio.Nome;
                    uf = this.Municipio.UF.Nome;
                }

                // Both tests compare with the empty string, so a null Numero also takes this
                // branch and prints as nothing after Logradouro.
                if (Numero != "" && Numero != string.Empty)
                {
                    return string.Format("{0} {1}, {2}, {3},{4}", Logradouro, Numero, this.Bairro, cidade, uf);
                }
                return string.Format("{0}, {1}, {2}, {3}", Logradouro, this.Bairro, cidade, uf);
            }
        }

        [NotMapped]
        public string EnderecoMapaFormatado
        {
            get
            {
                string cidade = "";
                string uf = "";

                if (this.Municipio != null)
                {
                    cidade = this.Municipio.Nome;
                    uf = this.Municipio.UF.Nome;
                }

                if (Numero != "" && Numero != string.Empty)
                {
                    // No spaces are put between parts: with Logradouro "L", Numero "1", Bairro "B"
                    // and no Municipio, the result is "L,1,B,,,BRAZIL".
                    return string.Format("{0},{1},{2},{3},{4},BRAZIL", Logradouro, Numero, this.Bairro, cidade, uf);
                }
                return string.Format("{0},{1},{2},{3},BRAZIL", Logradouro, this.Bairro, cidade, uf);
            }
        }

        [NotMapped]
        public string EnderecoFormatadoDinamico
        {
            get
            {
                string endereco = "";

                string cidade = "";
                string uf = "";

                if (this.Municipio != null)
                {
                    cidade = this.Municipio.Nome;
                    uf = this.Municipio.UF.Nome;
                }

                // Unlike the two properties above, each optional part is added only when it is not
                // empty, with a leading comma, and a present Numero joins Logradouro as "L,1".
                if (Numero != "" && Numero != string.Empty)
                {
                    endereco = endereco + string.Format("{0},{1}", Logradouro, Numero);
                }
                else
                {
                    endereco = endereco + Logradouro;
                }

                if (this.Bairro != "" && this.Bairro != string.Empty)
                {
                    endereco = endereco + string.Format(",{0}", this.Bairro);
                }

                // CEP appears only in this form; a null Bairro or CEP still passes the empty test
                // and adds a bare comma.
                if (CEP != "" && CEP != string.Empty)
                {
                    endereco = endereco + string.Format(",{0}", CEP);
                }

                if (cidade != "" && cidade != string.Empty)
                {
                    endereco = endereco + string.Format(",{0}", cidade);
                }

                if (uf != "" && uf != string.Empty)
                {
                    endereco = endereco + string.Format(",{0}", uf);
                }
                // With Logradouro "L", empty Numero and Bairro, CEP "C" and no Municipio, the
                // result is "L,C,BRASIL".
                return string.Format("{0},{1}", endereco, "BRASIL");
            }
        }

        /// <summary>
        /// PessoaEnderecoGuid is not stored; it only carries text with the object.
        /// </summary>
        [NotMapped]
        public string PessoaEnderecoGuid { get; set; }
    }
}
