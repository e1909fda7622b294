/*
 * Applies the first-setup wizard for the user's company inside one database transaction. It
 * rewrites the company and its establishment from WizardViewModel, then seeds company-scoped
 * records: FormaPagamento, CentroResultado, PlanoConta, ContaFinanceira, Setor, GrupoPermissao,
 * NaturezaOperacao, Medida, Preco, Operacao, devices, FrenteCaixa, PainelControle defaults and
 * RegraTributacao copied from a second database. Most selected items are skipped when the company
 * already has a match by name, sigla or GUID. Intermediate SaveChanges calls give later steps the
 * generated IDs they need, so the order of the blocks matters. Nothing is permanent until the
 * final Commit, and any exception is rethrown wrapped.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Microsoft.AspNet.Identity;
using Models;
using Models.dbo;
using Models.Estoque;
using Models.Financeiro;
using Models.Seguranca;
using Repository.Configuracao;
using StackExchange.Redis;
using ViewModels.Cadastro;
using Models.Configuracao;
using Models.Fiscal;
using Models.Movimentacao;

namespace Repository.dbo
{
    public partial class EmpresaRepository : GenericRepository<Models.dbo.Empresa>
    {
        /// <summary>
        /// Expects usuario.EmpresaID and usuario.EstabelecimentoID to identify an existing company
        /// and one of its establishments. Every list on wizardViewModel that is filtered with Where
        /// must be non-null, because Where throws on a null source. Flags such as Fiscal,
        /// Impressora, EquipamentoCFe, EquipamentoPOS and Movimentacao switch whole blocks on or
        /// off. The Selecionado flag on each list item decides whether that item is considered at
        /// all.
        /// </summary>
        public void Wizard(WizardViewModel wizardViewModel, Usuario usuario)
        {
            // All SaveChanges calls below run inside this transaction. Rows they write get
            // database IDs at once but stay provisional, and only the Commit at the end makes them
            // permanent. Disposing the transaction without that Commit rolls them back.
            using (var transacao = context.Database.BeginTransaction())
                try
                {
                    // Loads the user's company, whose fields and establishment are edited in place
                    // below; this method makes no separate update call for them.
                    var empresaObjeto = this.ObterPorId(usuario.EmpresaID);

                    empresaObjeto.Nome = wizardViewModel.Nome;
                    empresaObjeto.Ativo = true;
                    empresaObjeto.MultiEmpresa = wizardViewModel.MultiEmpresa;
                    empresaObjeto.RazaoSocial = wizardViewModel.RazaoSocial;
                    empresaObjeto.Codigo = wizardViewModel.Codigo;
                    // When MultiEmpresa is set, the entered CNPJBase is discarded and the literal
                    // "-" is stored instead; otherwise the entered value is kept as is.
                    empresaObjeto.CNPJBase = wizardViewModel.MultiEmpresa ? "-" : wizardViewModel.CNPJBase;

                    // Picks, among the company's establishments, the one whose ID matches the
                    // user's establishment. Its identity, address and regime are then overwritten
                    // and it is marked as Matriz. FirstOrDefault returns null when the user's
                    // establishment is not in that collection, and the first assignment below
                    // would then throw a NullReferenceException.
                    var estabelecimentoObjeto = empresaObjeto.Estabelecimento.FirstOrDefault(f => f.ID == usuario.EstabelecimentoID);
                    estabelecimentoObjeto.Codigo = wizardViewModel.EstabelecimentoCodigo;
                    estabelecimentoObjeto.CNPJ = wizardViewModel.EstabelecimentoCNPJ;
                    estabelecimentoObjeto.Nome = wizardViewModel.EstabelecimentoNome;
                    estabelecimentoObjeto.Matriz = true;
                    estabelecimentoObjeto.Regime = wizardViewModel.EstabelecimentoRegime;
                    estabelecimentoObjeto.ChaveAcessoValidador = wizardViewModel.EstabelecimentoChaveAcessoValidador;
                    estabelecimentoObjeto.CEP = wizardViewModel.EstabelecimentoCEP;
                    estabelecimentoObjeto.Logradouro = wizardViewModel.EstabelecimentoLogradouro;
                    estabelecimentoObjeto.Numero = wizardViewModel.EstabelecimentoNumero;
                    estabelecimentoObjeto.Bairro = wizardViewModel.EstabelecimentoBairro;
                    estabelecimentoObjeto.Complemento = wizardViewModel.EstabelecimentoComplemento;
                    // A MunicipioId of 0 means no municipality was chosen and is stored as null;
                    // any other value, for example 3550, is stored unchanged.
                    estabelecimentoObjeto.MunicipioID = wizardViewModel.EstabelecimentoMunicipioId != 0 ? wizardViewModel.EstabelecimentoMunicipioId : (int?)null;

                    if (wizardViewModel.Fiscal)
                    {
                        // A history entry is written only when Fiscal and EstabelecimentoHistorico
                        // are both set and a start date text is given. Convert.ToDateTime parses
                        // with the current culture and throws on unparsable text, which aborts the
                        // whole wizard through the catch below.
                        if (wizardViewModel.EstabelecimentoHistorico && !string.IsNullOrEmpty(wizardViewModel.EstabelecimentoInicio))
                        {
                            var inicio = Convert.ToDateTime(wizardViewModel.EstabelecimentoInicio);
                            // An entry with the same Inicio is reused and updated, so running the
                            // wizard twice with the same start date does not duplicate it; a
                            // different date yields a new entry.
                            var historicoObjeto = estabelecimentoObjeto.EstabelecimentoHistorico.FirstOrDefault(f => f.Inicio == inicio);
                            if (historicoObjeto == null)
                                historicoObjeto = new EstabelecimentoHistorico();
                            historicoObjeto.Inicio = inicio;
                            historicoObjeto.Regime = wizardViewModel.EstabelecimentoRegime;
                            historicoObjeto.ContribuinteICMS = wizardViewModel.EstabelecimentoContribuinteICMS;
                            historicoObjeto.ContribuinteIPI = wizardViewModel.EstabelecimentoContribuinteIPI;
                            historicoObjeto.ContribuinteISS = wizardViewModel.EstabelecimentoContribuinteISS;
                            // ID 0 means the entry was created just above and not yet saved, so
                            // only then is it attached to the establishment's collection; a reused
                            // entry already belongs to it.
                            if (historicoObjeto.ID == 0)
                                estabelecimentoObjeto.EstabelecimentoHistorico.Add(historicoObjeto);
                        }
                    }

                    // A new certificate row is appended each time this flag is set, and existing
                    // certificates of the establishment are not looked up. The emission and expiry
                    // texts go through Convert.ToDateTime, so unparsable dates abort the wizard.
                    // The web-service and DANFE settings below are only updated in this case.
                    if (wizardViewModel.EstabelecimentoCertificadoDigital)
                    {
                        var estabelecimentoCertificado = new EstabelecimentoCertificado
                        {
                            EstabelecimentoID = usuario.EstabelecimentoID,
                            Numero = wizardViewModel.EstabelecimentoCertificadoNumero,
                            Senha = wizardViewModel.EstabelecimentoCertificadoSenha,
                            Tipo = 1,
                            Emissao = Convert.ToDateTime(wizardViewModel.EstabelecimentoCertificadoEmissao),
                            Vencimento = Convert.ToDateTime(wizardViewModel.EstabelecimentoCertificadoVencimento)
                        };
                        estabelecimentoObjeto.EstabelecimentoCertificado.Add(estabelecimentoCertificado);

                        estabelecimentoObjeto.WebServiceUF = wizardViewModel.EstabelecimentoWebServiceUF;
                        estabelecimentoObjeto.WebServiceAguardar = wizardViewModel.EstabelecimentoWebServiceAguardar;
                        estabelecimentoObjeto.WebServiceTentativas = wizardViewModel.EstabelecimentoWebServiceTentativas;
                        estabelecimentoObjeto.FormaEmissao = wizardViewModel.EstabelecimentoFormaEmissao;
                        estabelecimentoObjeto.DanfeTipo = wizardViewModel.EstabelecimentoDanfeTipo;
                    }

                    // Only selected payment forms are considered. One is skipped when the company
                    // already has a saved row with exactly that Nome. The check queries the
                    // database, so a form added earlier in this same loop is not yet visible to
                    // it.
                    foreach (var item in wizardViewModel.FormaPagamento.Where(w => w.Selecionado))
                        if (context.FormaPagamento.FirstOrDefault(f =>
                            f.Nome == item.Nome &&
                            f.EmpresaID == usuario.EmpresaID) == null)
                        {
                            // The new form copies Codigo, Nome, Tipo and Venda from the item, and
                            // the item's CartaoTipo becomes OperacaoTipo, which the test below
                            // reads.
                            var formaPagamento = new FormaPagamento
                            {
                                Ativo = true,
                                EmpresaID = usuario.EmpresaID,
                                Codigo = item.Codigo,
                                Nome = item.Nome,
                                Tipo = item.Tipo,
                                Venda = item.Venda,
                                OperacaoTipo = item.CartaoTipo
                            };
                            // && binds tighter than ||, so the test reads (Tipo 1 and OperacaoTipo
                            // 1) or Tipo 2, 4 or 5. Those forms get a new condition named "1x"
                            // with a single parcel. For example, Tipo 1 with OperacaoTipo 2 gets
                            // no condition and goes to the else branch. There, since its Tipo is
                            // not 0, it is added without a condition.
                            if (formaPagamento.Tipo == 1 && formaPagamento.OperacaoTipo == 1 ||
                                formaPagamento.Tipo == 2 || formaPagamento.Tipo == 5 || formaPagamento.Tipo == 4)
                            {
                                var condicaoPagamento = new CondicaoPagamento
                                {
                                    EmpresaID = usuario.EmpresaID,
                                    Nome = "1x"
                                };
                                // The single parcel carries Tipo 1, Parametro 100 and NumeroDias
                                // 1. It hangs off the condition's collection, and the condition
                                // hangs off the join row. Adding the payment form at the end of
                                // the loop body therefore inserts all of them together.
                                var condicaoPagamentoParcela = new CondicaoPagamentoParcela
                                {
                                    Tipo = 1,
                                    Parametro = 100,
                                    NumeroDias = 1
                                };
                                condicaoPagamento.CondicaoPagamentoParcela.Add(condicaoPagamentoParcela);

                                var formaPagamentoCondicaoPagamento = new FormaPagamentoCondicaoPagamento
                                {
                                    CondicaoPagamento = condicaoPagamento
                                };
                                formaPagamento.FormaPagamentoCondicaoPagamento.Add(formaPagamentoCondicaoPagamento);
                            }
                            else
                            {
                                // A Tipo 0 form is dropped with continue when the company already
                                // has any saved Tipo 0 form, whatever its name.
                                if (formaPagamento.Tipo == 0)
                                {
                                    var dinheiroObjeto = this.context.FormaPagamento.AsNoTracking()
                                        .FirstOrDefault(f => f.EmpresaID == usuario.EmpresaID && f.Tipo == 0);
                                    if (dinheiroObjeto != null)
                                        continue;
                                }
                            }

                            // Reached for every form that was not skipped. For the
                            // condition-bearing types this also inserts the condition, parcel and
                            // link built above.
                            context.FormaPagamento.Add(formaPagamento);
                        }

                // The query is only defined here, and each Any below sends its own query. Names
                // are compared after upper-casing both sides, so "Loja" and "LOJA" count as the
                // same. Rows added earlier in this loop are not yet saved and so are not matched.
                var centroResultadoExiste = this.context.CentroResultado.AsNoTracking()
                    .Where(w => w.EmpresaID == usuario.EmpresaID);
                foreach (var item in wizardViewModel.CentroResultado.Where(w => w.Selecionado))
                    if (!centroResultadoExiste.Any(a => a.Nome.ToUpper() == item.Nome.ToUpper()))
                    {
                        // New centers take Nome and Codigo from the item and start active.
                        var centroResultado = new CentroResultado
                        {
                            EmpresaID = usuario.EmpresaID,
                            Ativo = true,
                            Nome = item.Nome,
                            Codigo = item.Codigo
                        };
                        context.CentroResultado.Add(centroResultado);
                    }

                // Chart-of-accounts rows are built in two passes. This first pass creates every
                // account of the chosen list without parents, all with Tipo 1: PlanoConta1 when
                // PlanoContaTipo is 1, PlanoConta2 when it is 2. Any other PlanoContaTipo leaves
                // the list empty and skips the chart. Nothing here checks for accounts the company
                // already has.
                var planoContaPrimeiroNivelAdicionarList = new List<PlanoConta>();
                if (wizardViewModel.PlanoContaTipo == 1)
                    foreach (var item in wizardViewModel.PlanoConta1)
                    {
                        var planoContaPaiNivelObjeto = new PlanoConta
                        {
                            EmpresaID = usuario.EmpresaID,
                            Nome = item.Nome,
                            Codigo = item.Codigo,
                            Analitica = item.Analitica,
                            Natureza = item.Natureza,
                            Tipo = 1
                        };
                        planoContaPrimeiroNivelAdicionarList.Add(planoContaPaiNivelObjeto);
                    }
                else if (wizardViewModel.PlanoContaTipo == 2)
                    foreach (var item in wizardViewModel.PlanoConta2)
                    {
                        var planoContaPaiNivelObjeto = new PlanoConta
                        {
                            EmpresaID = usuario.EmpresaID,
                            Nome = item.Nome,
                            Codigo = item.Codigo,
                            Analitica = item.Analitica,
                            Natureza = item.Natureza,
                            Tipo = 1
                        };
                        planoContaPrimeiroNivelAdicionarList.Add(planoContaPaiNivelObjeto);
                    }

                if (planoContaPrimeiroNivelAdicionarList.Any())
                {
                    this.context.PlanoConta.AddRange(planoContaPrimeiroNivelAdicionarList);
                    // Saving here gives every new account its database ID. The second pass needs
                    // those IDs because parent links must point at saved rows, not at view-model
                    // IDs.
                    this.context.SaveChanges();

                    // Second pass: an item's PlanoContaOrigemID names another item's view-model
                    // ID. That ID is translated to the other item's Codigo, and then to the saved
                    // account with that Codigo. Example: item ID 7 has Codigo "1.1" and origin 3,
                    // and item ID 3 has Codigo "1". If the saved account "1" got ID 120, account
                    // "1.1" gets PlanoContaOrigemID 120. Matching by Codigo takes the first
                    // account with that code, and items with origin 0 stay top level.
                    if (wizardViewModel.PlanoContaTipo == 1)
                        foreach (var item in wizardViewModel.PlanoConta1.Where(w => w.PlanoContaOrigemID != 0))
                        {
                            var planoContaPaiObjeto =
                                wizardViewModel.PlanoConta1.FirstOrDefault(f => f.ID == item.PlanoContaOrigemID);

                            if (planoContaPaiObjeto != null)
                            {
                                var planoContaPlanoContaOrigemObjeto =
                                    planoContaPrimeiroNivelAdicionarList.FirstOrDefault(f =>
                                        f.Codigo == planoContaPaiObjeto.Codigo);
                                var planoContaObjeto = planoContaPrimeiroNivelAdicionarList.FirstOrDefault(f =>
                                    f.Codigo == item.Codigo);
                                // The accounts are tracked after AddRange, so this assignment is
                                // written by a later SaveChanges, not by the one above.
                                planoContaObjeto.PlanoContaOrigemID = planoContaPlanoContaOrigemObjeto.ID;
                            }
                        }

                    else if (wizardViewModel.PlanoContaTipo == 2)
                        foreach (var item in wizardViewModel.PlanoConta2.Where(w => w.PlanoContaOrigemID != 0))
                        {
                            // Same translation from view-model ID to Codigo to saved ID as the
                            // branch above, applied to PlanoConta2.
                            var planoContaPaiObjeto =
                                wizardViewModel.PlanoConta2.FirstOrDefault(f => f.ID == item.PlanoContaOrigemID);

                            if (planoContaPaiObjeto != null)
                            {
                                var planoContaPlanoContaOrigemObjeto =
                                    planoContaPrimeiroNivelAdicionarList.FirstOrDefault(f =>
                                        f.Codigo == planoContaPaiObjeto.Codigo);
                                var planoContaObjeto = planoContaPrimeiroNivelAdicionarList.FirstOrDefault(f =>
                                    f.Codigo == item.Codigo);
                                planoContaObjeto.PlanoContaOrigemID = planoContaPlanoContaOrigemObjeto.ID;
                            }
                        }
                }

                // Financial accounts are matched on exact Nome within the company, without the
                // upper-casing used for CentroResultado. New ones are created active and with
                // ContaBancaria false.
                foreach (var item in wizardViewModel.ContaFinanceira.Where(w => w.Selecionado))
                    if (context.ContaFinanceira.FirstOrDefault(f =>
                        f.Nome == item.Nome &&
                        f.EmpresaID == usuario.EmpresaID) == null)
                    {
                        var contaFinanceira = new ContaFinanceira
                        {
                            EmpresaID = usuario.EmpresaID,
                            Nome = item.Nome,
                            Ativo = true,
                            ContaBancaria = false
                        };
                        context.ContaFinanceira.Add(contaFinanceira);
                    }

                // Sectors keep the GUID from the wizard item, and the control-panel block later
                // finds the default sector by that GUID. A sector skipped because its upper-cased
                // name already exists keeps its own GUID, so that later lookup only matches when
                // the GUIDs agree. Every new sector belongs to the user's establishment.
                var setorExiste = this.context.Setor.AsNoTracking()
                    .Where(w => w.EmpresaID == usuario.EmpresaID);
                foreach (var item in wizardViewModel.Setor.Where(w => w.Selecionado))
                    if (!setorExiste.Any(a => a.Nome.ToUpper() == item.Nome.ToUpper()))
                    {
                        var setor = new Setor
                        {
                            EmpresaID = usuario.EmpresaID,
                            GUID = item.Guid,
                            EstabelecimentoID = usuario.EstabelecimentoID,
                            Codigo = item.Codigo,
                            Nome = item.Nome,
                            Sigla = item.Sigla,
                            Ativo = true
                        };
                        context.Setor.Add(setor);
                    }

                // Permission groups are matched by comparing Descricao with the item name. Each
                // new group gets a fresh GUID string as Id, and its Name is the item name followed
                // by that Id. Two groups with the same item name therefore still get distinct
                // Names. Access is enabled on all seven weekdays, with start and end both set to
                // 00:00, and the group is linked to the user's establishment.
                foreach (var item in wizardViewModel.GrupoPermissao.Where(w => w.Selecionado))
                    if (context.GrupoPermissao.FirstOrDefault(f =>
                        f.Descricao == item.Nome &&
                        f.EmpresaID == usuario.EmpresaID) == null)
                    {
                        var grupoPermissao = new GrupoPermissao
                        {
                            EmpresaID = usuario.EmpresaID,
                            Id = Guid.NewGuid().ToString(),
                            Descricao = item.Nome,
                            AcessoDomingo = true,
                            AcessoQuarta = true,
                            AcessoQuinta = true,
                            AcessoSabado = true,
                            AcessoSegunda = true,
                            AcessoSexta = true,
                            AcessoTerca = true,
                            AcessoHoraInicio = TimeSpan.Parse("00:00"),
                            AcessoHoraFim = TimeSpan.Parse("00:00")
                        };
                        grupoPermissao.Name = item.Nome + grupoPermissao.Id;

                        var grupoPermissaoEstabelecimento = new GrupoPermissaoEstabelecimento();
                        grupoPermissaoEstabelecimento.EstabelecimentoID = usuario.EstabelecimentoID;
                        grupoPermissao.GrupoPermissaoEstabelecimento.Add(grupoPermissaoEstabelecimento);

                        context.GrupoPermissao.Add(grupoPermissao);
                        // Writes the group, with its establishment link, before any authorization
                        // is added for it. The authorization rows are written by a later
                        // SaveChanges.
                        context.SaveChanges();

                        // Only a group named exactly "Caixas/Vendedores" receives default
                        // authorizations: a fixed list for the Venda, Orcamento and Encomenda
                        // screens. Each row pairs an AutorizavelEnum value with its route key and
                        // the group's Id. Other selected groups are created with no
                        // authorizations.
                        if (item.Nome == "Caixas/Vendedores")
                        {
                            //Libera Venda
                            context.Autorizacao.Add(new Autorizacao
                            {
                                AutorizavelID = (int)Enumerador.Seguranca.AutorizavelEnum.MoVendaVisualizar,
                                AutorizavelChave = "/Movimentacao/Venda/Visualizar",
                                GrupoId = grupoPermissao.Id
                            });
                            context.Autorizacao.Add(new Autorizacao
                            {
                                AutorizavelID = (int)Enumerador.Seguranca.AutorizavelEnum.MoVendaIncluir,
                                AutorizavelChave = "/Movimentacao/Venda/Novo",
                                GrupoId = grupoPermissao.Id
                            });
                            context.Autorizacao.Add(new Autorizacao
                            {
                                AutorizavelID = (int)Enumerador.Seguranca.AutorizavelEnum.MoVendaEditar,
                                AutorizavelChave = "/Movimentacao/Venda/Editar",
                                GrupoId = grupoPermissao.Id
                            });
                            context.Autorizacao.Add(new Autorizacao
                            {
                                AutorizavelID = (int)Enumerador.Seguranca.AutorizavelEnum.MoVendaCancelar,
                                AutorizavelChave = "/Movimentacao/Venda/Cancelar",
                                GrupoId = grupoPermissao.Id
                            });
                            context.Autorizacao.Add(new Autorizacao
                            {
                                AutorizavelID = (int)Enumerador.Seguranca.AutorizavelEnum.MoVendaEditarPreco,
                                AutorizavelChave = "/Movimentacao/Venda/EditarPreco",
                                GrupoId = grupoPermissao.Id
                            });

                            //Libera Orçamento
                            context.Autorizacao.Add(new Autorizacao
                            {
                                AutorizavelID = (int)Enumerador.Seguranca.AutorizavelEnum.MoOrcamentoVisualizar,
                                AutorizavelChave = "/Movimentacao/Orcamento/Visualizar",
                                GrupoId = grupoPermissao.Id
                            });
                            context.Autorizacao.Add(new Autorizacao
                            {
                                AutorizavelID = (int)Enumerador.Seguranca.AutorizavelEnum.MoOrcamentoIncluir,
                                AutorizavelChave = "/Movimentacao/Orcamento/Novo",
                                GrupoId = grupoPermissao.Id
                            });
                            context.Autorizacao.Add(new Autorizacao
                            {
                                AutorizavelID = (int)Enumerador.Seguranca.AutorizavelEnum.MoOrcamentoVisualizar,
                                AutorizavelChave = "/Movimentacao/Orcamento/Visualizar",
                                GrupoId = grupoPermissao.Id
                            });
                            context.Autorizacao.Add(new Autorizacao
                            {
                                AutorizavelID = (int)Enumerador.Seguranca.AutorizavelEnum.MoOrcamentoEditar,
                                AutorizavelChave = "/Movimentacao/Orcamento/Editar",
                                GrupoId = grupoPermissao.Id
                            });
                            context.Autorizacao.Add(new Autorizacao
                            {
                                AutorizavelID = (int)Enumerador.Seguranca.AutorizavelEnum.MoOrcamentoEditar,
                                AutorizavelChave = "/Movimentacao/Orcamento/Excluir",
                                GrupoId = grupoPermissao.Id
                            });
                            context.Autorizacao.Add(new Autorizacao
                            {
                                AutorizavelID = (int)Enumerador.Seguranca.AutorizavelEnum.MoOrcamentoAutorizar,
                                AutorizavelChave = "/Movimentacao/Orcamento/Autorizar",
                                GrupoId = grupoPermissao.Id
                            });
                            context.Autorizacao.Add(new Autorizacao
                            {
                                AutorizavelID = (int)Enumerador.Seguranca.AutorizavelEnum.MoOrcamentoCancelar,
                                AutorizavelChave = "/Movimentacao/Orcamento/Cancelar",
                                GrupoId = grupoPermissao.Id
                            });
                            context.Autorizacao.Add(new Autorizacao
                            {
                                AutorizavelID = (int)Enumerador.Seguranca.AutorizavelEnum.MoOrcamentoEditarPreco,
                                AutorizavelChave = "/Movimentacao/Orcamento/EditarPreco",
                                GrupoId = grupoPermissao.Id
                            });

                            //Libera Encomenda
                            context.Autorizacao.Add(new Autorizacao
                            {
                                AutorizavelID = (int)Enumerador.Seguranca.AutorizavelEnum.MoEncomendaVisualizar,
                                AutorizavelChave = "/Movimentacao/Encomenda/Visualizar",
                                GrupoId = grupoPermissao.Id
                            });
                            // The Encomenda rows go beyond view and edit: they also cover the
                            // EmProducao, ProducaoConcluida, SaiuParaEntrega and Finalizar steps,
                            // plus Cancelar and EditarPreco.
                            context.Autorizacao.Add(new Autorizacao
                            {
                                AutorizavelID = (int)Enumerador.Seguranca.AutorizavelEnum.MoEncomendaIncluir,
                                AutorizavelChave = "/Movimentacao/Encomenda/Novo",
                                GrupoId = grupoPermissao.Id
                            });
                            context.Autorizacao.Add(new Autorizacao
                            {
                                AutorizavelID = (int)Enumerador.Seguranca.AutorizavelEnum.MoEncomendaEditar,
                                AutorizavelChave = "/Movimentacao/Encomenda/Editar",
                                GrupoId = grupoPermissao.Id
                            });
                            context.Autorizacao.Add(new Autorizacao
                            {
                                AutorizavelID = (int)Enumerador.Seguranca.AutorizavelEnum.MoEncomendaEmProducao,
                                AutorizavelChave = "/Movimentacao/Encomenda/EmProducao",
                                GrupoId = grupoPermissao.Id
                            });
                            context.Autorizacao.Add(new Autorizacao
                            {
                                AutorizavelID = (int)Enumerador.Seguranca.AutorizavelEnum.MoEncomendaProducaoConcluida,
                                AutorizavelChave = "/Movimentacao/Encomenda/ProducaoConcluida",
                                GrupoId = grupoPermissao.Id
                            });
                            context.Autorizacao.Add(new Autorizacao
                            {
                                AutorizavelID = (int)Enumerador.Seguranca.AutorizavelEnum.MoEncomendaSaiuParaEntrega,
                                AutorizavelChave = "/Movimentacao/Encomenda/SaiuParaEntrega",
                                GrupoId = grupoPermissao.Id
                            });
                            context.Autorizacao.Add(new Autorizacao
                            {
                                AutorizavelID = (int)Enumerador.Seguranca.AutorizavelEnum.MoEncomendaFinalizar,
                                AutorizavelChave = "/Movimentacao/Encomenda/Finalizar",
                                GrupoId = grupoPermissao.Id
                            });
                            context.Autorizacao.Add(new Autorizacao
                            {
                                AutorizavelID = (int)Enumerador.Seguranca.AutorizavelEnum.MoEncomendaCancelar,
                                AutorizavelChave = "/Movimentacao/Encomenda/Cancelar",
                                GrupoId = grupoPermissao.Id
                            });
                            context.Autorizacao.Add(new Autorizacao
                            {
                                AutorizavelID = (int)Enumerador.Seguranca.AutorizavelEnum.MoEncomendaEditarPreco,
                                AutorizavelChave = "/Movimentacao/Encomenda/EditarPreco",
                                GrupoId = grupoPermissao.Id
                            });
                        }
                    }

                // Natures of operation compare the stored Descricao with the item's Nome, both
                // upper-cased, and every new one gets Codigo "1". Their GUID comes from the wizard
                // item, which the control-panel block uses to find the default.
                var naturezaOperacaoExiste = this.context.NaturezaOperacao.AsNoTracking()
                    .Where(w => w.EmpresaID == usuario.EmpresaID);
                foreach (var item in wizardViewModel.NaturezaOperacao.Where(w => w.Selecionado))
                    if (!naturezaOperacaoExiste.Any(a => a.Descricao.ToUpper() == item.Nome.ToUpper()))
                    {
                        var naturezaOperacao = new NaturezaOperacao
                        {
                            GUID = item.Guid,
                            EmpresaID = usuario.EmpresaID,
                            Descricao = item.Nome,
                            Codigo = "1"
                        };
                        context.NaturezaOperacao.Add(naturezaOperacao);
                    }

                // Units are deduplicated by Sigla rather than by name. An existing "UN" therefore
                // blocks a new "un" even when the names differ.
                var medidaExiste = this.context.Medida.AsNoTracking()
                    .Where(w => w.EmpresaID == usuario.EmpresaID);
                foreach (var item in wizardViewModel.Medida.Where(w => w.Selecionado))
                    if (!medidaExiste.Any(a => a.Sigla.ToUpper() == item.Sigla.ToUpper()))
                    {
                        var medida = new Medida
                        {
                            EmpresaID = usuario.EmpresaID,
                            Nome = item.Nome,
                            Sigla = item.Sigla
                        };
                        context.Medida.Add(medida);
                    }

                //Tabela de preço
                var novaTabelaPrecoID = 0;
                // novaTabelaPrecoID holds the ID of the price table that new operations will use.
                // Each created table is saved at once so its ID is known. When several are
                // selected, the last one created wins: creating tables 41 then 42 leaves 42.
                var tabelaPrecoExiste = this.context.Preco.AsNoTracking()
                    .Where(w => w.EmpresaID == usuario.EmpresaID);
                foreach (var item in wizardViewModel.TabelaPreco.Where(w => w.Selecionado))
                    if (!tabelaPrecoExiste.Any(a => a.Nome.ToUpper() == item.Nome.ToUpper()))
                    {
                        var tabelaPreco = new Preco
                        {
                            GUID = item.Guid,
                            EmpresaID = usuario.EmpresaID,
                            Nome = item.Nome,
                            Tipo = 1
                        };
                        context.Preco.Add(tabelaPreco);

                        //Cria a tabela de preços.
                        context.SaveChanges();
                        novaTabelaPrecoID = tabelaPreco.ID;
                    }

                // Runs only when the wizard sent no price tables at all. It does not run when some
                // were sent but none was selected, or all already existed. In that case a table
                // named "Padrão" is created and becomes the target; the other cases fall through
                // to the lookup below.
                if (!wizardViewModel.TabelaPreco.Any())
                {
                    var tabelaPreco = new Preco
                    {
                        GUID = Guid.NewGuid(),
                        EmpresaID = usuario.EmpresaID,
                        Nome = "Padrão",
                        Tipo = 1
                    };
                    context.Preco.Add(tabelaPreco);

                    //Cria a tabela de preços.
                    context.SaveChanges();
                    novaTabelaPrecoID = tabelaPreco.ID;
                }

                // Every new operation points at novaTabelaPrecoID. When no price table was created
                // in this run, an existing company table with Status 0 is used instead.
                if (novaTabelaPrecoID == 0)
                {
                    // If no Status 0 table exists either, novaTabelaPrecoID stays 0 and the
                    // operations below are created with PrecoID 0.
                    var precoExistenteObjeto = context.Preco.FirstOrDefault(f =>
                        f.EmpresaID == usuario.EmpresaID && f.Status == 0);
                    if (precoExistenteObjeto != null)
                        novaTabelaPrecoID = precoExistenteObjeto.ID;
                }
                // Operations match on upper-cased Nome. The five names tested below receive a
                // preset Modelo, Tipo and stock and financial flags. Any other name is created
                // with only Ativo, GUID, EmpresaID, Nome and PrecoID set.
                var operacaoExiste = this.context.Operacao.AsNoTracking().Where(w => w.EmpresaID == usuario.EmpresaID);
                //GeralOperacao
                foreach (var item in wizardViewModel.Operacao.Where(w => w.Selecionado))
                    if (!operacaoExiste.Any(a => a.Nome.ToUpper() == item.Nome.ToUpper()))
                    {
                        var operacao = new Operacao
                        {
                            Ativo = true,
                            GUID = item.Guid,
                            EmpresaID = usuario.EmpresaID,
                            Nome = item.Nome,
                            PrecoID = novaTabelaPrecoID
                        };
                        // The names must match exactly, including accents and case, so "compra
                        // normal" in lower case gets none of these presets.
                        if (operacao.Nome == "Compra Normal")
                        {
                            operacao.Modelo = "0";
                            operacao.Tipo = 1;
                            operacao.AtualizaEstoque = true;
                            operacao.GeraFinanceiro = true;
                        }
                        else if (operacao.Nome == "Compra NF-e")
                        {
                            operacao.Modelo = "55";
                            operacao.Tipo = 1;
                            operacao.AtualizaEstoque = true;
                            operacao.GeraFinanceiro = true;
                        }
                        else if (operacao.Nome == "Saída NF-e")
                        {
                            operacao.Modelo = "55";
                            operacao.Tipo = 2;
                            operacao.AtualizaEstoque = true;
                            operacao.GeraFinanceiro = true;
                        }
                        else if (operacao.Nome == "Saída MF-e")
                        {
                            // This is the preset that gives Modelo "59"; the front-desk block
                            // later looks up an operation by that Modelo.
                            operacao.Modelo = "59";
                            operacao.Tipo = 2;
                            operacao.AtualizaEstoque = true;
                            operacao.GeraFinanceiro = true;
                        }
                        else if (operacao.Nome == "Bonificação")
                        {
                            operacao.Modelo = "55";
                            operacao.Tipo = 3;
                            operacao.AtualizaEstoque = true;
                            operacao.GeraFinanceiro = false;
                        }

                        //Adiciona o usuário
                        var operacaoUsuario = new OperacaoUsuario();
                        // Every new operation is linked to the user running the wizard through one
                        // OperacaoUsuario row, which is inserted with the operation.
                        operacaoUsuario.UsuarioID = usuario.Id;
                        operacao.OperacaoUsuario.Add(operacaoUsuario);

                        context.Operacao.Add(operacao);
                    }

                // impressora stays null unless a printer is configured. The front-desk block reads
                // its ID only when it is not null.
                Impressora impressora = null;
                if (wizardViewModel.Impressora)
                {
                    impressora = new Impressora
                    {
                        Nome = wizardViewModel.ImpressoraNome,
                        Caminho = wizardViewModel.ImpressoraCaminho,
                        Codigo = wizardViewModel.ImpressoraCodigo,
                        Colunas = wizardViewModel.ImpressoraColunas,
                        EmpresaID = usuario.EmpresaID,
                        EspacoLinhas = wizardViewModel.ImpressoraEspacoLinhas,
                        EstabelecimentoID = usuario.EstabelecimentoID,
                        ItemUmaLinha = wizardViewModel.ImpressoraItemUmaLinha,
                        LinhasPular = wizardViewModel.ImpressoraLinhasPular,
                        Modelo = wizardViewModel.ImpressoraModelo
                    };
                    context.Impressora.Add(impressora);
                }

                // The CF-e equipment is copied field by field from the wizard and bound to the
                // user's company and establishment. A new row is added each time the flag is set.
                if (wizardViewModel.EquipamentoCFe)
                {
                    var equipamentoCFe = new EquipamentoCFe
                    {
                        Ambiente = wizardViewModel.EquipamentoCFeAmbiente,
                        Assinatura = wizardViewModel.EquipamentoCFeAssinatura,
                        CaminhoDLL = wizardViewModel.EquipamentoCFeCaminhoDLL,
                        CaminhoLog = wizardViewModel.EquipamentoCFeCaminhoLog,
                        CodigoAtivacao = wizardViewModel.EquipamentoCFeCodigoAtivacao,
                        EmpresaID = usuario.EmpresaID,
                        EstabelecimentoID = usuario.EstabelecimentoID,
                        MFEIntegradorInput = wizardViewModel.EquipamentoCFeMFEIntegradorInput,
                        MFEIntegradorOutput = wizardViewModel.EquipamentoCFeMFEIntegradorOutput,
                        MFEIntegradorTimeout = wizardViewModel.EquipamentoCFeMFEIntegradorTimeout,
                        Modelo = wizardViewModel.EquipamentoCFeModelo,
                        NumeroSerial = wizardViewModel.EquipamentoCFeNumeroSerial,
                        PaginaDeCodigo = wizardViewModel.EquipamentoCFePaginaDeCodigo,
                        UTF8 = wizardViewModel.EquipamentoCFeUTF8,
                        VersaoDadosEntrada = wizardViewModel.EquipamentoCFeVersaoDadosEntrada
                    };
                    context.EquipamentoCFe.Add(equipamentoCFe);
                }

                // The POS device is always marked Principal. Its Estabelecimento field takes
                // wizardViewModel.EquipamentoPOSEstabelecimento, not usuario.EstabelecimentoID.
                if (wizardViewModel.EquipamentoPOS)
                {
                    var equipamentoPOS = new EquipamentoPOS
                    {
                        EmpresaID = usuario.EmpresaID,
                        ChaveRequisicao = wizardViewModel.EquipamentoPOSChaveRequisicao,
                        Estabelecimento = wizardViewModel.EquipamentoPOSEstabelecimento,
                        Nome = wizardViewModel.EquipamentoPOSNome,
                        Principal = true,
                        SerialPOS = wizardViewModel.EquipamentoPOSSerialPOS
                    };
                    context.EquipamentoPOS.Add(equipamentoPOS);
                }
                // This save must come before the front desks. It gives the printer its ID and
                // writes the operations, so the Modelo "59" query below can find one created in
                // this run.
                context.SaveChanges();

                // Front desks match on exact Nome. Each gets opening 00:00 and closing 23:59, the
                // item's Codigo as Numero, and a link row for the current user.
                foreach (var item in wizardViewModel.FrenteCaixa.Where(w => w.Selecionado))
                    if (context.FrenteCaixa.FirstOrDefault(f =>
                        f.Nome == item.Nome &&
                        f.EmpresaID == usuario.EmpresaID) == null)
                    {
                        var frenteCaixa = new FrenteCaixa
                        {
                            EmpresaID = usuario.EmpresaID,
                            EstabelecimentoID = usuario.EstabelecimentoID,
                            Ativo = true,
                            Numero = item.Codigo,
                            Nome = item.Nome,
                            ContaFinanceiraNome = item.Nome,
                            Tipo = item.Tipo,
                            Abertura = TimeSpan.Parse("00:00"),
                            Fechamento = TimeSpan.Parse("23:59")
                        };
                        // Only Tipo 1 desks get the printer and an operation. The operation is the
                        // first company operation with Modelo "59", and it is left unset when none
                        // exists.
                        if (item.Tipo == 1)
                        {
                            if (impressora != null)
                                frenteCaixa.ImpressoraID = impressora.ID;

                            var operacaoObjeto = context.Operacao.FirstOrDefault(f =>
                                f.EmpresaID == usuario.EmpresaID &&
                                f.Modelo == "59");
                            if (operacaoObjeto != null)
                                frenteCaixa.OperacaoID = operacaoObjeto.ID;
                        }

                        var frenteCaixaUsuario = new FrenteCaixaUsuario
                        {
                            UsuarioID = usuario.Id
                        };
                        frenteCaixa.FrenteCaixaUsuario.Add(frenteCaixaUsuario);

                        // No existing account is looked up here. A new ContaFinanceira with
                        // ContaCaixaPDV set and the desk's name is attached through the navigation
                        // property and inserted with the desk.
                        var contaFinanceira = new ContaFinanceira
                        {
                            EmpresaID = usuario.EmpresaID,
                            Ativo = true,
                            ContaCaixaPDV = true,
                            Nome = frenteCaixa.Nome
                        };
                        frenteCaixa.ContaFinanceira = contaFinanceira;

                        context.FrenteCaixa.Add(frenteCaixa);
                    }

                // The control panel is only touched when Movimentacao is set. The save first
                // writes the pending front desks.
                if (wizardViewModel.Movimentacao)
                {
                    context.SaveChanges();
                    var painelControleObjeto = context.PainelControle.FirstOrDefault(f => f.EmpresaID == usuario.EmpresaID);
                    // A company without a PainelControle gets one with an empty
                    // PainelControleMovimentacao. An existing panel must already have that child,
                    // because its properties are set below without a null check.
                    if (painelControleObjeto == null)
                    {
                        painelControleObjeto = new PainelControle
                        {
                            EmpresaID = usuario.EmpresaID,
                            PainelControleMovimentacao = new PainelControleMovimentacao()
                        };
                        context.PainelControle.Add(painelControleObjeto);
                    }

                    // A non-empty PainelControleRabbit turns on automatic cash-desk sync by
                    // establishment and stores the value. An empty one leaves the existing sync
                    // settings untouched.
                    if (!string.IsNullOrEmpty(wizardViewModel.PainelControleRabbit))
                    {
                        painelControleObjeto.PainelControleMovimentacao.CaixaSincronizacaoAutomatica = true;
                        painelControleObjeto.PainelControleMovimentacao.CaixaSincronizacaoRabbitPor =
                            (byte)Enumerador.Configuracao.CaixaSincronizacaoRabbitPor.Estabelecimento;
                        painelControleObjeto.PainelControleMovimentacao.CaixaSincronizacaoRabbit =
                            wizardViewModel.PainelControleRabbit;
                    }

                    painelControleObjeto.PainelControleMovimentacao.VendaComEstoqueNegativo =
                        wizardViewModel.PainelControleVenderEstoqueNegativo;
                    if (wizardViewModel.ParticipanteConsumidorFinal)
                    {
                        // The default customer is only created when none is set, so a rerun does
                        // not add a second "Consumidor Final". The Pessoa is saved immediately
                        // because VendaClientePadraoID stores its generated ID.
                        if (!painelControleObjeto.PainelControleMovimentacao.VendaClientePadraoID.HasValue)
                        {
                            var consumidorFinalObjeto = new Pessoa();
                            consumidorFinalObjeto.Codigo = "2";
                            consumidorFinalObjeto.Nome = "Consumidor Final";
                            consumidorFinalObjeto.EmpresaID = usuario.EmpresaID;
                            consumidorFinalObjeto.Cliente = true;
                            context.Pessoa.Add(consumidorFinalObjeto);
                            this.context.SaveChanges();
                            painelControleObjeto.PainelControleMovimentacao.VendaClientePadraoID =
                                consumidorFinalObjeto.ID;
                        }
                    }

                    // The default sales account is resolved in two steps. First, the wizard item
                    // with the chosen GUID is found in PlanoConta1 for Manual4Niveis, or in
                    // PlanoConta2 otherwise. Then its Codigo finds the saved company account,
                    // whose ID is stored. Nothing is set when PlanoContaTipo is Nenhum, the GUID
                    // is empty, or no saved account has that Codigo.
                    if (wizardViewModel.PlanoContaTipo != (int)Enumerador.Financeiro.PlanoContaTipoEnum.Nenhum &&
                        wizardViewModel.PainelControlePlanoContaGuid != Guid.Empty)
                    {
                        var planoContaObjeto =
                            wizardViewModel.PlanoContaTipo == (int)Enumerador.Financeiro.PlanoContaTipoEnum.Manual4Niveis
                                ? wizardViewModel.PlanoConta1.FirstOrDefault(f =>
                                    f.Guid == wizardViewModel.PainelControlePlanoContaGuid)
                                : wizardViewModel.PlanoConta2.FirstOrDefault(f =>
                                    f.Guid == wizardViewModel.PainelControlePlanoContaGuid);


                        var planoContaOrigemObjeto = context.PlanoConta.FirstOrDefault(f =>
                            f.EmpresaID == usuario.EmpresaID &&
                            f.Codigo == planoContaObjeto.Codigo);
                        if (planoContaOrigemObjeto != null)
                            painelControleObjeto.PainelControleMovimentacao.VendaPlanoContaID =
                                planoContaOrigemObjeto.ID;
                    }

                    // Sector and price-table defaults are found by the GUID the wizard sent; new
                    // rows above kept those GUIDs from their items. No match leaves the current
                    // value unchanged.
                    if (wizardViewModel.PainelControleSetorGuid != Guid.Empty)
                    {
                        var setorObjeto = context.Setor.FirstOrDefault(f =>
                            f.EmpresaID == usuario.EmpresaID &&
                            f.GUID == wizardViewModel.PainelControleSetorGuid);
                        if (setorObjeto != null)
                            painelControleObjeto.PainelControleMovimentacao.VendaSetorPadraoID = setorObjeto.ID;
                    }

                    if (wizardViewModel.PainelControleTabelaPrecoGuid != Guid.Empty)
                    {
                        var precoObjeto = context.Preco.FirstOrDefault(f =>
                            f.EmpresaID == usuario.EmpresaID &&
                            f.GUID == wizardViewModel.PainelControleTabelaPrecoGuid);
                        if (precoObjeto != null)
                            painelControleObjeto.PainelControleMovimentacao.VendaPrecoID = precoObjeto.ID;
                    }

                    // The default nature of operation is the first selected wizard item, not a
                    // separately chosen one. It is matched by GUID, so a row kept earlier because
                    // of its description but carrying another GUID leaves the default unset.
                    var naturezaOperacaoObjeto =
                        wizardViewModel.NaturezaOperacao.FirstOrDefault(f => f.Selecionado);
                    if (naturezaOperacaoObjeto != null)
                    {
                        var naturezaOperacao = context.NaturezaOperacao.FirstOrDefault(f =>
                            f.EmpresaID == usuario.EmpresaID &&
                            f.GUID == naturezaOperacaoObjeto.Guid);
                        if (naturezaOperacao != null)
                            painelControleObjeto.PainelControleMovimentacao.VendaNaturezaOperacaoID =
                                naturezaOperacao.ID;
                    }
                }

                // Builds a connection to a second database by swapping the second ';'-separated
                // part of the EntitiesContext connection string for "Database=Empresa". For
                // example, "Server=s;Database=Loja;User Id=u" becomes
                // "Server=s;Database=Empresa;User Id=u". Replace changes every occurrence of that
                // part's text, and the result relies on the database setting sitting in that
                // position.
                var connectionString =
                    ConfigurationManager.ConnectionStrings["EntitiesContext"].ConnectionString;
                var connectionStringBase = connectionString.Split(';')[1];
                connectionString = connectionString.Replace(connectionStringBase, "Database=Empresa");
                var context2 = new EntitiesContext(connectionString);

                // Tax rules are copied from the second database by GUID. A rule the company
                // already has under that GUID is skipped whole, without refreshing its operation,
                // group or formulas.
                foreach (var item in wizardViewModel.RegraTributacao.Where(w => w.Selecionado))
                {
                    var regraTributacaoExiste = context.RegraTributacao
                        .FirstOrDefault(f => f.GUID == item.Guid && f.EmpresaID == usuario.EmpresaID);
                    if (regraTributacaoExiste == null)
                    {
                        regraTributacaoExiste = new RegraTributacao();

                        //Caso a tabela de preço seja zero, pega uma tabela de preço existente da empresa.
                        if (novaTabelaPrecoID == 0)
                        {
                            // Here, unlike the earlier fallback, a missing Status 0 table is an
                            // error: the exception aborts the wizard and nothing is committed.
                            var precoObjeto = context.Preco.FirstOrDefault(f =>
                                f.EmpresaID == usuario.EmpresaID && f.Status == 0);
                            if (precoObjeto == null)
                                throw new Exception("Tabela de preço não encontrada.");
                            novaTabelaPrecoID = precoObjeto.ID;
                        }

                        // The template rule and its Operacao, GrupoTributacao and formula links
                        // are read through context2. Only plain values and GUIDs are copied, and
                        // each referenced record is matched or recreated in the company's own
                        // data.
                        var regraTributacaoOrigem = context2.RegraTributacao.FirstOrDefault(f => f.GUID == item.Guid);
                        regraTributacaoExiste.GUID = regraTributacaoOrigem.GUID;
                        regraTributacaoExiste.EmpresaID = usuario.EmpresaID;
                        regraTributacaoExiste.Nome = regraTributacaoOrigem.Nome;
                        regraTributacaoExiste.Regime = regraTributacaoOrigem.Regime;
                        regraTributacaoExiste.Tipo = regraTributacaoOrigem.Tipo;

                        // A company operation with the template's GUID is reused, including one
                        // created above from a wizard item with the same GUID. Otherwise the
                        // template operation is copied with the current price table.
                        var operacaoObjeto = context.Operacao.FirstOrDefault(f =>
                            f.GUID == regraTributacaoOrigem.Operacao.GUID && f.EmpresaID == usuario.EmpresaID);
                        if (operacaoObjeto == null)
                        {
                            operacaoObjeto = new Operacao
                            {
                                GUID = regraTributacaoOrigem.Operacao.GUID,
                                EmpresaID = usuario.EmpresaID,
                                Nome = regraTributacaoOrigem.Operacao.Nome,
                                Modelo = regraTributacaoOrigem.Operacao.Modelo,
                                Tipo = regraTributacaoOrigem.Operacao.Tipo,
                                AtualizaEstoque = regraTributacaoOrigem.Operacao.AtualizaEstoque,
                                GeraFinanceiro = regraTributacaoOrigem.Operacao.GeraFinanceiro,
                                Caixa = regraTributacaoOrigem.Operacao.Caixa,
                                DescontoTotal = regraTributacaoOrigem.Operacao.DescontoTotal,
                                EncargoTotal = regraTributacaoOrigem.Operacao.EncargoTotal,
                                FreteTotal = regraTributacaoOrigem.Operacao.FreteTotal,
                                VenderSemEstoque = regraTributacaoOrigem.Operacao.VenderSemEstoque,
                                PrecoID = novaTabelaPrecoID,
                                Acobertamento = regraTributacaoOrigem.Operacao.Acobertamento,
                                AdicionalPercentual = regraTributacaoOrigem.Operacao.AdicionalPercentual,
                                ERPVendaAtualizaEstoque = regraTributacaoOrigem.Operacao.ERPVendaAtualizaEstoque,
                                ERPVendaGeraComissao = regraTributacaoOrigem.Operacao.ERPVendaGeraComissao,
                                ERPVendaGeraFinanceiro = regraTributacaoOrigem.Operacao.ERPVendaGeraFinanceiro,
                                NaoInformarPagamento = regraTributacaoOrigem.Operacao.NaoInformarPagamento,
                                Ativo = regraTributacaoOrigem.Operacao.Ativo,
                                AtualizarPrecoVenda = regraTributacaoOrigem.Operacao.AtualizarPrecoVenda,
                                ERPCompraAtualizaEstoque = regraTributacaoOrigem.Operacao.ERPCompraAtualizaEstoque,
                                Mensagem = regraTributacaoOrigem.Operacao.Mensagem
                            };
                            context.Operacao.Add(operacaoObjeto);
                        }

                        // Saving gives a newly copied operation its ID before the rule stores it.
                        // The same save-then-read-ID pattern repeats for the tax group, tribute
                        // and formula below.
                        this.context.SaveChanges();
                        regraTributacaoExiste.OperacaoID = operacaoObjeto.ID;

                        var grupoTributacao = context.GrupoTributacao
                            .FirstOrDefault(f => f.GUID == regraTributacaoOrigem.GrupoTributacao.GUID && f.EmpresaID == usuario.EmpresaID);
                        if (grupoTributacao == null)
                        {
                            grupoTributacao = new GrupoTributacao
                            {
                                GUID = regraTributacaoOrigem.GrupoTributacao.GUID,
                                EmpresaID = usuario.EmpresaID,
                                Nome = regraTributacaoOrigem.GrupoTributacao.Nome,
                                Status = regraTributacaoOrigem.GrupoTributacao.Status
                            };
                            context.GrupoTributacao.Add(grupoTributacao);
                        }

                        this.context.SaveChanges();
                        regraTributacaoExiste.GrupoTributacaoID = grupoTributacao.ID;

                        foreach (var regraTributacaoFormula in regraTributacaoOrigem.RegraTributacaoFormulaTributo
                            .ToList())
                        {
                            // Formula links are checked by GUID under this rule's ID. The
                            // referenced FormulaTributo is then matched by GUID within the company
                            // and only copied when missing.
                            var regraTributacaoFormulaTributoExiste = context.RegraTributacaoFormulaTributo
                                .FirstOrDefault(f => f.GUID == regraTributacaoFormula.GUID && f.RegraTributacaoID == regraTributacaoExiste.ID);
                            if (regraTributacaoFormulaTributoExiste == null)
                            {
                                var formulaTributo = context.FormulaTributo
                                    .FirstOrDefault(f => f.GUID == regraTributacaoFormula.FormulaTributo.GUID && f.EmpresaID == usuario.EmpresaID);
                                if (formulaTributo == null)
                                {
                                    formulaTributo = new FormulaTributo
                                    {
                                        GUID = regraTributacaoFormula.FormulaTributo.GUID,
                                        EmpresaID = usuario.EmpresaID,
                                        Nome = regraTributacaoFormula.FormulaTributo.Nome,
                                        EstabelecimentoID = usuario.EstabelecimentoID
                                    };

                                    // The tribute is matched by GUID within the company and copied
                                    // if absent. It is saved first because the formula stores its
                                    // generated ID.
                                    var tributoObjeto = context.Tributo.FirstOrDefault(f =>
                                        f.GUID == regraTributacaoFormula.FormulaTributo.Tributo.GUID &&
                                        f.EmpresaID == usuario.EmpresaID);
                                    if (tributoObjeto == null)
                                    {
                                        tributoObjeto = new Tributo
                                        {
                                            GUID = regraTributacaoFormula.FormulaTributo.Tributo.GUID,
                                            EmpresaID = usuario.EmpresaID,
                                            Nome = regraTributacaoFormula.FormulaTributo.Tributo.Nome,
                                            Tipo = regraTributacaoFormula.FormulaTributo.Tributo.Tipo,
                                            Especie = regraTributacaoFormula.FormulaTributo.Tributo.Especie,
                                            Competencia = regraTributacaoFormula.FormulaTributo.Tributo.Competencia,
                                            Status = regraTributacaoFormula.FormulaTributo.Tributo.Status
                                        };
                                        context.Tributo.Add(tributoObjeto);
                                    }
                                    this.context.SaveChanges();
                                    formulaTributo.TributoID = tributoObjeto.ID;
                                    formulaTributo.Regime = regraTributacaoFormula.FormulaTributo.Regime;
                                    formulaTributo.Modalidade = regraTributacaoFormula.FormulaTributo.Modalidade;
                                    formulaTributo.SituacaoTributariaID = regraTributacaoFormula.FormulaTributo.SituacaoTributariaID;
                                    formulaTributo.Origem = regraTributacaoFormula.FormulaTributo.Origem;
                                    formulaTributo.Aliquota = regraTributacaoFormula.FormulaTributo.Aliquota;
                                    formulaTributo.ReducaoBase = regraTributacaoFormula.FormulaTributo.ReducaoBase;
                                    formulaTributo.STModalidade = regraTributacaoFormula.FormulaTributo.STModalidade;
                                    formulaTributo.STTipo = regraTributacaoFormula.FormulaTributo.STTipo;
                                    formulaTributo.STSomarIPIBase = regraTributacaoFormula.FormulaTributo.STSomarIPIBase;
                                    formulaTributo.STMVA = regraTributacaoFormula.FormulaTributo.STMVA;
                                    formulaTributo.STReducaoBase = regraTributacaoFormula.FormulaTributo.STReducaoBase;
                                    formulaTributo.STAliquota = regraTributacaoFormula.FormulaTributo.STAliquota;
                                    formulaTributo.Tipo = regraTributacaoFormula.FormulaTributo.Tipo;
                                    formulaTributo.Status = regraTributacaoFormula.FormulaTributo.Status;
                                    formulaTributo.MotivoDesoneracaoICMS = regraTributacaoFormula.FormulaTributo.MotivoDesoneracaoICMS;

                                    // Each CFOP link is resolved to a CFOP row by Codigo alone,
                                    // with no company filter. A code absent from that table leaves
                                    // cfopObjeto null, and reading its ID then throws, aborting
                                    // the wizard.
                                    foreach (var _formulaTributoCFOP in regraTributacaoFormula.FormulaTributo.FormulaTributoCFOP.ToList())
                                    {
                                        var formulaTributoCFOP = new FormulaTributoCFOP
                                        {
                                            GUID = _formulaTributoCFOP.GUID
                                        };
                                        var cfopObjeto =
                                            context.CFOP.FirstOrDefault(f => f.Codigo == _formulaTributoCFOP.CFOP.Codigo);
                                        formulaTributoCFOP.CFOPID = cfopObjeto.ID;
                                        formulaTributoCFOP.Principal = _formulaTributoCFOP.Principal;
                                        // CFOP rows are added to the formula's collection. This
                                        // SaveChanges writes them together with the formula.
                                        formulaTributo.FormulaTributoCFOP.Add(formulaTributoCFOP);
                                    }

                                    context.FormulaTributo.Add(formulaTributo);
                                    // Saving here inserts the formula with its CFOP rows, so its
                                    // ID can go into the link row built next.
                                    this.context.SaveChanges();
                                }

                                // The link row is added to the new rule's collection and is
                                // inserted together with the rule.
                                regraTributacaoFormulaTributoExiste = new RegraTributacaoFormulaTributo()
                                {
                                    GUID = regraTributacaoFormula.GUID,
                                    FormulaTributoID = formulaTributo.ID
                                };
                                regraTributacaoExiste.RegraTributacaoFormulaTributo
                                    .Add(regraTributacaoFormulaTributoExiste);
                            }
                        }
                        // The rule is added only now, after its operation, group and formulas
                        // exist. The final SaveChanges writes it together with its links.
                        context.RegraTributacao.Add(regraTributacaoExiste);
                    }
                }

                // Writes whatever is still pending; Commit then makes every write of this method
                // permanent at once.
                this.context.SaveChanges();
                transacao.Commit();
            }
            catch (Exception ex)
            {
                // Any failure, including one from an intermediate save, is replaced by a new
                // Exception whose message Infra.Resource.InnerException.Exception builds from ex.
                // The original exception is not attached as InnerException, and the transaction is
                // left uncommitted.
                throw new Exception(Infra.Resource.InnerException.Exception(ex, false));
            }
            finally
            {
                // Runs on both paths; when Commit was not reached, disposing the transaction
                // discards all writes made inside it.
                transacao.Dispose();
            }
        }
    }
}
