/*
 * Saves a participant (Pessoa) for the user's company inside one database transaction. It checks
 * the incoming entity against PessoaBusiness, the company control panel and CPF/RG/CNPJ
 * duplicates, then branches on the ID: ID 0 goes to Novo, and any other ID copies the fields onto
 * the stored record, which SaveChanges then writes. Both branches check AutorizacaoRepository
 * permission routes before writing. When the company has ConsultaIndexada set, both branches push
 * the result to ElasticSearchService. Both branches collect JSON fragments from
 * AuditoriaRepository into one audit entry. Display names for related records are looked up before
 * the fragments are built, and any exception propagates with the transaction left uncommitted.
 */
using Business.dbo;
using Dapper;
using Infra;
using Integration;
using Models.Seguranca;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;
using Repository.Seguranca;
using System.Text;
using Repository.Financeiro;
using Infra.Validation;
using Models.dbo;

namespace Repository.dbo
{
    public partial class PessoaRepository : GenericRepository<Pessoa>
    {
        /// <summary>
        /// Validates and persists pessoa on behalf of usuario and returns nothing: every rejection
        /// is an Exception whose Message is the text shown to the user. usuario.EmpresaID scopes
        /// the panel, duplicate and code lookups, and usuario.GrupoPermissaoID drives every
        /// authorization check. pessoa.ID == 0 selects the insert path; any other value loads the
        /// stored row with that ID and updates it.
        /// </summary>
        public void SalvarParticipante(Pessoa pessoa, Usuario usuario)
        {
            // The repositories created below all receive this same context, and nothing becomes
            // permanent until transaction.Commit at the very end of the try block.
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    // Basic field validation runs before any lookup, so a failed result aborts
                    // with its Message before the panel, permission or duplicate queries run.
                    var resultado = PessoaBusiness.ValidaCampos(pessoa);
                    if (!resultado.Success)
                    {
                        throw new Exception(resultado.Message);
                    }

                    // The company's control panel decides which extra data a client must have.
                    // ObterPorEmpresa may give null, and then every panel-driven check below is
                    // skipped.
                    var painelControleRepository = new Repository.Configuracao.PainelControleRepository(context);
                    var painelControle = painelControleRepository.ObterPorEmpresa(usuario.EmpresaID);


                    // Panel requirements apply only to participants flagged Cliente. A non-client
                    // instead loses its client-credit payment forms in the else branch.
                    if (pessoa.Cliente)
                    {
                        if (painelControle != null)
                        {
                            // With the address flag on, an empty PessoaEndereco collection is
                            // rejected. One address of any kind is enough.
                            if (painelControle.PainelControleGeral.ParticipanteEndereco && pessoa.PessoaEndereco.Count == 0)
                                throw new Exception("Obrigatório no minimo um endereço");

                            // Tipo 1 selects the CPF rules and every other Tipo the CNPJ rules,
                            // both here and in the duplicate checks further down. With this flag
                            // on, the document becomes mandatory; outside it, a document is only
                            // checked when filled.
                            if (painelControle.PainelControleGeral.ParticipanteDocumentacao)
                            {
                                if (pessoa.Tipo == 1)
                                {
                                    // An empty CPF gets its own message before format validation,
                                    // so "Digite o CPF" and "CPF inválido" stay distinct cases.
                                    if (string.IsNullOrEmpty(pessoa.CPF))
                                        throw new Exception("Digite o CPF");

                                    if (!DocumentoValidacao.ValidaCPF(pessoa.CPF))
                                        throw new Exception("CPF inválido");
                                }
                                else
                                {
                                    // This is the same two-step check for companies: presence
                                    // first, then DocumentoValidacao.ValidaCNPJ.
                                    if (string.IsNullOrEmpty(pessoa.CNPJ))
                                        throw new Exception("Digite o CNPJ");


                                    if (!DocumentoValidacao.ValidaCNPJ(pessoa.CNPJ))
                                        throw new Exception("CNPJ inválido");
                                }
                            }

                            // Each contact flag requires at least one PessoaContato whose Tipo
                            // matches the ContatoTipo value. All() is true on an empty collection,
                            // so a participant with no contacts fails every flag that is switched
                            // on.
                            if (painelControle.PainelControleGeral.ParticipanteContatoCelular)
                                if (pessoa.PessoaContato.All(x => x.Tipo != (int)Enumerador.dbo.ContatoTipo.Celular))
                                    throw new Exception("Obrigatório no minimo um número de celular na aba de contatos");


                            // The email requirement works the same way: every contact must differ
                            // from Email for the rule to fail. For example, contacts of types
                            // Celular and Telefone only would fail here.
                            if (painelControle.PainelControleGeral.ParticipanteContatoEmail)
                                if (pessoa.PessoaContato.All(x => x.Tipo != (int)Enumerador.dbo.ContatoTipo.Email))
                                    throw new Exception("Obrigatório no minimo um email na aba de contatos");


                            // Telefone1 and Telefone2 are only turned into contacts later on the
                            // insert path, so they are not yet in PessoaContato when this
                            // telephone requirement is checked.
                            if (painelControle.PainelControleGeral.ParticipanteContatoTelefone)
                                if (pessoa.PessoaContato.All(x => x.Tipo != (int)Enumerador.dbo.ContatoTipo.Telefone))
                                    throw new Exception("Obrigatório no minimo um número de telefone na aba de contatos");


                            // PessoaBusiness validates the address data against the panel; only
                            // its Success flag and Message are used here.
                            var resultadoEntrega = PessoaBusiness.ValidarDadosEndereco(pessoa, painelControle);
                            if (!resultadoEntrega.Success)
                            {
                                throw new Exception(resultadoEntrega.Message);
                            }


                        }

                    }
                    else
                    {
                        // ToList takes a snapshot of the matches first, because removing items
                        // from PessoaFormaPagamento while enumerating a live Where over it would
                        // invalidate the enumerator.
                        foreach (var p in pessoa.PessoaFormaPagamento.Where(w => w.Tipo == (int)Enumerador.dbo.PessoaFormaPagamentoTipo.CreditoCliente).ToList())
                        {
                            pessoa.PessoaFormaPagamento.Remove(p);
                        }
                    }

                    // Independently of the Cliente flag, a participant that is not Fornecedor
                    // loses every payment form of the UsarCreditoFornecedor type. A participant
                    // that is neither a client nor a supplier therefore loses both kinds.
                    if (!pessoa.Fornecedor)
                    {
                        foreach (var p in pessoa.PessoaFormaPagamento.Where(w => w.Tipo == (int)Enumerador.dbo.PessoaFormaPagamentoTipo.UsarCreditoFornecedor).ToList())
                        {
                            pessoa.PessoaFormaPagamento.Remove(p);
                        }
                    }

                    // These document checks run whatever the panel says. A filled CPF or CNPJ must
                    // be valid and unique within the company, and for Tipo 1 a filled RG must be
                    // unique too; empty values skip them entirely.
                    if (pessoa.Tipo == 1)
                    {
                        if (!string.IsNullOrEmpty(pessoa.CPF))
                        {

                            if (!Infra.Validation.DocumentoValidacao.ValidaCPF(pessoa.CPF))
                                throw new Exception(" CPF inválido");

                            // The duplicate test excludes pessoa.ID so that an update does not
                            // collide with its own row; on insert the ID is 0.
                            if (ExisteRegistroComDuplicacaoCpf(pessoa.CPF, pessoa.ID, usuario.EmpresaID))
                            {
                                // The conflicting record is fetched only to put its Codigo and
                                // Nome in the message. ToLower on both sides makes the match
                                // case-insensitive. If no row is found here, the generic message
                                // is used instead.
                                var p = context.Pessoa.FirstOrDefault(x => x.CPF.ToLower() == pessoa.CPF.ToLower() && x.ID != pessoa.ID && x.EmpresaID == usuario.EmpresaID);
                                if (p != null)
                                    throw new Exception(string.Format("Já existe cadastro com esse CPF,  {0} - {1}", p.Codigo, p.Nome));
                                else
                                    throw new Exception("Já existe cadastro com esse CPF");
                            }
                        }

                        if (!string.IsNullOrEmpty(pessoa.RG))
                        {
                            // RG receives no format validation, only the same company-scoped
                            // duplicate lookup and message pattern used for CPF.
                            if (ExisteRegistroComDuplicacaoRg(pessoa.RG, pessoa.ID, usuario.EmpresaID))
                            {
                                var p = context.Pessoa.FirstOrDefault(x => x.RG.ToLower() == pessoa.RG.ToLower() && x.ID != pessoa.ID && x.EmpresaID == usuario.EmpresaID);
                                if (p != null)
                                    throw new Exception(string.Format("Já existe cadastro com esse RG,  {0} - {1}", p.Codigo, p.Nome));
                                else
                                    throw new Exception("Já existe cadastro com esse RG");
                            }
                        }

                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(pessoa.CNPJ))
                        {


                            // As with CPF, the format is checked before the duplicate query, so an
                            // invalid CNPJ never reaches the database lookup.
                            if (!Infra.Validation.DocumentoValidacao.ValidaCNPJ(pessoa.CNPJ))
                                throw new Exception(" CNPJ inválido");


                            if (ExisteRegistroComDuplicacaoCnpj(pessoa.CNPJ, pessoa.ID, usuario.EmpresaID))
                            {
                                var p = context.Pessoa.FirstOrDefault(x => x.CNPJ.ToLower() == pessoa.CNPJ.ToLower() && x.ID != pessoa.ID && x.EmpresaID == usuario.EmpresaID);
                                if (p != null)
                                    throw new Exception(string.Format("Já existe cadastro com esse CNPJ,  {0} - {1}", p.Codigo, p.Nome));
                                else
                                    throw new Exception("Já existe cadastro com esse CNPJ");
                            }
                        }
                    }

                    // For national-origin participants the foreign identification is blanked, so a
                    // value typed while another origin was selected is not kept.
                    if (pessoa.Origem == (int)Enumerador.dbo.PessoaOrigem.Nacional)
                        pessoa.IdentificaoEstrangeiro = "";

                    

                    // Fragments from every audit step below build up in auditoriaPropriedades and
                    // become a single audit row per save, using navegacao as the screen route.
                    var autorizacaoRepository = new AutorizacaoRepository(context);
                    var auditoriaRepository = new AuditoriaRepository(context);
                    var auditoriaPropriedades = new StringBuilder();
                    var navegacao = "/Cadastro/Participante";


                    // ID 0 marks a participant that has not been stored yet.
                    if (pessoa.ID == 0)
                    {
                        // Permission to create is checked before a code is generated or anything
                        // is written.
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Cadastro/Participante/Novo", ""))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        // Crediário needs a separate permission on top of the create permission,
                        // and only when the flag is set.
                        if ((pessoa.Crediario) && !autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Cadastro/Participante/Crediario", ""))
                        {
                            throw new Exception("Você não tem autorização para colocar o participante para crediário");
                        }
                        // An empty Codigo is filled from GetProximoCodigo for the company. A code
                        // the user typed must not already exist there; note that ExisteCodigo is
                        // given the GUID rather than the ID.
                        if (string.IsNullOrEmpty(pessoa.Codigo))
                        {
                            try
                            {
                                pessoa.Codigo = GetProximoCodigo(usuario.EmpresaID).ToString();
                            }
                            catch
                            {
                                // Any failure while generating the code is replaced by this
                                // message, and the original exception is not kept.
                                throw new Exception("Erro ao gerar código automático do participante, por favor verifique se foi criado anteriormente participante com código com letras. Caso tenha, então digite o código do participante.");
                            }
                        }
                        else if (ExisteCodigo(pessoa.Codigo, pessoa.GUID, usuario.EmpresaID))
                        {
                            throw new Exception("Já existe código cadastrado");
                        }


                        // On insert only, the two plain phone fields each become a Telefone-type
                        // PessoaContato. An empty field adds nothing, so zero, one or two contacts
                        // are added.
                        if (!string.IsNullOrEmpty(pessoa.Telefone1))
                        {
                            var contato = new PessoaContato();
                            contato.Tipo = (byte)Enumerador.dbo.ContatoTipo.Telefone;
                            contato.Descricao = pessoa.Telefone1;
                            pessoa.PessoaContato.Add(contato);
                        }

                        if (!string.IsNullOrEmpty(pessoa.Telefone2))
                        {
                            var contato = new PessoaContato();
                            contato.Tipo = (byte)Enumerador.dbo.ContatoTipo.Telefone;
                            contato.Descricao = pessoa.Telefone2;
                            pessoa.PessoaContato.Add(contato);
                        }


                        // Novo persists the new entity. The index insert and the name lookups
                        // below read the object as Novo leaves it.
                        Novo(pessoa, usuario);

                        // When the company uses indexed search, the participant is sent to an
                        // index identified by the company GUID. This happens before Commit, so an
                        // exception here leaves the database work uncommitted.
                        if (usuario.Empresa.ConsultaIndexada)
                        {
                            var elasticPesoa = ConvertePessoaEmConsultaIndexada(pessoa);
                            var elasticSearch = new ElasticSearchService(usuario.Empresa.GUID);
                            elasticSearch.InsertParticipante(elasticPesoa);
                        }

                        // These lookups only fill the *Nome display properties that the audit
                        // fragments read. A missing related record leaves the name unset and is
                        // not treated as an error.
                        var pessoaGrupoRepository = new PessoaGrupoRepository(context);
                        var pessoaSituacaoRepository = new PessoaSituacaoRepository(context);
                        var planoContaRepository = new Repository.Financeiro.PlanoContaRepository(context);
                        var precoRepository = new Repository.Movimentacao.PrecoRepository(context);
                        var pessoaGrupo = pessoaGrupoRepository.ObterPorId(pessoa.PessoaGrupoID);
                        if (pessoaGrupo != null)
                            pessoa.PessoaGrupoNome = pessoaGrupo.Nome;

                        var pessoaSituacao = pessoaSituacaoRepository.ObterPorId(pessoa.PessoaSituacaoID);
                        if (pessoaSituacao != null)
                            pessoa.PessoaSituacaoNome = pessoaSituacao.Nome;

                        var planoConta = planoContaRepository.ObterPorId(pessoa.PlanoContaCompraID);
                        if (planoConta != null)
                            pessoa.PlanoContaCompraNome = planoConta.Nome;

                        // The same PlanoContaRepository serves both accounts, and the variable is
                        // reused for the sale account after the purchase account.
                        planoConta = planoContaRepository.ObterPorId(pessoa.PlanoContaVendaID);
                        if (planoConta != null)
                            pessoa.PlanocontaVendaNome = planoConta.Nome;

                        var preco = precoRepository.ObterPorId(pessoa.PrecoPadraoID);
                        if (preco != null)
                            pessoa.PrecoPadraoNome = preco.Nome;

                        // The seller is itself a Pessoa, so it is looked up through this
                        // repository's own ObterPorId, and ApelidoOuNome supplies its display
                        // name.
                        var vendedor = ObterPorId(pessoa.VendedorID);
                        if (vendedor != null)
                            pessoa.VendedorNome = vendedor.ApelidoOuNome;

                        // The participant's own fragment is built with a null action text, while
                        // each child row below is tagged "Adicionado".
                        auditoriaPropriedades.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(pessoa, null, true, false));
                        // enderecoLength is reused as the row count for every child collection in
                        // turn, not only addresses, and ElementAt reads each collection by
                        // position.
                        var enderecoLength = pessoa.PessoaEndereco.Count;

                        for (ushort i = 0; i < enderecoLength; i++)
                        {
                            var enderecoNovo = pessoa.PessoaEndereco.ElementAt(i);
                            auditoriaPropriedades.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(enderecoNovo, "Adicionado", true, false));
                        }

                        enderecoLength = pessoa.PessoaContato.Count;

                        for (ushort i = 0; i < enderecoLength; i++)
                        {
                            var contatoNovo = pessoa.PessoaContato.ElementAt(i);
                            auditoriaPropriedades.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(contatoNovo, "Adicionado", true, false));
                        }

                        // Bank rows and payment-form rows get their names resolved before
                        // auditing, just as the participant's own references did.
                        var bancoRepository = new BancoRepository(context);
                        enderecoLength = pessoa.PessoaBanco.Count;

                        for (ushort i = 0; i < enderecoLength; i++)
                        {
                            var pessoaBancoNovo = pessoa.PessoaBanco.ElementAt(i);
                            // BancoNome is written onto the child row itself, so the fragment
                            // built next includes the bank's name.
                            var banco = bancoRepository.ObterPorId(pessoaBancoNovo.BancoID);
                            if (banco != null)
                                pessoaBancoNovo.BancoNome = banco.Nome;
                            auditoriaPropriedades.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(pessoaBancoNovo, "Adicionado", true, false));
                        }

                        enderecoLength = pessoa.PessoaAdministradora.Count;

                        for (ushort i = 0; i < enderecoLength; i++)
                        {
                            var administradoraNova = pessoa.PessoaAdministradora.ElementAt(i);
                            auditoriaPropriedades.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(administradoraNova, "Adicionado", true, false));
                        }

                        // FormaPagamentoNome is resolved per row. The collection was already
                        // filtered by the Cliente and Fornecedor rules above, so removed credit
                        // forms are not audited.
                        var formapagamentoRepository = new Repository.Financeiro.FormaPagamentoRepository(context);
                        enderecoLength = pessoa.PessoaFormaPagamento.Count;

                        for (ushort i = 0; i < enderecoLength; i++)
                        {
                            var pessoaFormaPagamentoNova = pessoa.PessoaFormaPagamento.ElementAt(i);
                            var formaPagamento = formapagamentoRepository.ObterPorId(pessoaFormaPagamentoNova.FormaPagamentoID);
                            if (formaPagamento != null)
                                pessoaFormaPagamentoNova.FormaPagamentoNome = formaPagamento.Nome;

                            auditoriaPropriedades.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(pessoaFormaPagamentoNova, "Adicionado", true, false));
                        }
                        // When no fragments were produced, no audit row is written.
                        string propriedades = auditoriaPropriedades.ToString();
                        if (propriedades != String.Empty)
                        {

                            // Fragments are joined into an array: leading and trailing commas are
                            // trimmed and brackets added. For example, fragments "x," and "y,"
                            // give "x,y," and then "[x,y]".
                            propriedades = "[" + propriedades.Trim(',') + "]";
                            // The entry is tagged Inclusao for the Participantes screen, with
                            // pessoa.ID as the record key as Novo left it.
                            Models.Seguranca.Auditoria auditoria = auditoriaRepository.CriarAuditoria(Convert.ToByte((int)Enumerador.Seguranca.AuditoriaTipo.Inclusao), "Participantes", navegacao, navegacao, pessoa.ID.ToString(), propriedades, usuario);
                            auditoriaRepository.Salvar(auditoria, usuario);
                        }
                    }
                    else
                    {

                        // Editing has its own permission route. The crediário permission is
                        // checked later, and only when that flag is being switched on.
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Cadastro/Participante/Editar", ""))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");


                        // pessoaBanco is the stored record: it is the object that gets modified
                        // and saved, while pessoa only supplies values. If ObterPorId gives null,
                        // the first property access below throws.
                        var pessoaBanco = ObterPorId(pessoa.ID);
                        var pessoaGrupoRepository = new PessoaGrupoRepository(context);
                        var pessoaSituacaoRepository = new PessoaSituacaoRepository(context);
                        var planoContaRepository = new Repository.Financeiro.PlanoContaRepository(context);
                        var precoRepository = new Repository.Movimentacao.PrecoRepository(context);
                        // Each name is resolved twice, once on the stored object and once on the
                        // incoming one, so both sides carry display names when they are compared.
                        var pessoaGrupo = pessoaGrupoRepository.ObterPorId(pessoaBanco.PessoaGrupoID);
                        if (pessoaGrupo != null)
                            pessoaBanco.PessoaGrupoNome = pessoaGrupo.Nome;

                        pessoaGrupo = pessoaGrupoRepository.ObterPorId(pessoa.PessoaGrupoID);
                        if (pessoaGrupo != null)
                            pessoa.PessoaGrupoNome = pessoaGrupo.Nome;

                        var pessoaSituacao = pessoaSituacaoRepository.ObterPorId(pessoaBanco.PessoaSituacaoID);
                        if (pessoaSituacao != null)
                            pessoaBanco.PessoaSituacaoNome = pessoaSituacao.Nome;

                        pessoaSituacao = pessoaSituacaoRepository.ObterPorId(pessoa.PessoaSituacaoID);
                        if (pessoaSituacao != null)
                            pessoa.PessoaSituacaoNome = pessoaSituacao.Nome;

                        var planoConta = planoContaRepository.ObterPorId(pessoaBanco.PlanoContaCompraID);
                        if (planoConta != null)
                            pessoaBanco.PlanoContaCompraNome = planoConta.Nome;

                        planoConta = planoContaRepository.ObterPorId(pessoa.PlanoContaCompraID);
                        if (planoConta != null)
                            pessoa.PlanoContaCompraNome = planoConta.Nome;

                        planoConta = planoContaRepository.ObterPorId(pessoaBanco.PlanoContaVendaID);
                        if (planoConta != null)
                            pessoaBanco.PlanocontaVendaNome = planoConta.Nome;

                        planoConta = planoContaRepository.ObterPorId(pessoa.PlanoContaVendaID);
                        if (planoConta != null)
                            pessoa.PlanocontaVendaNome = planoConta.Nome;

                        var preco = precoRepository.ObterPorId(pessoaBanco.PrecoPadraoID);
                        if (preco != null)
                            pessoaBanco.PrecoPadraoNome = preco.Nome;

                        preco = precoRepository.ObterPorId(pessoa.PrecoPadraoID);
                        if (preco != null)
                            pessoa.PrecoPadraoNome = preco.Nome;

                        // Both sellers are looked up through this same repository, as on the
                        // insert path.
                        var vendedor = ObterPorId(pessoaBanco.VendedorID);
                        if (vendedor != null)
                            pessoaBanco.VendedorNome = vendedor.ApelidoOuNome;

                        vendedor = ObterPorId(pessoa.VendedorID);
                        if (vendedor != null)
                            pessoa.VendedorNome = vendedor.ApelidoOuNome;

                        // The stored record is passed first and the incoming one second; child
                        // rows are paired below and passed in the same order.
                        auditoriaPropriedades.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(pessoaBanco, pessoa, null, false));

                        // Child rows are matched by position, not by key. Here enderecoLengthNovo
                        // holds the stored count from pessoaBanco and enderecoLengthBanco the
                        // incoming count from pessoa. Example: 3 stored and 2 incoming addresses
                        // take the middle branch, comparing indices 0 and 1 and logging stored
                        // index 2 as "Removido". With 1 stored and 3 incoming, index 0 is compared
                        // and incoming indices 1 and 2 are logged as "Adicionado".
                        var enderecoLengthNovo = pessoaBanco.PessoaEndereco.Count;
                        var enderecoLengthBanco = pessoa.PessoaEndereco.Count;

                        if (enderecoLengthNovo < enderecoLengthBanco)
                        {
                            for (ushort i = 0; i < enderecoLengthNovo; i++)
                            {
                                var enderecoAntigo = pessoaBanco.PessoaEndereco.ElementAt(i);
                                var enderecoNovo = pessoa.PessoaEndereco.ElementAt(i);
                                auditoriaPropriedades.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(enderecoAntigo, enderecoNovo, null, false));
                            }

                            // Incoming rows beyond the stored count have no counterpart, so each
                            // is logged whole as added.
                            for (int i = enderecoLengthNovo; i < enderecoLengthBanco; i++)
                            {
                                var enderecoNovo = pessoa.PessoaEndereco.ElementAt(i);
                                auditoriaPropriedades.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(enderecoNovo, "Adicionado", true, false));
                            }

                        }
                        else if (enderecoLengthNovo > enderecoLengthBanco)
                        {
                            for (ushort i = 0; i < enderecoLengthBanco; i++)
                            {
                                var enderecoAntigo = pessoaBanco.PessoaEndereco.ElementAt(i);
                                var enderecoNovo = pessoa.PessoaEndereco.ElementAt(i);
                                auditoriaPropriedades.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(enderecoAntigo, enderecoNovo, null, false));
                            }

                            // Stored rows beyond the incoming count are read from pessoaBanco and
                            // logged as "Removido", with false as the third argument instead of
                            // true.
                            for (int i = enderecoLengthBanco; i < enderecoLengthNovo; i++)
                            {
                                var enderecoAntigo = pessoaBanco.PessoaEndereco.ElementAt(i);
                                auditoriaPropriedades.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(enderecoAntigo, "Removido", false, false));
                            }
                        }
                        else
                        {
                            // With equal counts only pairwise comparisons are made, so a row
                            // replaced at the same position is logged as field changes, not as a
                            // removal plus an addition.
                            for (ushort i = 0; i < enderecoLengthBanco; i++)
                            {
                                var enderecoAntigo = pessoaBanco.PessoaEndereco.ElementAt(i);
                                var enderecoNovo = pessoa.PessoaEndereco.ElementAt(i);
                                auditoriaPropriedades.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(enderecoAntigo, enderecoNovo, null, false));
                            }
                        }

                        // Contacts follow the same three branches, with the same two count
                        // variables reused and the same meaning: first stored, then incoming.
                        enderecoLengthNovo = pessoaBanco.PessoaContato.Count;
                        enderecoLengthBanco = pessoa.PessoaContato.Count;

                        if (enderecoLengthNovo < enderecoLengthBanco)
                        {
                            for (ushort i = 0; i < enderecoLengthNovo; i++)
                            {
                                var contatoAntigo = pessoaBanco.PessoaContato.ElementAt(i);
                                var contatoNovo = pessoa.PessoaContato.ElementAt(i);
                                auditoriaPropriedades.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(contatoAntigo, contatoNovo, null, false));
                            }

                            for (int i = enderecoLengthNovo; i < enderecoLengthBanco; i++)
                            {
                                var contatoNovo = pessoa.PessoaContato.ElementAt(i);
                                auditoriaPropriedades.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(contatoNovo, "Adicionado", true, false));
                            }

                        }
                        else if (enderecoLengthNovo > enderecoLengthBanco)
                        {
                            for (ushort i = 0; i < enderecoLengthBanco; i++)
                            {
                                var contatoAntigo = pessoaBanco.PessoaContato.ElementAt(i);
                                var contatoNovo = pessoa.PessoaContato.ElementAt(i);
                                auditoriaPropriedades.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(contatoAntigo, contatoNovo, null, false));
                            }

                            for (int i = enderecoLengthBanco; i < enderecoLengthNovo; i++)
                            {
                                var contatoAntigo = pessoaBanco.PessoaContato.ElementAt(i);
                                auditoriaPropriedades.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(contatoAntigo, "Removido", false, false));
                            }
                        }
                        else
                        {
                            for (ushort i = 0; i < enderecoLengthBanco; i++)
                            {
                                var contatoAntigo = pessoaBanco.PessoaContato.ElementAt(i);
                                var contatoNovo = pessoa.PessoaContato.ElementAt(i);
                                auditoriaPropriedades.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(contatoAntigo, contatoNovo, null, false));
                            }
                        }

                        // Bank rows repeat the three branches, resolving BancoNome on every row
                        // involved before its fragment is built, whether the row is compared,
                        // added or removed.
                        var bancoRepository = new BancoRepository(context);
                        enderecoLengthNovo = pessoaBanco.PessoaBanco.Count;
                        enderecoLengthBanco = pessoa.PessoaBanco.Count;

                        if (enderecoLengthNovo < enderecoLengthBanco)
                        {
                            for (ushort i = 0; i < enderecoLengthNovo; i++)
                            {
                                var bancoAntigo = pessoaBanco.PessoaBanco.ElementAt(i);
                                var bancoNovo = pessoa.PessoaBanco.ElementAt(i);
                                // The stored and incoming rows at each index may point to
                                // different banks, so each is looked up separately.
                                var banco = bancoRepository.ObterPorId(bancoAntigo.BancoID);
                                if (banco != null)
                                    bancoAntigo.BancoNome = banco.Nome;

                                banco = bancoRepository.ObterPorId(bancoNovo.BancoID);
                                if (banco != null)
                                    bancoNovo.BancoNome = banco.Nome;

                                auditoriaPropriedades.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(bancoAntigo, bancoNovo, null, false));
                            }

                            for (int i = enderecoLengthNovo; i < enderecoLengthBanco; i++)
                            {
                                var bancoNovo = pessoa.PessoaBanco.ElementAt(i);
                                var banco = bancoRepository.ObterPorId(bancoNovo.BancoID);
                                if (banco != null)
                                    bancoNovo.BancoNome = banco.Nome;

                                auditoriaPropriedades.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(bancoNovo, "Adicionado", true, false));
                            }

                        }
                        else if (enderecoLengthNovo > enderecoLengthBanco)
                        {
                            for (ushort i = 0; i < enderecoLengthBanco; i++)
                            {
                                var bancoAntigo = pessoaBanco.PessoaBanco.ElementAt(i);
                                var bancoNovo = pessoa.PessoaBanco.ElementAt(i);
                                var banco = bancoRepository.ObterPorId(bancoAntigo.BancoID);
                                if (banco != null)
                                    bancoAntigo.BancoNome = banco.Nome;

                                banco = bancoRepository.ObterPorId(bancoNovo.BancoID);
                                if (banco != null)
                                    bancoNovo.BancoNome = banco.Nome;

                                auditoriaPropriedades.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(bancoAntigo, bancoNovo, null, false));
                            }

                            for (int i = enderecoLengthBanco; i < enderecoLengthNovo; i++)
                            {
                                var bancoAntigo = pessoaBanco.PessoaBanco.ElementAt(i);
                                var banco = bancoRepository.ObterPorId(bancoAntigo.BancoID);
                                if (banco != null)
                                    bancoAntigo.BancoNome = banco.Nome;

                                auditoriaPropriedades.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(bancoAntigo, "Removido", false, false));
                            }
                        }
                        else
                        {
                            for (ushort i = 0; i < enderecoLengthBanco; i++)
                            {
                                var bancoAntigo = pessoaBanco.PessoaBanco.ElementAt(i);
                                var bancoNovo = pessoa.PessoaBanco.ElementAt(i);
                                var banco = bancoRepository.ObterPorId(bancoAntigo.BancoID);
                                if (banco != null)
                                    bancoAntigo.BancoNome = banco.Nome;

                                banco = bancoRepository.ObterPorId(bancoNovo.BancoID);
                                if (banco != null)
                                    bancoNovo.BancoNome = banco.Nome;

                                auditoriaPropriedades.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(bancoAntigo, bancoNovo, null, false));
                            }
                        }

                        // Administradora rows use the same positional pairing, with no name
                        // lookup.
                        enderecoLengthNovo = pessoaBanco.PessoaAdministradora.Count;
                        enderecoLengthBanco = pessoa.PessoaAdministradora.Count;

                        if (enderecoLengthNovo < enderecoLengthBanco)
                        {
                            for (ushort i = 0; i < enderecoLengthNovo; i++)
                            {
                                var administradoraAntiga = pessoaBanco.PessoaAdministradora.ElementAt(i);
                                var administradoraNova = pessoa.PessoaAdministradora.ElementAt(i);
                                auditoriaPropriedades.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(administradoraAntiga, administradoraNova, null, false));

                            }

                            for (int i = enderecoLengthNovo; i < enderecoLengthBanco; i++)
                            {
                                var administradoraNova = pessoa.PessoaAdministradora.ElementAt(i);
                                auditoriaPropriedades.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(administradoraNova, "Adicionado", true, false));
                            }

                        }
                        else if (enderecoLengthNovo > enderecoLengthBanco)
                        {
                            for (ushort i = 0; i < enderecoLengthBanco; i++)
                            {
                                var administradoraAntiga = pessoaBanco.PessoaAdministradora.ElementAt(i);
                                var administradoraNova = pessoa.PessoaAdministradora.ElementAt(i);
                                auditoriaPropriedades.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(administradoraAntiga, administradoraNova, null, false));

                            }

                            for (int i = enderecoLengthBanco; i < enderecoLengthNovo; i++)
                            {
                                var administradoraAntiga = pessoaBanco.PessoaAdministradora.ElementAt(i);
                                auditoriaPropriedades.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(administradoraAntiga, "Removido", false, false));
                            }
                        }
                        else
                        {
                            for (ushort i = 0; i < enderecoLengthBanco; i++)
                            {
                                var administradoraAntiga = pessoaBanco.PessoaAdministradora.ElementAt(i);
                                var administradoraNova = pessoa.PessoaAdministradora.ElementAt(i);
                                auditoriaPropriedades.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(administradoraAntiga, administradoraNova, null, false));

                            }
                        }

                        // Payment-form rows repeat the bank pattern, resolving FormaPagamentoNome
                        // on each row before its fragment is built.
                        var formapagamentoRepository = new Repository.Financeiro.FormaPagamentoRepository(context);
                        enderecoLengthNovo = pessoaBanco.PessoaFormaPagamento.Count;
                        enderecoLengthBanco = pessoa.PessoaFormaPagamento.Count;

                        if (enderecoLengthNovo < enderecoLengthBanco)
                        {
                            for (ushort i = 0; i < enderecoLengthNovo; i++)
                            {
                                var pessoaFormaPagamentoAntiga = pessoaBanco.PessoaFormaPagamento.ElementAt(i);
                                var pessoaFormaPagamentoNova = pessoa.PessoaFormaPagamento.ElementAt(i);
                                var formaPagamento = formapagamentoRepository.ObterPorId(pessoaFormaPagamentoAntiga.FormaPagamentoID);
                                if (formaPagamento != null)
                                    pessoaFormaPagamentoAntiga.FormaPagamentoNome = formaPagamento.Nome;

                                formaPagamento = formapagamentoRepository.ObterPorId(pessoaFormaPagamentoNova.FormaPagamentoID);
                                if (formaPagamento != null)
                                    pessoaFormaPagamentoNova.FormaPagamentoNome = formaPagamento.Nome;

                                auditoriaPropriedades.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(pessoaFormaPagamentoAntiga, pessoaFormaPagamentoNova, null, false));
                            }

                            for (int i = enderecoLengthNovo; i < enderecoLengthBanco; i++)
                            {
                                var pessoaFormaPagamentoNova = pessoa.PessoaFormaPagamento.ElementAt(i);
                                var formaPagamento = formapagamentoRepository.ObterPorId(pessoaFormaPagamentoNova.FormaPagamentoID);
                                if (formaPagamento != null)
                                    pessoaFormaPagamentoNova.FormaPagamentoNome = formaPagamento.Nome;

                                auditoriaPropriedades.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(pessoaFormaPagamentoNova, "Adicionado", true, false));
                            }

                        }
                        else if (enderecoLengthNovo > enderecoLengthBanco)
                        {
                            for (ushort i = 0; i < enderecoLengthBanco; i++)
                            {
                                var pessoaFormaPagamentoAntiga = pessoaBanco.PessoaFormaPagamento.ElementAt(i);
                                var pessoaFormaPagamentoNova = pessoa.PessoaFormaPagamento.ElementAt(i);
                                var formaPagamento = formapagamentoRepository.ObterPorId(pessoaFormaPagamentoAntiga.FormaPagamentoID);
                                if (formaPagamento != null)
                                    pessoaFormaPagamentoAntiga.FormaPagamentoNome = formaPagamento.Nome;

                                formaPagamento = formapagamentoRepository.ObterPorId(pessoaFormaPagamentoNova.FormaPagamentoID);
                                if (formaPagamento != null)
                                    pessoaFormaPagamentoNova.FormaPagamentoNome = formaPagamento.Nome;

                                auditoriaPropriedades.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(pessoaFormaPagamentoAntiga, pessoaFormaPagamentoNova, null, false));
                            }

                            for (int i = enderecoLengthBanco; i < enderecoLengthNovo; i++)
                            {
                                var pessoaFormaPagamentoAntiga = pessoaBanco.PessoaFormaPagamento.ElementAt(i);
                                var formaPagamento = formapagamentoRepository.ObterPorId(pessoaFormaPagamentoAntiga.FormaPagamentoID);
                                if (formaPagamento != null)
                                    pessoaFormaPagamentoAntiga.FormaPagamentoNome = formaPagamento.Nome;

                                auditoriaPropriedades.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(pessoaFormaPagamentoAntiga, "Removido", false, false));
                            }
                        }
                        else
                        {
                            for (ushort i = 0; i < enderecoLengthBanco; i++)
                            {
                                var pessoaFormaPagamentoAntiga = pessoaBanco.PessoaFormaPagamento.ElementAt(i);
                                var pessoaFormaPagamentoNova = pessoa.PessoaFormaPagamento.ElementAt(i);
                                var formaPagamento = formapagamentoRepository.ObterPorId(pessoaFormaPagamentoAntiga.FormaPagamentoID);
                                if (formaPagamento != null)
                                    pessoaFormaPagamentoAntiga.FormaPagamentoNome = formaPagamento.Nome;

                                formaPagamento = formapagamentoRepository.ObterPorId(pessoaFormaPagamentoNova.FormaPagamentoID);
                                if (formaPagamento != null)
                                    pessoaFormaPagamentoNova.FormaPagamentoNome = formaPagamento.Nome;

                                auditoriaPropriedades.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(pessoaFormaPagamentoAntiga, pessoaFormaPagamentoNova, null, false));
                            }
                        }


                        pessoaBanco.Origem = pessoa.Origem;

                        // The crediário permission is needed only when the flag goes from off on
                        // the stored record to on in the incoming one. Turning it off, or keeping
                        // it on, needs no permission.
                        if (!pessoaBanco.Crediario && pessoa.Crediario && !autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Cadastro/Participante/Crediario", ""))
                            throw new Exception("Você não tem autorização para colocar o participante para crediário");

                        // The code is regenerated or checked only when it differs from the stored
                        // one. An emptied code gets the next automatic value, and a changed
                        // non-empty code must not already exist in the company.
                        if (pessoaBanco.Codigo != pessoa.Codigo)
                        {
                            if (string.IsNullOrEmpty(pessoa.Codigo))
                            {
                                try
                                {
                                    pessoa.Codigo = GetProximoCodigo(usuario.EmpresaID).ToString();
                                }
                                catch
                                {
                                    throw new Exception("Erro ao gerar código automático do participante, por favor verifique se foi criado anteriormente serviço com código com letras. Caso tenha, então digite o código do participante.");
                                }

                            }
                            else if (ExisteCodigo(pessoa.Codigo, pessoa.GUID, usuario.EmpresaID))
                            {
                                throw new Exception("Já existe código cadastrado");
                            }
                        }

                        // Scalar fields are copied one by one onto the tracked record. Any field
                        // not assigned here, or by DadosSecundarios, keeps its stored value.
                        pessoaBanco.Crediario = pessoa.Crediario;
                        pessoaBanco.Sincronizar = pessoa.Sincronizar;
                        pessoaBanco.Ativo = pessoa.Ativo;
                        pessoaBanco.Nome = pessoa.Nome;
                        pessoaBanco.Apelido = pessoa.Apelido;
                        pessoaBanco.Codigo = pessoa.Codigo;
                        pessoaBanco.Tipo = pessoa.Tipo;
                        pessoaBanco.Origem = pessoa.Origem;
                        pessoaBanco.IdentificaoEstrangeiro = pessoa.IdentificaoEstrangeiro;
                        pessoaBanco.IE = pessoa.IE;
                        pessoaBanco.IM = pessoa.IM;
                        // CRC is kept only for participants flagged Contador. Clearing the flag
                        // also blanks the stored CRC.
                        pessoaBanco.CRC = pessoa.Contador ? pessoa.CRC : "";
                        pessoaBanco.PrecoPadraoID = pessoa.PrecoPadraoID;
                        pessoaBanco.Cliente = pessoa.Cliente;
                        pessoaBanco.Colaborador = pessoa.Colaborador;
                        pessoaBanco.Fornecedor = pessoa.Fornecedor;
                        pessoaBanco.Transportador = pessoa.Transportador;
                        pessoaBanco.Procurador = pessoa.Procurador;
                        pessoaBanco.Contador = pessoa.Contador;
                        pessoaBanco.Administradora = pessoa.Administradora;
                        pessoaBanco.PessoaGrupoID = pessoa.PessoaGrupoID;
                        pessoaBanco.PessoaSituacaoID = pessoa.PessoaSituacaoID;
                        pessoaBanco.PlanoContaCompraID = pessoa.PlanoContaCompraID;
                        pessoaBanco.PlanoContaVendaID = pessoa.PlanoContaVendaID;
                        pessoaBanco.VendedorID = pessoa.VendedorID;
                        pessoaBanco.Observacao = pessoa.Observacao;
                        pessoaBanco.Nascimento = pessoa.Nascimento;

                        

                        // The stored Tipo, already copied from pessoa, decides which document set
                        // survives. Tipo 1 keeps CPF, RG and Sexo and blanks the company and
                        // representative fields. Any other value keeps the company and
                        // representative fields and blanks CPF and RG.
                        if (pessoaBanco.Tipo == 1)
                        {
                            pessoaBanco.CPF = pessoa.CPF;

                            pessoaBanco.RG = pessoa.RG;
                            pessoaBanco.Sexo = pessoa.Sexo;
                            pessoaBanco.CNPJ = string.Empty;
                            pessoaBanco.RazaoSocial = string.Empty;
                            pessoaBanco.Responsavel = string.Empty;
                            pessoaBanco.Suframa = string.Empty;
                            pessoaBanco.RepresentanteCPF = string.Empty;
                            pessoaBanco.RepresentanteNome = string.Empty;
                        }
                        else
                        {
                            pessoaBanco.CNPJ = pessoa.CNPJ;
                            pessoaBanco.RazaoSocial = pessoa.RazaoSocial;
                            pessoaBanco.Responsavel = pessoa.Responsavel;
                            pessoaBanco.Suframa = pessoa.Suframa;
                            pessoaBanco.Abertura = pessoa.Abertura;
                            pessoaBanco.CPF = string.Empty;
                            pessoaBanco.RG = string.Empty;
                            pessoaBanco.RepresentanteCPF = pessoa.RepresentanteCPF;
                            pessoaBanco.RepresentanteNome = pessoa.RepresentanteNome;
                        }

                        
                        // This runs after the scalar copy and before SaveChanges, so whatever it
                        // changes on tracked entities goes into that same save.
                        DadosSecundarios(pessoaBanco, pessoa);

                        // The save takes the user and runs inside the open transaction. All audit
                        // fragments were built earlier from the values before the copy.
                        context.SaveChanges(usuario);

                        // The index is updated from pessoaBanco, the saved state, not from the
                        // incoming object.
                        if (usuario.Empresa.ConsultaIndexada)
                        {
                            var elasticPesoa = ConvertePessoaEmConsultaIndexada(pessoaBanco);
                            var elasticSearch = new ElasticSearchService(usuario.Empresa.GUID);
                            elasticSearch.UpdateParticipante(elasticPesoa);
                        }

                        // The same bracket wrapping is used as on insert, tagged Edicao. An edit
                        // that produced no fragments writes no audit row.
                        string propriedades = auditoriaPropriedades.ToString();
                        if (propriedades != String.Empty)
                        {

                            propriedades = "[" + propriedades.Trim(',') + "]";
                            Models.Seguranca.Auditoria auditoria = auditoriaRepository.CriarAuditoria(Convert.ToByte((int)Enumerador.Seguranca.AuditoriaTipo.Edicao), "Participantes", navegacao, navegacao, pessoa.ID.ToString(), propriedades, usuario);
                            auditoriaRepository.Salvar(auditoria, usuario);
                        }
                    }

                    // Commit is reached only if every step above, including the index call and the
                    // audit save, finished without an exception.
                    transaction.Commit();
                }
                catch (Exception)
                {
                    // A bare throw rethrows the same exception with its stack trace, so callers
                    // receive the validation message unchanged.
                    throw;
                }
                finally
                {
                    // Disposing a transaction that was never committed discards its database work.
                    transaction.Dispose();
                }
            }
        }


    }
}
