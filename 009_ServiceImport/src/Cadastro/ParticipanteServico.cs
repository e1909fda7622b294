/*
 * Imports people and their person groups and situations from a remote server into the local
 * EntitiesContext, matching each record by GUID and updating it or creating it. Sincroniza either
 * pages through the server's full list with skip/take requests or processes a list handed to it.
 * For each person it copies the scalar fields, resolves referenced records through other services'
 * BuscaOuCriacao methods, and reconciles six child collections before saving. The BuscaOuCriacao
 * methods look locally first; on a miss they fetch that one record from the server, run the
 * matching sync, then read it back. A per-instance set of person GUIDs being synced is shared
 * across nested calls, so seller lookups that loop back stop instead of recursing.
 */
using Infra.Resource;
using Models;
using Models.dbo;
using Models.Movimentacao;
using Models.Ponto;
using Newtonsoft.Json;
using RestSharp;
using ServiceImport.Configuracao;
using ServiceImport.Financeiro;
using ServiceImport.Movimentacao;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace ServiceImport.Cadastro
{
    /// <summary>
    /// Relies on _context, _caminhoServidor, _guid and _token and on the ObterDados and
    /// ObterPorGuid helpers from BaseServico. Every helper service created below is built from
    /// those same four values, so all writes go through one context.
    /// </summary>
    public class ParticipanteServico : BaseServico
    {
        /// <summary>
        /// GUIDs of people whose Sincroniza pass is under way on this instance, including the outer
        /// frames of nested calls. BuscaOuCriacaoPorGuid returns null for any GUID in this set
        /// instead of recursing. Each entry is removed after its save by the frame that added it,
        /// and the whole set is cleared when Sincroniza fails.
        /// </summary>
        private readonly HashSet<Guid> _pessoasEmSincronizacao = new HashSet<Guid>();

        /// <summary>
        /// Both constructors forward the same four values to BaseServico. The ref form never
        /// reassigns the caller's variable here.
        /// </summary>
        public ParticipanteServico(ref EntitiesContext context, string caminhoServidor, string guid, string token)
            : base(context, caminhoServidor, guid, token)
        {
        }
        public ParticipanteServico(EntitiesContext context, string caminhoServidor, string guid, string token)
            : base(context, caminhoServidor, guid, token)
        {
        }
        /// <summary>
        /// An empty retornoObjetosPessoa means the method fetches every person from the server in
        /// batches of quantidadeRegistrosPorRequisicao. A non-empty list is processed once, as
        /// given, with no paging requests. Each person is saved on its own, so a failure part-way
        /// leaves the people already handled committed and rethrows a wrapped exception.
        /// </summary>
        public void Sincroniza(Empresa empresa, List<Pessoa> retornoObjetosPessoa, int quantidadeRegistrosPorRequisicao = 1)
        {
            try
            {
                // Stays 1 when the caller supplies a list, so the loop below makes a single pass
                // over that list.
                int totalLotesPedido = 1;

                if (!retornoObjetosPessoa.Any())
                {
                    // Asks the server for the total number of people for this _guid. The body must
                    // be a plain integer, because Convert.ToInt32 below throws otherwise.
                    var client = new RestClient(_caminhoServidor + "/api/SincronizaParticipante/GetTodosTotais?guid=" + _guid);
                    var request = new RestRequest(Method.GET);
                    request.AddHeader("Content-Type", "application/json");
                    request.AddHeader("Authorization", string.Format("bearer {0}", _token));

                    int totalRegistrosLote = 0;
                    var response = client.Execute(request);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        totalRegistrosLote = Convert.ToInt32(response.Content);
                    }
                    else
                    {
                        // Any non-OK status aborts before a batch is read. The catch at the end
                        // wraps the exception.
                        throw new Exception(response.StatusDescription + " - " + response.Content);
                    }
                    // Rounds the batch count up. With 25 records and 10 per request, 25 / 10 = 2,
                    // and because 2 * 10 != 25 one batch is added, giving 3. With 20 records the
                    // product matches and 2 batches remain. quantidadeRegistrosPorRequisicao is a
                    // divisor here, so it must be above zero.
                    totalLotesPedido = totalRegistrosLote > quantidadeRegistrosPorRequisicao ? totalRegistrosLote / quantidadeRegistrosPorRequisicao : 1;
                    if ((totalLotesPedido * quantidadeRegistrosPorRequisicao) != totalRegistrosLote)
                    {
                        totalLotesPedido = totalLotesPedido + 1;
                    }
                }
                for (int lote = 1; lote <= totalLotesPedido; lote++)
                {
                    // True on every pass when paging. It is false only on the first pass when the
                    // caller supplied the list, because the list is emptied at the end of each
                    // pass.
                    if (!retornoObjetosPessoa.Any())
                    {
                        // For example, batch 3 with 10 per request skips 20 records and takes the
                        // next 10.
                        int registrosPular = (lote - 1) * quantidadeRegistrosPorRequisicao;
                        string urlParametro = string.Format("guid={0}&skip={1}&take={2}", _guid, registrosPular, quantidadeRegistrosPorRequisicao);

                        var client = new RestClient(_caminhoServidor + "/api/SincronizaParticipante/GetTodosLote?" + urlParametro);
                        var request = new RestRequest(Method.GET);
                        request.AddHeader("Content-Type", "application/json");
                        request.AddHeader("Authorization", string.Format("bearer {0}", _token));
                        var response = client.Execute(request);
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            // The downloaded batch replaces the working list, and the foreach
                            // below processes it.
                            retornoObjetosPessoa = JsonConvert.DeserializeObject<List<Pessoa>>(response.Content);
                        }
                        else
                        {
                            throw new Exception(response.StatusDescription + " - " + response.Content);
                        }
                    }

                    int cont = 1;
                    foreach (var item in retornoObjetosPessoa)
                    {
                        // The GUID is turned into a string and parsed back, so a malformed value
                        // throws FormatException and aborts the sync.
                        var guid = Guid.Parse(item.GUID.ToString());
                        // Add returns false when the GUID is already marked. In that case this
                        // frame does not own the mark and leaves it in place when the item ends.
                        bool marcadoEmSincronizacao = _pessoasEmSincronizacao.Add(guid);
                        // Queries the database by GUID through the context. People saved by
                        // earlier items or by nested calls are found here, so a repeated GUID
                        // updates the existing row instead of inserting a new one.
                        Pessoa objetoExiste = _context.Pessoa.FirstOrDefault(x => x.GUID == guid);
                        if (objetoExiste == null)
                        {
                            objetoExiste = new Pessoa();
                        }

                        // Server dates arrive as formatted strings and are parsed with the current
                        // culture. A null string gives DateTime.MinValue, and an unparsable string
                        // throws.
                        objetoExiste.Edicao = Convert.ToDateTime(item.EdicaoFormatado);
                        objetoExiste.Status = item.Status;
                        objetoExiste.Nome = item.Nome;
                        objetoExiste.Codigo = item.Codigo;
                        // Ownership always comes from the empresa argument, never from the
                        // incoming record.
                        objetoExiste.EmpresaID = empresa.ID;
                        objetoExiste.Foto = item.Foto;
                        objetoExiste.Ativo = item.Ativo;
                        objetoExiste.Tipo = item.Tipo;
                        objetoExiste.Origem = item.Origem;
                        objetoExiste.RazaoSocial = item.RazaoSocial;
                        objetoExiste.Apelido = item.Apelido;
                        objetoExiste.Responsavel = item.Responsavel;
                        objetoExiste.Cliente = item.Cliente;
                        objetoExiste.Fornecedor = item.Fornecedor;
                        objetoExiste.Corretor = item.Corretor;
                        objetoExiste.Proprietario = item.Proprietario;
                        objetoExiste.Iquilino = item.Iquilino;
                        objetoExiste.Colaborador = item.Colaborador;
                        objetoExiste.Procurador = item.Procurador;
                        objetoExiste.Transportador = item.Transportador;
                        objetoExiste.Vendedor = item.Vendedor;
                        objetoExiste.Contador = item.Contador;
                        objetoExiste.Entregador = item.Entregador;
                        objetoExiste.Crediario = item.Crediario;
                        objetoExiste.CNPJ = item.CNPJ;
                        objetoExiste.CPF = item.CPF;
                        objetoExiste.RG = item.RG;
                        objetoExiste.PIS = item.PIS;
                        objetoExiste.IE = item.IE;
                        objetoExiste.IM = item.IM;
                        objetoExiste.Suframa = item.Suframa;
                        objetoExiste.IdentificaoEstrangeiro = item.IdentificaoEstrangeiro;
                        objetoExiste.Identificacao = item.Identificacao;
                        // For optional dates, a null or empty value clears the local value instead
                        // of keeping the old one. Abertura, Admissao and Desligamento below follow
                        // the same rule.
                        if (string.IsNullOrEmpty(item.NascimentoFormatado))
                        {
                            objetoExiste.Nascimento = null;
                        }
                        else
                        {
                            objetoExiste.Nascimento = Convert.ToDateTime(item.NascimentoFormatado);
                        }
                        if (string.IsNullOrEmpty(item.AberturaFormatado))
                        {
                            objetoExiste.Abertura = null;
                        }
                        else
                        {
                            objetoExiste.Abertura = Convert.ToDateTime(item.AberturaFormatado);
                        }
                        objetoExiste.CRC = item.CRC;
                        objetoExiste.Sexo = item.Sexo;
                        objetoExiste.EstadoCivil = item.EstadoCivil;
                        if (string.IsNullOrEmpty(item.AdmissaoFormatado))
                        {
                            objetoExiste.Admissao = null;
                        }
                        else
                        {
                            objetoExiste.Admissao = Convert.ToDateTime(item.AdmissaoFormatado);
                        }
                        if (string.IsNullOrEmpty(item.DesligamentoFormatado))
                        {
                            objetoExiste.Desligamento = null;
                        }
                        else
                        {
                            objetoExiste.Desligamento = Convert.ToDateTime(item.DesligamentoFormatado);
                        }
                        // Reference fields carry GUIDs that are turned into local IDs. An empty
                        // GUID clears the link; otherwise PrecoServico finds or imports the price,
                        // and a null result also clears the link instead of failing. Horario,
                        // PessoaGrupo and PessoaSituacao below follow the same pattern.
                        if (string.IsNullOrEmpty(item.PrecoPadraoGUID))
                        {
                            objetoExiste.PrecoPadraoID = null;
                        }
                        else
                        {

                            var itemGUID = Guid.Parse(item.PrecoPadraoGUID);
                            // A new service is created for each item on the same context, so
                            // anything it imports is written through that context before this
                            // person is saved.
                            PrecoServico preco = new PrecoServico(_context, _caminhoServidor, _guid, _token);
                            Preco precoEncontrado = preco.BuscaOuCriacaoPorGuid(empresa, itemGUID);
                            if (precoEncontrado != null)
                            {
                                objetoExiste.PrecoPadraoID = precoEncontrado.ID;
                            }
                            else
                            {
                                objetoExiste.PrecoPadraoID = null;
                            }
                        }
                        if (string.IsNullOrEmpty(item.HorarioGUID))
                        {
                            objetoExiste.HorarioID = null;
                        }
                        else
                        {
                            var itemGUID = Guid.Parse(item.HorarioGUID);
                            HorarioServico horario = new HorarioServico(_context, _caminhoServidor, _guid, _token);
                            Horario horarioEncontrado = horario.BuscaOuCriacaoPorGuid(empresa, itemGUID);
                            if (horarioEncontrado != null)
                            {
                                objetoExiste.HorarioID = horarioEncontrado.ID;
                            }
                            else
                            {
                                objetoExiste.HorarioID = null;
                            }
                        }
                        objetoExiste.Salario = item.Salario;
                        objetoExiste.Filiacao1 = item.Filiacao1;
                        objetoExiste.Filiacao2 = item.Filiacao2;
                        objetoExiste.Escolaridade = item.Escolaridade;
                        // An empty incoming password keeps the stored one. Every other scalar
                        // copied above is overwritten even when the incoming value is empty.
                        if (!string.IsNullOrEmpty(item.Senha))
                        {
                            objetoExiste.Senha = item.Senha;
                        }
                        if (string.IsNullOrEmpty(item.PessoaGrupoGUID))
                        {
                            objetoExiste.PessoaGrupoID = null;
                        }
                        else
                        {
                            var itemGUID = Guid.Parse(item.PessoaGrupoGUID);
                            // Resolved within this class. On a local miss it fetches the group and
                            // runs SincronizaPessoaGrupo, which saves it before the ID is read
                            // here.
                            PessoaGrupo pessoaGrupoEncontrado = BuscaOuCriacaoPorGuidPessoaGrupo(empresa, itemGUID);
                            if (pessoaGrupoEncontrado != null)
                            {
                                objetoExiste.PessoaGrupoID = pessoaGrupoEncontrado.ID;
                            }
                            else
                            {
                                objetoExiste.PessoaGrupoID = null;
                            }
                        }
                        if (string.IsNullOrEmpty(item.PessoaSituacaoGUID))
                        {
                            objetoExiste.PessoaSituacaoID = null;
                        }
                        else
                        {
                            var itemGUID = Guid.Parse(item.PessoaSituacaoGUID);
                            PessoaSituacao pessoaSituacaoEncontrado = BuscaOuCriacaoPorGuidPessoaSituacao(empresa, itemGUID);
                            if (pessoaSituacaoEncontrado != null)
                            {
                                objetoExiste.PessoaSituacaoID = pessoaSituacaoEncontrado.ID;
                            }
                            else
                            {
                                objetoExiste.PessoaSituacaoID = null;
                            }
                        }
                        objetoExiste.Observacao = item.Observacao;
                        if (string.IsNullOrEmpty(item.VendedorGUID))
                        {
                            objetoExiste.VendedorID = null;
                        }
                        else
                        {
                            var itemGUID = Guid.Parse(item.VendedorGUID);
                            // Can recurse into Sincroniza for the seller when it is not yet local.
                            // That nested call saves before returning, so the seller's ID is
                            // available here. A seller GUID that the server does not return, or a
                            // seller still being synced further up (such as the person itself),
                            // leaves VendedorID null.
                            Pessoa pessoaEncontrado = BuscaOuCriacaoPorGuid(empresa, itemGUID);
                            if (pessoaEncontrado != null)
                            {
                                objetoExiste.VendedorID = pessoaEncontrado.ID;
                            }
                            else
                            {
                                objetoExiste.VendedorID = null;
                            }
                        }
                        // Each child collection is reconciled by GUID in two steps. First, every
                        // local child whose GUID is absent from the incoming list is deleted
                        // through the context; then incoming children are updated or added. An
                        // empty incoming list therefore deletes every local child of that kind.
                        // The loop runs backwards so that positions already visited stay valid if
                        // a removal shrinks the collection.
                        for (int i = objetoExiste.PessoaBanco.Count - 1; i >= 0; i--)
                        {
                            if (item.PessoaBanco.All(x => x.GUID != objetoExiste.PessoaBanco.ElementAt(i).GUID))
                            {
                                _context.PessoaBanco.Remove(objetoExiste.PessoaBanco.ElementAt(i));
                            }
                        }
                        foreach (var itemPessoaBanco in item.PessoaBanco)
                        {
                            // Matches only against this person's own local children, so the same
                            // child GUID under another person is not picked up.
                            PessoaBanco pessoaBancoEncontrado = objetoExiste.PessoaBanco.FirstOrDefault(x => x.GUID == itemPessoaBanco.GUID);
                            if (pessoaBancoEncontrado == null)
                            {
                                pessoaBancoEncontrado = new PessoaBanco();
                            }
                            // A bank account is written only when its BancoID matches an existing
                            // local Banco row. Otherwise the incoming account is skipped: a new
                            // account is not added, and an existing one keeps its old values.
                            // BancoID is copied as a numeric ID and is not mapped by GUID.
                            if (_context.Banco.FirstOrDefault(f => f.ID == itemPessoaBanco.BancoID) != null)
                            {
                                pessoaBancoEncontrado.Tipo = itemPessoaBanco.Tipo;
                                pessoaBancoEncontrado.Agencia = itemPessoaBanco.Agencia;
                                pessoaBancoEncontrado.AgenciaDV = itemPessoaBanco.AgenciaDV;
                                pessoaBancoEncontrado.Principal = itemPessoaBanco.Principal;
                                pessoaBancoEncontrado.BancoID = itemPessoaBanco.BancoID;
                                pessoaBancoEncontrado.Conta = itemPessoaBanco.Conta;
                                pessoaBancoEncontrado.ContaDV = itemPessoaBanco.ContaDV;
                                // ID 0 marks a child that is not stored yet. It receives the
                                // server GUID and is attached to the person, so the save below
                                // inserts it. Existing children are already tracked and need no
                                // Add.
                                if (pessoaBancoEncontrado.ID == 0)
                                {
                                    pessoaBancoEncontrado.GUID = itemPessoaBanco.GUID;
                                    objetoExiste.PessoaBanco.Add(pessoaBancoEncontrado);
                                }
                            }
                        }

                        for (int i = objetoExiste.PessoaContato.Count - 1; i >= 0; i--)
                        {
                            if (item.PessoaContato.All(x => x.GUID != objetoExiste.PessoaContato.ElementAt(i).GUID))
                            {
                                _context.PessoaContato.Remove(objetoExiste.PessoaContato.ElementAt(i));
                            }
                        }
                        foreach (var itemPessoaContato in item.PessoaContato)
                        {
                            PessoaContato pessoaContatoEncontrado = objetoExiste.PessoaContato.FirstOrDefault(x => x.GUID == itemPessoaContato.GUID);
                            if (pessoaContatoEncontrado == null)
                            {
                                pessoaContatoEncontrado = new PessoaContato();
                            }
                            // Contacts have no external references, so every incoming contact is
                            // copied in full, whether it is new or existing.
                            pessoaContatoEncontrado.Tipo = itemPessoaContato.Tipo;
                            pessoaContatoEncontrado.Descricao = itemPessoaContato.Descricao;
                            pessoaContatoEncontrado.Observacao = itemPessoaContato.Observacao;
                            pessoaContatoEncontrado.Principal = itemPessoaContato.Principal;
                            if (pessoaContatoEncontrado.ID == 0)
                            {
                                pessoaContatoEncontrado.GUID = itemPessoaContato.GUID;
                                objetoExiste.PessoaContato.Add(pessoaContatoEncontrado);
                            }
                        }

                        for (int i = objetoExiste.PessoaEndereco.Count - 1; i >= 0; i--)
                        {
                            if (item.PessoaEndereco.All(x => x.GUID != objetoExiste.PessoaEndereco.ElementAt(i).GUID))
                            {
                                _context.PessoaEndereco.Remove(objetoExiste.PessoaEndereco.ElementAt(i));
                            }
                        }
                        foreach (var itemPessoaEndereco in item.PessoaEndereco)
                        {
                            PessoaEndereco pessoaEnderecoEncontrado = objetoExiste.PessoaEndereco.FirstOrDefault(x => x.GUID == itemPessoaEndereco.GUID);
                            if (pessoaEnderecoEncontrado == null)
                            {
                                pessoaEnderecoEncontrado = new PessoaEndereco();
                            }
                            pessoaEnderecoEncontrado.Tipo = itemPessoaEndereco.Tipo;
                            // An empty street name is stored as the fixed text "Sem Logradouro"
                            // instead of being left empty.
                            if (string.IsNullOrEmpty(itemPessoaEndereco.Logradouro))
                            {
                                pessoaEnderecoEncontrado.Logradouro = "Sem Logradouro";
                            }
                            else
                            {
                                pessoaEnderecoEncontrado.Logradouro = itemPessoaEndereco.Logradouro;
                            }
                            // MunicipioID is taken as a numeric ID from the server, with no GUID
                            // lookup.
                            pessoaEnderecoEncontrado.MunicipioID = itemPessoaEndereco.MunicipioID;
                            pessoaEnderecoEncontrado.Numero = itemPessoaEndereco.Numero;
                            pessoaEnderecoEncontrado.Bairro = itemPessoaEndereco.Bairro;
                            pessoaEnderecoEncontrado.CEP = itemPessoaEndereco.CEP;
                            pessoaEnderecoEncontrado.Complemento = itemPessoaEndereco.Complemento;
                            pessoaEnderecoEncontrado.PontoReferencia = itemPessoaEndereco.PontoReferencia;
                            if (pessoaEnderecoEncontrado.ID == 0)
                            {
                                pessoaEnderecoEncontrado.GUID = itemPessoaEndereco.GUID;
                                objetoExiste.PessoaEndereco.Add(pessoaEnderecoEncontrado);
                            }
                        }

                        for (int i = objetoExiste.PessoaComissao.Count - 1; i >= 0; i--)
                        {
                            if (item.PessoaComissao.All(x => x.GUID != objetoExiste.PessoaComissao.ElementAt(i).GUID))
                            {
                                _context.PessoaComissao.Remove(objetoExiste.PessoaComissao.ElementAt(i));
                            }
                        }
                        foreach (var vendedorComissao in item.PessoaComissao)
                        {
                            PessoaComissao pessoaComissao = objetoExiste.PessoaComissao.FirstOrDefault(x => x.GUID == vendedorComissao.GUID);
                            if (pessoaComissao == null)
                            {
                                pessoaComissao = new PessoaComissao();
                            }
                            if (!string.IsNullOrEmpty(vendedorComissao.GUID.ToString()))
                            {
                                pessoaComissao.GUID = vendedorComissao.GUID;
                                // The commission is resolved by ComissaoGuid through
                                // ComissaoServico on the shared context, and its ID is stored on
                                // the link.
                                var itemGUID = Guid.Parse(vendedorComissao.ComissaoGuid);
                                ComissaoServico comissao = new ComissaoServico(_context, _caminhoServidor, _guid, _token);
                                var comissaoEncontrado = comissao.BuscaOuCriacaoPorGuid(empresa, itemGUID);
                                if (pessoaComissao != null)
                                {
                                    pessoaComissao.ComissaoID = comissaoEncontrado.ID;
                                }
                            }

                            // The weekday flags are copied for every link, new or existing.
                            pessoaComissao.Domingo = vendedorComissao.Domingo;
                            pessoaComissao.Segunda = vendedorComissao.Segunda;
                            pessoaComissao.Terca = vendedorComissao.Terca;
                            pessoaComissao.Quarta = vendedorComissao.Quarta;
                            pessoaComissao.Quinta = vendedorComissao.Quinta;
                            pessoaComissao.Sexta = vendedorComissao.Sexta;
                            pessoaComissao.Sabado = vendedorComissao.Sabado;
                            if (pessoaComissao.ID == 0)
                            {
                                objetoExiste.PessoaComissao.Add(pessoaComissao);
                            }
                        }

                        for (int i = objetoExiste.PessoaEstabelecimento.Count - 1; i >= 0; i--)
                        {
                            if (item.PessoaEstabelecimento.All(x => x.GUID != objetoExiste.PessoaEstabelecimento.ElementAt(i).GUID))
                            {
                                _context.PessoaEstabelecimento.Remove(objetoExiste.PessoaEstabelecimento.ElementAt(i));
                            }
                        }
                        foreach (var PessoaEstabelecimento in item.PessoaEstabelecimento)
                        {
                            PessoaEstabelecimento pessoaEstabelecimentoEncontrado = objetoExiste.PessoaEstabelecimento.FirstOrDefault(x => x.GUID == PessoaEstabelecimento.GUID);
                            if (pessoaEstabelecimentoEncontrado == null)
                            {
                                pessoaEstabelecimentoEncontrado = new PessoaEstabelecimento();
                            }
                            // Unlike the optional references on the person, an establishment link
                            // is mandatory. An empty EstabelecimentoGuid, or one that
                            // EmpresaServico cannot resolve, throws and aborts the whole sync;
                            // people saved before this one stay saved.
                            if (!string.IsNullOrEmpty(PessoaEstabelecimento.EstabelecimentoGuid))
                            {
                                var itemGUID = Guid.Parse(PessoaEstabelecimento.EstabelecimentoGuid);
                                EmpresaServico empresaServico = new EmpresaServico(_context, _caminhoServidor, _guid, _token);
                                var estabelecimentoEncontrado = empresaServico.BuscaOuCriacaoEstabelecimentoPorGuid(empresa, itemGUID);
                                if (estabelecimentoEncontrado != null)
                                {
                                    pessoaEstabelecimentoEncontrado.EstabelecimentoID = estabelecimentoEncontrado.ID;
                                }
                                else
                                {
                                    throw new Exception("PessoaEstabelecimento: Estabelecimento não encontrado!");
                                }
                            }
                            else
                            {
                                throw new Exception("PessoaEstabelecimento: Estabelecimento não encontrado!");
                            }
                            if (pessoaEstabelecimentoEncontrado.ID == 0)
                            {
                                pessoaEstabelecimentoEncontrado.GUID = PessoaEstabelecimento.GUID;
                                // Inclusao and Edicao of a new link come from the local clock, not
                                // from server dates, and are set only when the link is created.
                                pessoaEstabelecimentoEncontrado.Inclusao = DateTime.Now;
                                pessoaEstabelecimentoEncontrado.Edicao = DateTime.Now;
                                objetoExiste.PessoaEstabelecimento.Add(pessoaEstabelecimentoEncontrado);
                            }
                        }

                        for (int i = objetoExiste.PessoaFormaPagamento.Count - 1; i >= 0; i--)
                        {
                            if (item.PessoaFormaPagamento.All(x => x.GUID != objetoExiste.PessoaFormaPagamento.ElementAt(i).GUID))
                            {
                                _context.PessoaFormaPagamento.Remove(objetoExiste.PessoaFormaPagamento.ElementAt(i));
                            }
                        }
                        foreach (var PessoaFormaPagamento in item.PessoaFormaPagamento)
                        {
                            PessoaFormaPagamento pessoaFormaPagamentoEncontrado = objetoExiste.PessoaFormaPagamento.FirstOrDefault(x => x.GUID == PessoaFormaPagamento.GUID);
                            if (pessoaFormaPagamentoEncontrado == null)
                            {
                                pessoaFormaPagamentoEncontrado = new PessoaFormaPagamento();
                            }
                            // Payment-method links follow the same mandatory rule as
                            // establishments: a missing or unresolved FormaPagamentoGuid throws.
                            if (!string.IsNullOrEmpty(PessoaFormaPagamento.FormaPagamentoGuid))
                            {
                                var itemGUID = Guid.Parse(PessoaFormaPagamento.FormaPagamentoGuid);
                                FormaPagamentoServico formaPagamentoServico = new FormaPagamentoServico(_context, _caminhoServidor, _guid, _token);
                                var formaPagamentoEncontrado = formaPagamentoServico.BuscaOuCriacaoPorGuid(empresa, itemGUID);
                                if (formaPagamentoEncontrado != null)
                                {
                                    pessoaFormaPagamentoEncontrado.FormaPagamentoID = formaPagamentoEncontrado.ID;
                                }
                                else
                                {
                                    throw new Exception("PessoaFormaPagamento: FormaPagamento não encontrado!");
                                }
                            }
                            else
                            {
                                throw new Exception("PessoaFormaPagamento: FormaPagamento não encontrado!");
                            }
                            pessoaFormaPagamentoEncontrado.Tipo = PessoaFormaPagamento.Tipo;
                            if (pessoaFormaPagamentoEncontrado.ID == 0)
                            {
                                pessoaFormaPagamentoEncontrado.GUID = PessoaFormaPagamento.GUID;
                                pessoaFormaPagamentoEncontrado.Inclusao = DateTime.Now;
                                pessoaFormaPagamentoEncontrado.Edicao = DateTime.Now;
                                objetoExiste.PessoaFormaPagamento.Add(pessoaFormaPagamentoEncontrado);
                            }
                        }

                        // A new person takes its creation date and GUID from the server. It is
                        // added only after all children are attached, so one save inserts the
                        // person and its children together.
                        if (objetoExiste.ID == 0)
                        {
                            objetoExiste.Inclusao = Convert.ToDateTime(item.InclusaoFormatado);
                            objetoExiste.GUID = item.GUID;
                            _context.Pessoa.Add(objetoExiste);
                        }
                        // Saving per person, not per batch, makes the ID visible to
                        // BuscaOuCriacaoPorGuid, which reads the person back right after this
                        // method returns. It also makes the person visible to later items that
                        // name it as seller.
                        _context.Save();
                        // Only the frame that set the mark clears it. A failure before this point
                        // leaves the mark for the catch block to clear.
                        if (marcadoEmSincronizacao)
                        {
                            _pessoasEmSincronizacao.Remove(guid);
                        }
                        cont++;
                    }
                    // Emptying the list makes the next pass fetch its batch from the server. When
                    // the caller supplied the list, there is no next pass.
                    retornoObjetosPessoa = new List<Pessoa>();
                }
            }
            catch (Exception exception)
            {
                // A failure can leave marks from this frame and from outer frames of a nested
                // seller sync. Clearing all of them keeps later calls on this instance from
                // treating those GUIDs as in progress. In a nested call, each enclosing Sincroniza
                // wraps the exception again.
                _pessoasEmSincronizacao.Clear();
                throw new Exception("Participante :" + InnerException.Exception(exception, false));
            }
        }

        /// <summary>
        /// Creates or updates person situations by GUID, either from the supplied list or, when
        /// that list is empty, from the server's full list in a single request. Each item is saved
        /// on its own.
        /// </summary>
        public void SincronizaPessoaSituacao(Empresa empresa, List<PessoaSituacao> retornoObjetosPessoaSituacao)
        {
            try
            {
                int cont = 1;
                // Loads every local situation once, with no filter by company. Incoming GUIDs are
                // matched against this in-memory list instead of being queried one by one.
                var objetoServidor = _context.PessoaSituacao.ToList();

                if (!retornoObjetosPessoaSituacao.Any())
                {
                    // On success, Message carries the JSON array; on failure it carries the error
                    // text, which is thrown below.
                    Infra.Resource.GenericSimpleResult response = ObterDados("/api/SincronizaPessoaSituacao/GetTodos?guid=");

                    if (response.Success)
                    {
                        retornoObjetosPessoaSituacao = JsonConvert.DeserializeObject<List<PessoaSituacao>>(response.Message);
                    }
                    else
                    {
                        throw new Exception(response.Message);
                    }
                }

                foreach (var item in retornoObjetosPessoaSituacao)
                {
                    var guid = Guid.Parse(item.GUID.ToString());
                    PessoaSituacao objetoExiste = objetoServidor.FirstOrDefault(x => x.GUID == guid);
                    if (objetoExiste == null)
                    {
                        objetoExiste = new PessoaSituacao();
                    }
                    objetoExiste.Edicao = Convert.ToDateTime(item.EdicaoFormatado);
                    objetoExiste.Nome = item.Nome;
                    // EmpresaID is set from the argument on every update, so a matched situation
                    // is reassigned to empresa.
                    objetoExiste.EmpresaID = empresa.ID;

                    if (objetoExiste.ID == 0)
                    {
                        objetoExiste.GUID = item.GUID;
                        objetoExiste.Inclusao = Convert.ToDateTime(item.InclusaoFormatado);
                        _context.PessoaSituacao.Add(objetoExiste);
                    }
                    _context.Save();
                    cont++;
                }
            }
            catch (Exception exception)
            {
                throw new Exception("Pessoa Situação :" + InnerException.Exception(exception, false));
            }
        }

        /// <summary>
        /// Same flow as SincronizaPessoaSituacao, applied to person groups: a snapshot of all local
        /// groups, an optional full download, a GUID match, a save per item and a wrapped rethrow.
        /// </summary>
        public void SincronizaPessoaGrupo(Empresa empresa, List<PessoaGrupo> retornoObjetosPessoaGrupo)
        {
            try
            {
                int cont = 1;
                // All groups are loaded once, with no filter by company, and matched in memory by
                // GUID.
                var objetoServidor = _context.PessoaGrupo.ToList();


                if (!retornoObjetosPessoaGrupo.Any())
                {
                    Infra.Resource.GenericSimpleResult response = ObterDados("/api/SincronizaPessoaGrupo/GetTodos?guid=");

                    if (response.Success)
                    {
                        retornoObjetosPessoaGrupo = JsonConvert.DeserializeObject<List<PessoaGrupo>>(response.Message);
                    }
                    else
                    {
                        throw new Exception(response.Message);
                    }
                }

                cont = 1;
                foreach (var item in retornoObjetosPessoaGrupo)
                {
                    var guid = Guid.Parse(item.GUID.ToString());
                    PessoaGrupo objetoExiste = objetoServidor.FirstOrDefault(x => x.GUID == guid);
                    if (objetoExiste == null)
                    {
                        objetoExiste = new PessoaGrupo();
                    }

                    objetoExiste.Edicao = Convert.ToDateTime(item.EdicaoFormatado);
                    objetoExiste.Nome = item.Nome;
                    objetoExiste.EmpresaID = empresa.ID;
                    if (objetoExiste.ID == 0)
                    {
                        objetoExiste.Inclusao = Convert.ToDateTime(item.InclusaoFormatado);
                        objetoExiste.GUID = item.GUID;
                        _context.PessoaGrupo.Add(objetoExiste);
                    }
                    _context.Save();
                    cont++;
                }
            }
            catch (Exception exception)
            {
                throw new Exception("Pessoa Grupo :" + InnerException.Exception(exception, false));
            }
        }

        /// <summary>
        /// Returns the local person with this GUID, first importing it from the server when it is
        /// missing. Returns null when the GUID is mid-sync on this instance or when the server
        /// returns no record.
        /// </summary>
        public Pessoa BuscaOuCriacaoPorGuid(Empresa empresa, Guid guid)
        {
            Pessoa retorno = _context.Pessoa.FirstOrDefault(x => x.GUID == guid);
            if (retorno != null)
            {
                return retorno;
            }
            // Traced: syncing A, whose seller B is not local, marks A and calls here for B. B is
            // fetched and synced, and B's seller A is found marked, so this returns null and B is
            // saved with no seller. Back in A, B now exists, and A gets B's ID.
            if (_pessoasEmSincronizacao.Contains(guid))
            {
                return null;
            }

            // Asks the server for this one person, scoped by the company GUID, and reads the
            // response as a JSON list.
            var registroEncontrado = ObterPorGuid("SincronizaParticipante", empresa.GUID, guid);
            var retornoObjetosPessoa = JsonConvert.DeserializeObject<List<Pessoa>>(registroEncontrado);
            if (!retornoObjetosPessoa.Any())
            {
                return null;
            }
            // A non-empty list makes Sincroniza do a single pass with no paging requests. The
            // person is then read back from the database by the requested GUID, so a server record
            // stored under a different GUID still yields null.
            Sincroniza(empresa, retornoObjetosPessoa.ToList(), 1);
            return _context.Pessoa.FirstOrDefault(x => x.GUID == guid);
        }

        /// <summary>
        /// Same local-first, fetch-on-miss flow for situations. There is no in-progress guard,
        /// because SincronizaPessoaSituacao makes no further lookups.
        /// </summary>
        public PessoaSituacao BuscaOuCriacaoPorGuidPessoaSituacao(Empresa empresa, Guid guid)
        {
            PessoaSituacao retorno = _context.PessoaSituacao.FirstOrDefault(x => x.GUID == guid);
            if (retorno != null)
            {
                return retorno;
            }

            var registroEncontrado = ObterPorGuid("SincronizaPessoaSituacao", empresa.GUID, guid);
            var retornoObjetosPessoa = JsonConvert.DeserializeObject<List<PessoaSituacao>>(registroEncontrado);
            if (!retornoObjetosPessoa.Any())
                return null;
            // SincronizaPessoaSituacao saves the record, so the query below finds it in the
            // database.
            SincronizaPessoaSituacao(empresa, retornoObjetosPessoa.ToList());
            return _context.PessoaSituacao.FirstOrDefault(x => x.GUID == guid);
        }

        /// <summary>
        /// Same local-first, fetch-on-miss flow for groups. No in-progress guard is needed, because
        /// SincronizaPessoaGrupo resolves no further references.
        /// </summary>
        public PessoaGrupo BuscaOuCriacaoPorGuidPessoaGrupo(Empresa empresa, Guid guid)
        {
            PessoaGrupo retorno = _context.PessoaGrupo.FirstOrDefault(x => x.GUID == guid);
            if (retorno != null)
            {
                return retorno;
            }

            var registroEncontrado = ObterPorGuid("SincronizaPessoaGrupo", empresa.GUID, guid);
            var retornoObjetosPessoa = JsonConvert.DeserializeObject<List<PessoaGrupo>>(registroEncontrado);
            if (!retornoObjetosPessoa.Any())
                return null;
            SincronizaPessoaGrupo(empresa, retornoObjetosPessoa.ToList());
            return _context.PessoaGrupo.FirstOrDefault(x => x.GUID == guid);
        }
    }
}
