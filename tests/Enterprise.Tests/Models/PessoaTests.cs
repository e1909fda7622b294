/*
 * Checks three derived values on Pessoa: which document to show, which address to use for
 * delivery, and the principal phone in digits only.
 */
using Enumerador.dbo;
using Models.dbo;
using Xunit;

namespace Enterprise.Tests.Models
{
    public class PessoaTests
    {
        [Fact]
        public void CNPJCPF_segue_o_tipo_da_pessoa()
        {
            var pessoa = new Pessoa { CNPJ = "12.345.678/0001-90", CPF = "123.456.789-09" };

            pessoa.Tipo = (byte)PessoaTipo.Juridica;
            // The same person holds both documents; changing Tipo alone switches which one CNPJCPF
            // returns.
            Assert.Equal("12.345.678/0001-90", pessoa.CNPJCPF);

            pessoa.Tipo = (byte)PessoaTipo.Fisica;
            Assert.Equal("123.456.789-09", pessoa.CNPJCPF);
        }

        [Fact]
        public void Endereco_de_entrega_na_falta_dele_o_principal()
        {
            var principal = new PessoaEndereco { Tipo = (byte)EnderecoTipo.Principal, Logradouro = "Rua A" };
            var entrega = new PessoaEndereco { Tipo = (byte)EnderecoTipo.Entrega, Logradouro = "Rua B" };
            var pessoa = new Pessoa();
            pessoa.PessoaEndereco.Add(principal);

            // With only the principal address present, delivery falls back to it, while
            // EnderecoEntrega itself stays null.
            Assert.Same(principal, pessoa.EnderecoEntregaOuPrincipalObjeto);
            Assert.Null(pessoa.EnderecoEntrega);

            pessoa.PessoaEndereco.Add(entrega);
            Assert.Same(entrega, pessoa.EnderecoEntregaOuPrincipalObjeto);
        }

        [Fact]
        public void Telefone_do_contato_principal_so_com_digitos()
        {
            var pessoa = new Pessoa();
            pessoa.PessoaContato.Add(new PessoaContato { Tipo = (byte)ContatoTipo.Email, Descricao = "a@b.c", Principal = true });
            pessoa.PessoaContato.Add(new PessoaContato { Tipo = (byte)ContatoTipo.Celular, Descricao = "(85) 98888-7777" });
            pessoa.PessoaContato.Add(new PessoaContato { Tipo = (byte)ContatoTipo.Telefone, Descricao = "(85) 3222-1111", Principal = true });

            // The principal e-mail is skipped because it is not a phone, and the cell number is
            // not principal. The principal landline "(85) 3222-1111" comes back with its
            // punctuation and spaces removed.
            Assert.Equal("8532221111", pessoa.ContatoTelefoneCelularFormatado);
        }
    }
}
