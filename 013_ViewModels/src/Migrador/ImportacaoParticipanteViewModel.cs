/*
 * Holds one participant row for import as flat fields: identity and role flags, three address
 * blocks, and numbered phone, email and mobile slots. The principal, billing and delivery address
 * blocks each repeat the same nine fields under a different prefix. Nothing here validates the
 * fields or links them to each other.
 */
using System;

namespace ViewModels.Migrador {
    public class ImportacaoParticipanteViewModel {
        public bool Ativo { get; set; }
        public string Codigo { get; set; }
        public string Nome { get; set; }
        public byte Tipo { get; set; }
        public string CNPJCPF { get; set; }
        public string IERG { get; set; }
        /// <summary>
        /// Cliente, Fornecedor and Transportador are separate flags, so one participant can hold
        /// several roles at once.
        /// </summary>
        public bool Cliente { get; set; }
        public bool Fornecedor { get; set; }
        public bool Transportador { get; set; }
        public string Observacao { get; set; }
        /// <summary>
        /// Nullable, so a missing birth date stays null instead of becoming DateTime.MinValue.
        /// </summary>
        public DateTime? DataNascimento { get; set; }


        public string RazaoSocial { get; set; }
        public string EnderecoPrincipalCEP { get; set; }
        public string EnderecoPrincipalLogradouro { get; set; }
        public string EnderecoPrincipalNumero { get; set; }
        public string EnderecoPrincipalBairro { get; set; }
        public string EnderecoPrincipalComplemento { get; set; }
        public string EnderecoPrincipalReferencia { get; set; }
        /// <summary>
        /// A nullable municipality ID sits beside free-text city and UF; both can be filled, and
        /// nothing here checks that they agree.
        /// </summary>
        public int? EnderecoPrincipalMunicipioID { get; set; }
        public string EnderecoPrincipalCidade { get; set; }
        public string EnderecoPrincipalUF { get; set; }

        /// <summary>
        /// Billing address block, with the same nine fields as the principal one.
        /// </summary>
        public string EnderecoCobrancaCEP { get; set; }
        public string EnderecoCobrancaLogradouro { get; set; }
        public string EnderecoCobrancaNumero { get; set; }
        public string EnderecoCobrancaBairro { get; set; }
        public string EnderecoCobrancaComplemento { get; set; }
        public string EnderecoCobrancaReferencia { get; set; }
        public int? EnderecoCobrancaMunicipioID { get; set; }
        public string EnderecoCobrancaCidade { get; set; }
        public string EnderecoCobrancaUF { get; set; }

        /// <summary>
        /// Delivery address block, again with the same nine fields.
        /// </summary>
        public string EnderecoEntregaCEP { get; set; }
        public string EnderecoEntregaLogradouro { get; set; }
        public string EnderecoEntregaNumero { get; set; }
        public string EnderecoEntregaBairro { get; set; }
        public string EnderecoEntregaComplemento { get; set; }
        public string EnderecoEntregaReferencia { get; set; }
        public int? EnderecoEntregaMunicipioID { get; set; }
        public string EnderecoEntregaCidade { get; set; }
        public string EnderecoEntregaUF { get; set; }


        /// <summary>
        /// Four fixed phone slots, each a number plus a contact name; unused slots stay null.
        /// </summary>
        public string Telefone1Numero { get; set; }
        public string Telefone1Contato { get; set; }
        public string Telefone2Numero { get; set; }
        public string Telefone2Contato { get; set; }
        public string Telefone3Numero { get; set; }
        public string Telefone3Contato { get; set; }
        public string Telefone4Numero { get; set; }
        public string Telefone4Contato { get; set; }
        /// <summary>
        /// Four email slots, each pairing a Descricao with a Contato.
        /// </summary>
        public string Email1Descricao { get; set; }
        public string Email1Contato { get; set; }
        public string Email2Descricao { get; set; }
        public string Email2Contato { get; set; }
        public string Email3Descricao { get; set; }
        public string Email3Contato { get; set; }
        public string Email4Descricao { get; set; }
        public string Email4Contato { get; set; }

        /// <summary>
        /// Four mobile slots, following the phone pattern of a number plus a contact.
        /// </summary>
        public string Celular1Numero { get; set; }
        public string Celular1Contato { get; set; }
        public string Celular2Numero { get; set; }
        public string Celular2Contato { get; set; }
        public string Celular3Numero { get; set; }
        public string Celular3Contato { get; set; }
        public string Celular4Numero { get; set; }
        public string Celular4Contato { get; set; }
    }
}
