/*
 * Two ways of turning a Pessoa entity into a plain shape for other layers. GetPessoaJSON builds an
 * anonymous object for the client, filling in defaults for empty fields and nesting the person's
 * addresses, contacts, bank accounts, attachments, payment methods and administrators.
 * ConvertePessoaEmConsultaIndexada copies the person, contacts and addresses into the
 * PessoaConsultaIndexada view model, writing dates as text. Neither method saves anything. Both
 * read navigation properties such as Municipio and UF, so those must be loaded or lazily loadable
 * when the method runs or, for the anonymous object, when it is serialized.
 */
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using Business.dbo;
using Dapper;
using Models;
using Models.dbo;
using Models.Seguranca;
using Infra.Resource;
using ViewModels.dbo;
using System.Transactions;

namespace Repository.dbo
{
    public partial class PessoaRepository : GenericRepository<Pessoa>
    {
        /// <summary>
        /// url is put in front of each attachment's stored Caminho, so it should end with whatever
        /// separator the stored paths expect.
        /// </summary>
        public object GetPessoaJSON(Pessoa pessoa, string url)
        {
            // The nested "from ... select" collections are deferred, so they are evaluated when
            // the object is serialized, and the context must still be usable then for any lazily
            // loaded navigation.
            return new
            {
                pessoa.ID,
                pessoa.Ativo,
                pessoa.Codigo,
                pessoa.Nome,
                pessoa.Apelido,
                Inclusao = pessoa.Inclusao.ToShortDateString(),
                pessoa.Tipo,
                pessoa.Cliente,
                pessoa.Colaborador,
                pessoa.Fornecedor,
                pessoa.Transportador,
                pessoa.Procurador,
                pessoa.Contador,
                Administradora = pessoa.Administradora ?? false,
                Origem = pessoa.Origem == 0 ? (byte)Enumerador.dbo.PessoaOrigem.Nacional : pessoa.Origem,
                PrecoPadraoID = pessoa.PrecoPadraoID,
                PessoaGrupoID = pessoa.PessoaGrupoID,
                PessoaSituacaoID = pessoa.PessoaSituacaoID,
                pessoa.CNPJ,
                pessoa.CPF,
                pessoa.RG,
                pessoa.IE,
                pessoa.IM,
                pessoa.Suframa,
                pessoa.PIS,
                pessoa.CRC,
                pessoa.IdentificaoEstrangeiro,
                pessoa.RazaoSocial,
                pessoa.Responsavel,
                Nascimento = pessoa.Nascimento == null ? "" : pessoa.Nascimento.Value.ToShortDateString(),
                Abertura = pessoa.Abertura == null ? "" : pessoa.Abertura.Value.ToShortDateString(),
                Sexo = pessoa.Sexo ?? (byte)Enumerador.dbo.Sexo.Outro,
                pessoa.Observacao,
                pessoa.Crediario,
                VendedorGUID = pessoa.VendedorObjeto != null ? pessoa.VendedorObjeto.GUID.ToString() : "",
                pessoa.VendedorID,
                pessoa.Vendedor,
                pessoa.Entregador,
                pessoa.Producao,
                PessoaEndereco = from x in pessoa.PessoaEndereco
                                 select new
                                 {
                                     x.ID,
                                     x.GUID,
                                     x.Logradouro,
                                     x.Bairro,
                                     x.CEP,
                                     x.Complemento,
                                     x.PontoReferencia,
                                     x.MunicipioID,
                                     MunicipioNome = x.Municipio.Nome + "/" + x.Municipio.UF.Sigla,
                                     Municipio = new { Id = x.MunicipioID, Nome = x.Municipio.Nome + "/" + x.Municipio.UF.Sigla },
                                     x.Numero,
                                     x.Tipo,
                                     x.TipoNome
                                 },
                PessoaContato = from x in pessoa.PessoaContato
                                select new
                                {
                                    x.ID,
                                    x.Tipo,
                                    x.Descricao,
                                    x.Observacao,
                                    Mascara = x.Tipo == (byte)Enumerador.dbo.ContatoTipo.Celular ||
                                    x.Tipo == (byte)Enumerador.dbo.ContatoTipo.Telefone ||
                                    x.Tipo == (byte)Enumerador.dbo.ContatoTipo.Fax
                                    ? "(99) ?99999-9999" : ""
                                },
                PessoaBanco = from x in pessoa.PessoaBanco
                              select new
                              {
                                  x.ID,
                                  x.Tipo,
                                  x.BancoID,
                                  x.Agencia,
                                  x.AgenciaDV,
                                  x.Conta,
                                  x.ContaDV,
                                  x.Principal,
                              },
                PessoaAnexo = from x in pessoa.PessoaAnexo
                              select new
                              {
                                  x.ID,
                                  x.Nome,
                                  Caminho = url + x.Caminho,
                                  Icone = Infra.Resource.Arquivo.GetIcon(x.Extensao) + " fa-2x"
                              },
                RepresentanteNome = pessoa.RepresentanteNome,
                RepresentanteCPF = pessoa.RepresentanteCPF,
                pessoa.PlanoContaCompraID,
                pessoa.PlanoContaVendaID,
                PessoaFormaPagamento = from x in pessoa.PessoaFormaPagamento
                                       select new
                                       {
                                           x.ID,
                                           x.GUID,
                                           x.FormaPagamentoID,
                                           x.Tipo,
                                           FormaPagamentoGUID = x.FormaPagamento.GUID.ToString()
                                       },
                PessoaAdministradora = from s in pessoa.PessoaAdministradora
                                       select new
                                       {
                                           s.ID,
                                           s.Administradora,
                                       }
            };
        }
        /// <summary>
        /// Builds the flat search-index model. Among the child collections, only contacts and
        /// addresses are copied; banks, attachments and the rest are left out.
        /// </summary>
        public ViewModels.dbo.PessoaConsultaIndexada ConvertePessoaEmConsultaIndexada(Pessoa pessoa)
        {
            var obj = new PessoaConsultaIndexada();
            obj.ID = pessoa.ID;
            obj.GUID = pessoa.GUID;
            obj.Codigo = pessoa.Codigo;

            // A null optional date (Abertura, Admissao, Desligamento, Nascimento) is skipped and
            // the target property keeps whatever the view model starts with; a present one is
            // written in the current culture's short date pattern.
            if (pessoa.Abertura != null)
            {
                obj.Abertura = pessoa.Abertura.Value.ToShortDateString();
            }
            if (pessoa.Admissao != null)
            {
                obj.Admissao = pessoa.Admissao.Value.ToShortDateString();
            }
            obj.Apelido = pessoa.Apelido;
            obj.Ativo = pessoa.Ativo;
            obj.Cliente = pessoa.Cliente;
            obj.CNPJ = pessoa.CNPJ;
            obj.Colaborador = pessoa.Colaborador;
            obj.Contador = pessoa.Contador;
            obj.Corretor = pessoa.Corretor;
            obj.CPF = pessoa.CPF;
            obj.CRC = pessoa.CRC;


            if (pessoa.Desligamento != null)
            {
                obj.Desligamento = pessoa.Desligamento.Value.ToShortDateString();
            }
            // Edicao and Inclusao use the fixed pattern day/month/year with 24-hour time and
            // seconds, so they read the same whatever the thread culture, unlike the short-date
            // fields.
            obj.Edicao = pessoa.Edicao.ToString("dd/MM/yyyy HH:mm:ss");
            obj.EmpresaID = pessoa.EmpresaID;
            obj.Entregador = pessoa.Entregador;
            obj.EstabelecimentoID = pessoa.EstabelecimentoID;
            obj.Fornecedor = pessoa.Fornecedor;
            obj.IdentificaoEstrangeiro = pessoa.IdentificaoEstrangeiro;
            obj.IE = pessoa.IE;
            obj.IM = pessoa.IM;
            obj.Inclusao = pessoa.Inclusao.ToString("dd/MM/yyyy HH:mm:ss");
            obj.Iquilino = pessoa.Iquilino;

            if (pessoa.Nascimento != null)
            {
                obj.Nascimento = pessoa.Nascimento.Value.ToShortDateString();
            }

            obj.Nome = pessoa.Nome;
            obj.Origem = pessoa.Origem;
            obj.PIS = pessoa.PIS;
            obj.Procurador = pessoa.Procurador;
            obj.Proprietario = pessoa.Proprietario;
            obj.RazaoSocial = pessoa.RazaoSocial;
            obj.Responsavel = pessoa.Responsavel;
            obj.RG = pessoa.RG;
            obj.Sexo = pessoa.Sexo;
            obj.Status = pessoa.Status;
            obj.Suframa = pessoa.Suframa;
            obj.Tipo = pessoa.Tipo;
            obj.Transportador = pessoa.Transportador;
            obj.Vendedor = pessoa.Vendedor;

            foreach (var item in pessoa.PessoaContato)
            {
                var contato = new PessoaContatoIndexada();
                contato.Descricao = item.Descricao;
                contato.Edicao = item.Edicao.ToString("dd/MM/yyyy HH:mm:ss");
                contato.GUID = item.GUID;
                contato.ID = item.ID;
                contato.Inclusao = item.Inclusao.ToString("dd/MM/yyyy HH:mm:ss");
                contato.Observacao = item.Observacao;
                contato.Principal = item.Principal;
                contato.Tipo = item.Tipo;

                obj.PessoaContato.Add(contato);
            }

            foreach (var item in pessoa.PessoaEndereco)
            {
                var endereco = new PessoaEnderecoIndexada();
                endereco.Bairro = item.Bairro;
                endereco.Edicao = item.Edicao.ToString("dd/MM/yyyy HH:mm:ss");
                endereco.GUID = item.GUID;
                endereco.ID = item.ID;
                endereco.Inclusao = item.Inclusao.ToString("dd/MM/yyyy HH:mm:ss");
                endereco.CEP = item.CEP;
                endereco.Complemento = item.Complemento;
                endereco.Logradouro = item.Logradouro;
                endereco.MunicipioID = item.MunicipioID;
                // If the address has no loaded Municipio, it is queried by MunicipioID together
                // with its UF. The id must match an existing row; otherwise municipio is null and
                // the next line throws.
                var municipio = item.Municipio ?? context.Municipio.Include(i => i.UF).FirstOrDefault(f => f.ID == item.MunicipioID);
                endereco.MunicipioNome = municipio.Nome;
                endereco.Numero = item.Numero;
                // The UF name and abbreviation come from the municipality's UF, so the Include
                // above is needed when the fallback query is taken.
                endereco.UFNome = municipio.UF.Nome;
                endereco.UFSigla = municipio.UF.Sigla;
                endereco.Tipo = item.Tipo;

                obj.PessoaEndereco.Add(endereco);
            }

            return obj;
        }
    }
}
