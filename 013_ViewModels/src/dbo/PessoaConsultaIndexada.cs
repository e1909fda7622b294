/*
 * Flattened view of a person for search results, with dates and several identifiers held as
 * strings and the addresses and contacts held as collections. BuscaEndereco chooses one address,
 * and each BuscaEndereco* property reads one field from that choice. BuscaContato joins all
 * contact descriptions into one line. Nothing is cached, so every read repeats the search over the
 * collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ViewModels.dbo
{
    public class PessoaConsultaIndexada
    {
        /// <summary>
        /// Both collections start as empty HashSets, so the lookup properties work on a new object
        /// and return empty results instead of failing.
        /// </summary>
        public PessoaConsultaIndexada()
        {
            PessoaEndereco = new HashSet<PessoaEnderecoIndexada>();
            PessoaContato = new HashSet<PessoaContatoIndexada>();
        }
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public string Inclusao { get; set; }
        public string Edicao { get; set; }
        public Int16 Status { get; set; }
        public int EmpresaID { get; set; }
        public long? EstabelecimentoID { get; set; }
        public bool Ativo { get; set; }
        public string Codigo { get; set; }
        public string Nome { get; set; }
        public string Foto { get; set; }
        public string RazaoSocial { get; set; }
        public string Apelido { get; set; }
        public string Responsavel { get; set; }

        public Boolean Cliente { get; set; }
        public Boolean Fornecedor { get; set; }
        public Boolean Corretor { get; set; }
        public Boolean Proprietario { get; set; }
        public Boolean Iquilino { get; set; }
        public Boolean Colaborador { get; set; }
        public Boolean Vendedor { get; set; }
        public Boolean Procurador { get; set; }
        public Boolean Transportador { get; set; }
        public Boolean Entregador { get; set; }
        public Boolean Contador { get; set; }
        public Boolean Producao { get; set; }

        public byte Tipo { get; set; }
        public byte Origem { get; set; }
        public byte? Sexo { get; set; }

        public string CNPJ { get; set; }
        public string CPF { get; set; }
        public string RG { get; set; }
        public string CRC { get; set; }
        public string PIS { get; set; }
        public string IE { get; set; }
        public string IM { get; set; }
        public string Suframa { get; set; }
        public string IdentificaoEstrangeiro { get; set; }
        public string Nascimento { get; set; }
        public string Abertura { get; set; }
        public string Admissao { get; set; }
        public string Desligamento { get; set; }

        /// <summary>
        /// Declared as ICollection, so the HashSet set in the constructor can be swapped for any
        /// collection, and the lookups only enumerate it.
        /// </summary>
        public virtual ICollection<PessoaEnderecoIndexada> PessoaEndereco { get; set; }

        public virtual ICollection<PessoaContatoIndexada> PessoaContato { get; set; }

        /// <summary>
        /// Picks one address by preference: Principal first, then Entrega, then any address, and null
        /// when there are none.
        /// </summary>
        public PessoaEnderecoIndexada BuscaEndereco
        {
            get
            {
                // FirstOrDefault takes the first match in enumeration order. When there are two
                // Principal addresses, the collection decides which one wins, and a HashSet gives
                // no defined order.
                var m = PessoaEndereco.FirstOrDefault(f => f.Tipo == (byte)Enumerador.dbo.EnderecoTipo.Principal);

                if (m == null)
                    m = PessoaEndereco.FirstOrDefault(f => f.Tipo == (byte)Enumerador.dbo.EnderecoTipo.Entrega);

                if (m == null)
                    m = PessoaEndereco.FirstOrDefault();

                return m;
            }
        }

        public string BuscaEnderecoLogradouro
        {
            get
            {
                // The search runs once per read, and its result is reused for the null check and
                // the field.
                var m = BuscaEndereco;

                // A found address returns its field as stored, which can itself be null, and only
                // a missing address gives the empty string.
                if (m != null)
                    return m.Logradouro;

                return "";
            }
        }

        public string BuscaEnderecoBairro
        {
            get
            {
                var m = BuscaEndereco;

                if (m != null)
                    return m.Bairro;

                return "";
            }
        }

        public string BuscaEnderecoNumero
        {
            get
            {
                var m = BuscaEndereco;

                if (m != null)
                    return m.Numero;

                return "";
            }
        }

        public string BuscaEnderecoCEP
        {
            get
            {
                var m = BuscaEndereco;

                // CEP comes straight from the chosen address with no formatting applied.
                if (m != null)
                    return m.CEP;

                return "";
            }
        }

        public string BuscaEnderecoMunicipio
        {
            get
            {
                var m = BuscaEndereco;

                // The municipality and state come from the flattened MunicipioNome and UFSigla
                // text, not from a nested object.
                if (m != null)
                    return m.MunicipioNome;

                return "";
            }
        }
        
        public string BuscaEnderecoUF
        {
            get
            {
                var m = BuscaEndereco;

                if (m != null)
                    return m.UFSigla;

                return "";
            }
        }

        public string BuscaContato
        {
            get
            {
                // Starts empty, so a person with no contacts gets an empty string. Example:
                // descriptions A and B give "A; B", in the collection's enumeration order.
                var contatos = "";
                foreach(var m in PessoaContato)
                {
                    // The separator is only added once contatos has text, so a leading empty or
                    // null description means no separator goes before the next one.
                    if (!String.IsNullOrEmpty(contatos))
                        contatos += "; ";
                    // A null Descricao adds nothing, since concatenating null to a string leaves
                    // it unchanged.
                    contatos += m.Descricao;
                }
                return contatos;
            }
        }
    }

    /// <summary>
    /// Address row with municipality and state names copied in as text. Its Tipo is what the
    /// person's lookup compares with EnderecoTipo values.
    /// </summary>
    public class PessoaEnderecoIndexada
    {
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public string Inclusao { get; set; }
        public string Edicao { get; set; }
        public long PessoaID { get; set; }

        public string CEP { get; set; }
        public string Logradouro { get; set; }
        public string Numero { get; set; }
        public string Complemento { get; set; }
        public string Bairro { get; set; }

        public int MunicipioID { get; set; }
        public string MunicipioNome { get; set; }

        public string UFSigla { get; set; }
        public string UFNome { get; set; }

        

        public byte Tipo { get; set; }
    }

    /// <summary>
    /// Contact row. The person's BuscaContato uses only Descricao, and Tipo, Observacao and
    /// Principal play no part there.
    /// </summary>
    public class PessoaContatoIndexada
    {
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public string Inclusao { get; set; }
        public string Edicao { get; set; }
        public long PessoaID { get; set; }
        
        public byte Tipo { get; set; }
        public string Descricao { get; set; }
        public string Observacao { get; set; }
        public bool Principal { get; set; }
    }
}
