/*
 * Validates a company with its partners and establishments, then saves it inside one database
 * transaction opened on the shared context. Checks that apply to every save run first: partner
 * percentages, active history entries, production-tracking passwords, default establishment codes
 * and the license limit. A record with ID 0 goes to Novo. An existing record is reloaded, compared
 * with the incoming graph to build an audit JSON, and merged into the tracked entity, with each
 * child collection synchronized by ID. On that edit path SaveChanges runs, one edit audit record
 * is stored if anything differed, and the transaction is committed; any exception is rethrown with
 * a rewritten message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Models.Seguranca;

namespace Repository.dbo
{

    public partial class EmpresaRepository : GenericRepository<Models.dbo.Empresa>
    {
        /// <summary>
        /// Saves the incoming company graph and reports every rule violation by throwing Exception
        /// with a Portuguese message. The incoming empresa is changed along the way: blank
        /// establishment codes are filled, CNPJBase may be set, CPF or CNPJ on download
        /// authorizations is blanked for new records, and the *Nome display fields of partners and
        /// establishments are filled for the audit. usuario supplies EmpresaID for the license
        /// lookup and is passed on to Novo, SaveChanges and the audit record.
        /// </summary>
        public void Salvar(Models.dbo.Empresa empresa, Usuario usuario)
        {
            // Everything done through context, including the repositories built on it further
            // down, runs under this transaction, so a throw anywhere before Commit leaves the work
            // uncommitted.
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    // Partner rules are checked only when at least one partner is present; a
                    // company with no partners skips both the percentage and the person checks.
                    if (empresa.EmpresaSocio.Any())
                    {
                        // The percentages must add up to exactly 100 with no tolerance: 60 + 40
                        // passes, while 60 + 30 gives 90 and throws with that total formatted by
                        // the "N" numeric format of the current culture. Three partners of 33.33
                        // each sum to 99.99 and are also rejected.
                        var valor = empresa.EmpresaSocio.Sum(x => x.Percentual);

                        if (valor != 100)
                            throw new Exception("Percentual dos sócios diferente de 100%, você está querendo utilizar :" + valor.ToString("N"));

                        // A partner whose PessoaID is 0 has no person chosen, and the whole save
                        // is refused until every partner points to one.
                        if (empresa.EmpresaSocio.Any(x => x.PessoaID == 0))
                        {
                            throw new Exception("Campo Colaborador Obrigatório");
                        }
                    }

                    // 1-based position counter for the establishment loop below, used only to fill
                    // blank codes.
                    int iCount = 1;

                    // Runs for both new and existing companies, before the license check, so these
                    // rules hold on either path.
                    foreach (var item in empresa.Estabelecimento)
                    {
                        if (item.EstabelecimentoHistorico.Any())
                        {
                            // Only entries whose Conclusao is null count as active, and exactly
                            // one is required. For example [open, closed] passes, while [open,
                            // open] and [closed] both throw. An establishment with no history
                            // entries at all is not checked.
                            var iCountAtivos = item.EstabelecimentoHistorico.Count(x => x.Conclusao == null);

                            if (iCountAtivos > 1 || iCountAtivos == 0)
                                throw new Exception("Obrigatório no mínimo um Histórico Ativo , estabelecimento: " + item.Nome);
                        }

                        // A blank code is replaced by the establishment's position in the incoming
                        // list: with three establishments where only the second has an empty
                        // Codigo, that one receives "2".
                        if (string.IsNullOrEmpty(item.Codigo))
                            item.Codigo = iCount.ToString();

                        // The counter advances for every establishment, including those that keep
                        // their own code, so a generated code always equals the list position.
                        iCount++;
                        // The password is demanded only while production tracking is switched on;
                        // the edit path later encodes it, or stores an empty string when tracking
                        // is off.
                        if (item.AcompanharProducao)
                        {
                            if (string.IsNullOrEmpty(item.AcompanharProducaoSenha))
                                throw new Exception("Digite a senha do acomapanhamento de produção!");
                        }
                    }


                    // A multi-company record with no base CNPJ gets the "(NENHUM)" placeholder on
                    // the incoming object. The edit path later writes "-" to the tracked entity
                    // instead, so the placeholder reaches only Novo and the audit comparison of
                    // the company root.
                    if (empresa.MultiEmpresa && string.IsNullOrEmpty(empresa.CNPJBase))
                        empresa.CNPJBase = "(NENHUM)";

                    // The license lookup shares the same context and therefore the open
                    // transaction.
                    var licencaRepository = new Gerencia.LicencaRepository(context);

                    // The allowance is read for usuario.EmpresaID, the user's company, not for
                    // empresa.ID.
                    var qt_estabelecimentos_permitido = licencaRepository.GetEstabelecimentoQtde(usuario.EmpresaID);

                    // A value of 0 or less means no limit is enforced. With an allowance of 2 and
                    // three establishments in the incoming list, including unsaved ones with ID 0,
                    // the save throws "Sua licença só permite 2 estabelecimento(s)".
                    if (qt_estabelecimentos_permitido > 0)
                    {
                        if (empresa.Estabelecimento.Count > qt_estabelecimentos_permitido)
                        {
                            throw new Exception(string.Format("Sua licença só permite {0} estabelecimento(s)", qt_estabelecimentos_permitido));
                        }
                    }


                    // ID 0 marks a company that is not yet stored; any other value takes the
                    // merge-and-audit path below.
                    if (empresa.ID == 0)
                    {
                        // On the new path each establishment is prepared and checked here, since
                        // the contact check in the edit loop further down does not run for new
                        // companies.
                        foreach (var item in empresa.Estabelecimento)
                        {
                            // Each authorization keeps only the document field that matches its
                            // Tipo, the same rule the edit path applies when copying
                            // authorizations.
                            foreach (var item2 in item.EstabelecimentoAutorizacaoDownload)
                            {
                                // Tipo 1 keeps the CNPJ and blanks the CPF; every other Tipo keeps
                                // the CPF and blanks the CNPJ.
                                if (item2.Tipo == 1)
                                    item2.CPF = "";
                                else
                                    item2.CNPJ = "";
                            }

                            // The loop moves on only when the establishment has a contact marked
                            // Principal. An empty contact list, or contacts with none marked
                            // principal, fall through to the throw below.
                            if (item.EstabelecimentoContato.Any())
                                if (item.EstabelecimentoContato.Any(x => x.Principal))
                                    continue;

                            throw new Exception("Obrigatório no mínimo um contato, sendo o mesmo como principal, estabelecimento: " + item.Nome);
                        }

                        // The prepared graph is handed to Novo. On this path the method itself
                        // calls neither SaveChanges nor the audit code; it only commits the
                        // transaction afterwards.
                        Novo(empresa, usuario);
                    }
                    else
                    {
                        // The audit repository is built on the same context and supplies both the
                        // comparison helpers and the final audit record.
                        var auditoriaRepository = new Seguranca.AuditoriaRepository(context);
                        // Collects the text fragments returned by every comparison below; they are
                        // joined into one JSON array only after SaveChanges succeeds.
                        StringBuilder json = new StringBuilder();

                        // The stored company that will receive the incoming values; the code below
                        // reads its partner and establishment collections and each establishment's
                        // child collections.
                        var itemOld = ObterPorIdIncludes(empresa.ID);

                        // One person repository is reused for every partner name lookup in this
                        // region.
                        PessoaRepository pessoaRepository = new PessoaRepository(context);

                        #region Empresa Sócio

                        // These two counters are reused later for every establishment child
                        // collection. Each region overwrites them before use.
                        var qtd_antes = itemOld.EmpresaSocio.Count();
                        var qtd_depois = empresa.EmpresaSocio.Count();

                        // Three cases by count. Old 2, new 3: indices 0 and 1 are compared and
                        // index 2 is logged as added. Old 3, new 1: index 0 is compared and
                        // indices 1 and 2 are logged as removed. Equal counts: every index is
                        // compared.
                        if (qtd_antes < qtd_depois)
                        {
                            // Records are paired by position through ElementAt, not by ID, so
                            // reordering partners shows up as field changes on the paired records
                            // rather than as additions and removals.
                            for (ushort i = 0; i < qtd_antes; i++)
                            {
                                var itemAntes = itemOld.EmpresaSocio.ElementAt(i);
                                var itemDepois = empresa.EmpresaSocio.ElementAt(i);

                                // Both sides receive the person's ApelidoOuNome in PessoaNome
                                // before comparison; when the person is not found, the name field
                                // is left as it was.
                                var pessoa = pessoaRepository.ObterPorId(itemAntes.PessoaID);

                                if (pessoa != null)
                                    itemAntes.PessoaNome = pessoa.ApelidoOuNome;

                                pessoa = pessoaRepository.ObterPorId(itemDepois.PessoaID);

                                if (pessoa != null)
                                    itemDepois.PessoaNome = pessoa.ApelidoOuNome;

                                json.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(itemAntes, itemDepois));
                            }

                            // Indices beyond the old count exist only in the incoming list and are
                            // logged as additions.
                            for (var i = qtd_antes; i < qtd_depois; i++)
                            {
                                var item = empresa.EmpresaSocio.ElementAt(i);
                                var pessoa = pessoaRepository.ObterPorId(item.PessoaID);

                                if (pessoa != null)
                                    item.PessoaNome = pessoa.ApelidoOuNome;

                                // Added entries pass "Adicionado" with true, while removed ones
                                // further down pass "Removido" with false.
                                json.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(item, "Adicionado", true));
                            }
                        }
                        else if (qtd_antes > qtd_depois)
                        {
                            // Shrinking case: only the first qtd_depois positions have a partner
                            // on both sides to compare.
                            for (ushort i = 0; i < qtd_depois; i++)
                            {
                                var itemAntes = itemOld.EmpresaSocio.ElementAt(i);
                                var itemDepois = empresa.EmpresaSocio.ElementAt(i);

                                var pessoa = pessoaRepository.ObterPorId(itemAntes.PessoaID);

                                if (pessoa != null)
                                    itemAntes.PessoaNome = pessoa.ApelidoOuNome;

                                pessoa = pessoaRepository.ObterPorId(itemDepois.PessoaID);

                                if (pessoa != null)
                                    itemDepois.PessoaNome = pessoa.ApelidoOuNome;

                                json.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(itemAntes, itemDepois));
                            }
                            // The surplus positions exist only in the stored list, so those
                            // records are read from itemOld and logged as removed.
                            for (var i = qtd_depois; i < qtd_antes; i++)
                            {
                                var item = itemOld.EmpresaSocio.ElementAt(i);
                                var pessoa = pessoaRepository.ObterPorId(item.PessoaID);

                                if (pessoa != null)
                                    item.PessoaNome = pessoa.ApelidoOuNome;

                                json.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(item, "Removido", false));
                            }
                        }
                        else
                        {
                            // Equal counts: every position is compared and nothing is logged as
                            // added or removed, even if IDs differ.
                            for (ushort i = 0; i < qtd_depois; i++)
                            {
                                var itemAntes = itemOld.EmpresaSocio.ElementAt(i);
                                var itemDepois = empresa.EmpresaSocio.ElementAt(i);

                                var pessoa = pessoaRepository.ObterPorId(itemAntes.PessoaID);

                                if (pessoa != null)
                                    itemAntes.PessoaNome = pessoa.ApelidoOuNome;

                                pessoa = pessoaRepository.ObterPorId(itemDepois.PessoaID);

                                if (pessoa != null)
                                    itemDepois.PessoaNome = pessoa.ApelidoOuNome;

                                json.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(itemAntes, itemDepois));
                            }
                        }

                        #endregion

                        // The company root is compared before any field is copied onto itemOld;
                        // moving this call below the assignments would make both sides equal and
                        // drop the root changes from the audit.
                        json.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(itemOld, empresa));

                        // Only these root fields are written to the tracked company; any other
                        // property on the incoming Empresa is not copied by this method.
                        itemOld.Nome = empresa.Nome;
                        // An edited company is always stored as active, whatever the incoming flag
                        // says.
                        itemOld.Ativo = true;
                        itemOld.MultiEmpresa = empresa.MultiEmpresa;
                        itemOld.RazaoSocial = empresa.RazaoSocial;
                        itemOld.Codigo = empresa.Codigo;

                        // Multi-company records store "-" as base CNPJ; single-company records
                        // take the incoming value as is.
                        if (empresa.MultiEmpresa)
                            itemOld.CNPJBase = "-";
                        else
                            itemOld.CNPJBase = empresa.CNPJBase;

                        // An empty or null logo is replaced by the default image name rather than
                        // clearing the stored one.
                        if (string.IsNullOrEmpty(empresa.Logo))
                            itemOld.Logo = "logodefault.png";
                        else
                            itemOld.Logo = empresa.Logo;

                        #region Empresa Socio

                        // Walking from the end keeps the remaining indices valid if a removal also
                        // takes the entity out of itemOld.EmpresaSocio.
                        for (var i = itemOld.EmpresaSocio.Count - 1; i >= 0; i--)
                        {
                            // All returns true when no incoming partner carries this ID, including
                            // when the incoming list is empty, in which case every stored partner
                            // is removed. A removal blocked by a contract link surfaces through
                            // the catch below.
                            if (empresa.EmpresaSocio.All(x => x.ID != itemOld.EmpresaSocio.ElementAt(i).ID))
                                context.EmpresaSocio.Remove(itemOld.EmpresaSocio.ElementAt(i));
                        }

                        // Upsert by ID: ID 0 creates a new partner, any other ID updates the
                        // stored one with the same ID.
                        foreach (var item in empresa.EmpresaSocio)
                        {
                            // An incoming ID that matches no stored partner of this company yields
                            // null, and that entry is skipped without error.
                            var empresaSocio = item.ID == 0 ? new Models.dbo.EmpresaSocio() : itemOld.EmpresaSocio.FirstOrDefault(x => x.ID == item.ID);

                            if (empresaSocio != null)
                            {
                                // Only person and percentage are copied; new partners are attached
                                // to the tracked company just below so SaveChanges inserts them.
                                empresaSocio.EmpresaID = itemOld.ID;
                                empresaSocio.PessoaID = item.PessoaID;
                                empresaSocio.Percentual = item.Percentual;

                                if (item.ID == 0)
                                    itemOld.EmpresaSocio.Add(empresaSocio);
                            }
                        }

                        #endregion

                        #region Estabelecimento

                        // Stored establishments absent from the incoming list are deleted, walking
                        // from the end for the same index reason as the partners.
                        for (var i = itemOld.Estabelecimento.Count - 1; i >= 0; i--)
                        {
                            if (empresa.Estabelecimento.All(x => x.ID != itemOld.Estabelecimento.ElementAt(i).ID))
                            {
                                var estabelecimentoExcluir = itemOld.Estabelecimento.ElementAt(i);

                                // An establishment that already has audit rows for this company
                                // cannot be deleted; the throw aborts the whole save and nothing
                                // is committed.
                                if (context.Auditoria.Any(x => x.EstabelecimentoID == estabelecimentoExcluir.ID && x.EmpresaID == estabelecimentoExcluir.EmpresaID))
                                    throw new Exception(string.Format("Existe auditoria para o estabelecimento {0} por isso não é permitido excluir", estabelecimentoExcluir.Nome));

                                context.Estabelecimento.Remove(estabelecimentoExcluir);
                            }
                        }

                        // Each incoming establishment is validated, enriched with display names
                        // for the audit, compared, and then merged into a new or stored entity.
                        foreach (var item in empresa.Estabelecimento)
                        {
                            // Same contact rule as the new-company path: at least one contact, and
                            // at least one of them marked Principal.
                            if (item.EstabelecimentoContato.Count == 0 || !item.EstabelecimentoContato.Any(x => x.Principal))
                                throw new Exception("Obrigatório no mínimo um contato, sendo o mesmo como principal, estabelecimento: " + item.Nome);

                            // ID 0 gets a freshly constructed entity, so the comparison below runs
                            // against its default values; an ID not found among the stored
                            // establishments yields null and the entry is skipped.
                            var estabelecimento = item.ID == 0 ? new Models.dbo.Estabelecimento() : itemOld.Estabelecimento.FirstOrDefault(x => x.ID == item.ID);

                            if (estabelecimento != null)
                            {
                                // Holding names are looked up only when the link changed, so the
                                // audit can show both the old and new names.
                                if (estabelecimento.HoldingID != item.HoldingID)
                                {
                                    var holdingRepository = new Repository.dbo.HoldingRepository(context);
                                    var holding = holdingRepository.ObterPorId(estabelecimento.HoldingID);
                                    if (holding != null)
                                        estabelecimento.HoldingNome = holding.Nome;

                                    // The new name is written onto the incoming object, which is
                                    // the right-hand side of the comparison.
                                    holding = holdingRepository.ObterPorId(item.HoldingID);
                                    if (holding != null)
                                        item.HoldingNome = holding.Nome;
                                }

                                // Municipality names follow the same rule: looked up only when the
                                // ID differs.
                                if (estabelecimento.MunicipioID != item.MunicipioID)
                                {
                                    var municipioRepository = new Repository.dbo.MunicipioRepository(context);
                                    var municipio = municipioRepository.ObterPorId(estabelecimento.MunicipioID);
                                    if (municipio != null)
                                        estabelecimento.MunicipioNome = municipio.Nome;

                                    municipio = municipioRepository.ObterPorId(item.MunicipioID);
                                    if (municipio != null)
                                        item.MunicipioNome = municipio.Nome;
                                }

                                // Unlike holding and municipality, the five price-list links are
                                // resolved on both sides every time, whether or not they changed,
                                // giving ten lookups per establishment.
                                var precoRepository = new Movimentacao.PrecoRepository(context);

                                var preco = precoRepository.ObterPorId(estabelecimento.PrecoID);
                                if (preco != null)
                                    estabelecimento.PrecoNome = preco.Nome;

                                preco = precoRepository.ObterPorId(item.PrecoID);
                                if (preco != null)
                                    item.PrecoNome = preco.Nome;

                                preco = precoRepository.ObterPorId(estabelecimento.EncomendaPrecoID);
                                if (preco != null)
                                    estabelecimento.EncomendaPrecoNome = preco.Nome;

                                preco = precoRepository.ObterPorId(item.EncomendaPrecoID);
                                if (preco != null)
                                    item.EncomendaPrecoNome = preco.Nome;

                                preco = precoRepository.ObterPorId(estabelecimento.MesaPrecoID);
                                if (preco != null)
                                    estabelecimento.MesaPrecoNome = preco.Nome;

                                preco = precoRepository.ObterPorId(item.MesaPrecoID);
                                if (preco != null)
                                    item.MesaPrecoNome = preco.Nome;

                                preco = precoRepository.ObterPorId(estabelecimento.ComandaPrecoID);
                                if (preco != null)
                                    estabelecimento.ComandaPrecoNome = preco.Nome;

                                preco = precoRepository.ObterPorId(item.ComandaPrecoID);
                                if (preco != null)
                                    item.ComandaPrecoNome = preco.Nome;

                                preco = precoRepository.ObterPorId(estabelecimento.TransferenciaEstoquePrecoID);
                                if (preco != null)
                                    estabelecimento.TransferenciaEstoquePrecoNome = preco.Nome;

                                preco = precoRepository.ObterPorId(item.TransferenciaEstoquePrecoID);
                                if (preco != null)
                                    item.TransferenciaEstoquePrecoNome = preco.Nome;

                                // The marketplace name is resolved only when the linked
                                // marketplace changed.
                                if (estabelecimento.MarketPlaceIntegrarEntregaAposIntegracaoID != item.MarketPlaceIntegrarEntregaAposIntegracaoID)
                                {
                                    var marketPlace = new Repository.Movimentacao.MarketPlaceRepository(context);
                                    var marketPlace1 = marketPlace.ObterPorId(estabelecimento.MarketPlaceIntegrarEntregaAposIntegracaoID);
                                    if (marketPlace1 != null)
                                        estabelecimento.MarketPlaceIntegrarEntregaAposIntegracaoNome = marketPlace1.Nome;

                                    marketPlace1 = marketPlace.ObterPorId(item.MarketPlaceIntegrarEntregaAposIntegracaoID);
                                    if (marketPlace1 != null)
                                        item.MarketPlaceIntegrarEntregaAposIntegracaoNome = marketPlace1.Nome;
                                }

                                // The state name is resolved on both sides every time, using
                                // WebServiceUF as the key.
                                var ufRepository = new Repository.dbo.UFRepository(context);
                                var uf = ufRepository.ObterPorId(estabelecimento.WebServiceUF);
                                if (uf != null)
                                    estabelecimento.WebServiceUFNome = uf.Nome;

                                uf = ufRepository.ObterPorId(item.WebServiceUF);
                                if (uf != null)
                                    item.WebServiceUFNome = uf.Nome;


                                // Must run before the field copy further down, which makes the
                                // stored entity equal to the incoming one.
                                json.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(estabelecimento, item));

                                #region Historico

                                // History entries are audited with the same positional three-case
                                // pattern as the partners, but without any name lookups.
                                qtd_antes = estabelecimento.EstabelecimentoHistorico.Count();
                                qtd_depois = item.EstabelecimentoHistorico.Count();

                                if (qtd_antes < qtd_depois)
                                {
                                    for (ushort i = 0; i < qtd_antes; i++)
                                    {
                                        var itemAntes = estabelecimento.EstabelecimentoHistorico.ElementAt(i);
                                        var itemDepois = item.EstabelecimentoHistorico.ElementAt(i);
                                        json.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(itemAntes, itemDepois));
                                    }

                                    // Entries past the stored count exist only in the incoming
                                    // list and are logged as additions.
                                    for (var i = qtd_antes; i < qtd_depois; i++)
                                    {
                                        var itemDepois = item.EstabelecimentoHistorico.ElementAt(i);
                                        json.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(itemDepois, "Adicionado", true));
                                    }
                                }
                                else if (qtd_antes > qtd_depois)
                                {
                                    for (ushort i = 0; i < qtd_depois; i++)
                                    {
                                        var itemAntes = estabelecimento.EstabelecimentoHistorico.ElementAt(i);
                                        var itemDepois = item.EstabelecimentoHistorico.ElementAt(i);
                                        json.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(itemAntes, itemDepois));
                                    }
                                    // Entries past the incoming count are read from the stored
                                    // establishment and logged as removals.
                                    for (var i = qtd_depois; i < qtd_antes; i++)
                                    {
                                        var itemAntes = estabelecimento.EstabelecimentoHistorico.ElementAt(i);
                                        json.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(itemAntes, "Removido", false));
                                    }
                                }
                                else
                                {
                                    for (ushort i = 0; i < qtd_antes; i++)
                                    {
                                        var itemAntes = estabelecimento.EstabelecimentoHistorico.ElementAt(i);
                                        var itemDepois = item.EstabelecimentoHistorico.ElementAt(i);
                                        json.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(itemAntes, itemDepois));
                                    }
                                }

                                #endregion

                                #region Contato

                                // Contacts follow the same positional audit pattern; the counters
                                // are overwritten here for this collection.
                                qtd_antes = estabelecimento.EstabelecimentoContato.Count();
                                qtd_depois = item.EstabelecimentoContato.Count();

                                if (qtd_antes < qtd_depois)
                                {
                                    for (ushort i = 0; i < qtd_antes; i++)
                                    {
                                        var itemAntes = estabelecimento.EstabelecimentoContato.ElementAt(i);
                                        var itemDepois = item.EstabelecimentoContato.ElementAt(i);
                                        json.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(itemAntes, itemDepois));
                                    }

                                    for (var i = qtd_antes; i < qtd_depois; i++)
                                    {
                                        var itemDepois = item.EstabelecimentoContato.ElementAt(i);
                                        json.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(itemDepois, "Adicionado", true));
                                    }
                                }
                                else if (qtd_antes > qtd_depois)
                                {
                                    for (ushort i = 0; i < qtd_depois; i++)
                                    {
                                        var itemAntes = estabelecimento.EstabelecimentoContato.ElementAt(i);
                                        var itemDepois = item.EstabelecimentoContato.ElementAt(i);
                                        json.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(itemAntes, itemDepois));
                                    }
                                    for (var i = qtd_depois; i < qtd_antes; i++)
                                    {
                                        var itemAntes = estabelecimento.EstabelecimentoContato.ElementAt(i);
                                        json.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(itemAntes, "Removido", false));
                                    }
                                }
                                else
                                {
                                    for (ushort i = 0; i < qtd_antes; i++)
                                    {
                                        var itemAntes = estabelecimento.EstabelecimentoContato.ElementAt(i);
                                        var itemDepois = item.EstabelecimentoContato.ElementAt(i);
                                        json.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(itemAntes, itemDepois));
                                    }
                                }

                                #endregion

                                #region Email

                                // Email entries are audited positionally in the same three cases.
                                qtd_antes = estabelecimento.EstabelecimentoEmail.Count();
                                qtd_depois = item.EstabelecimentoEmail.Count();

                                if (qtd_antes < qtd_depois)
                                {
                                    for (ushort i = 0; i < qtd_antes; i++)
                                    {
                                        var itemAntes = estabelecimento.EstabelecimentoEmail.ElementAt(i);
                                        var itemDepois = item.EstabelecimentoEmail.ElementAt(i);
                                        json.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(itemAntes, itemDepois));
                                    }

                                    for (var i = qtd_antes; i < qtd_depois; i++)
                                    {
                                        var itemDepois = item.EstabelecimentoEmail.ElementAt(i);
                                        json.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(itemDepois, "Adicionado", true));
                                    }
                                }
                                else if (qtd_antes > qtd_depois)
                                {
                                    for (ushort i = 0; i < qtd_depois; i++)
                                    {
                                        var itemAntes = estabelecimento.EstabelecimentoEmail.ElementAt(i);
                                        var itemDepois = item.EstabelecimentoEmail.ElementAt(i);
                                        json.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(itemAntes, itemDepois));
                                    }
                                    for (var i = qtd_depois; i < qtd_antes; i++)
                                    {
                                        var itemAntes = estabelecimento.EstabelecimentoEmail.ElementAt(i);
                                        json.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(itemAntes, "Removido", false));
                                    }
                                }
                                else
                                {
                                    for (ushort i = 0; i < qtd_antes; i++)
                                    {
                                        var itemAntes = estabelecimento.EstabelecimentoEmail.ElementAt(i);
                                        var itemDepois = item.EstabelecimentoEmail.ElementAt(i);
                                        json.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(itemAntes, itemDepois));
                                    }
                                }

                                #endregion

                                #region Certificado

                                // Certificates are audited positionally in the same way, before
                                // any certificate is added or removed below.
                                qtd_antes = estabelecimento.EstabelecimentoCertificado.Count();
                                qtd_depois = item.EstabelecimentoCertificado.Count();

                                if (qtd_antes < qtd_depois)
                                {
                                    for (ushort i = 0; i < qtd_antes; i++)
                                    {
                                        var itemAntes = estabelecimento.EstabelecimentoCertificado.ElementAt(i);
                                        var itemDepois = item.EstabelecimentoCertificado.ElementAt(i);
                                        json.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(itemAntes, itemDepois));
                                    }

                                    for (var i = qtd_antes; i < qtd_depois; i++)
                                    {
                                        var itemDepois = item.EstabelecimentoCertificado.ElementAt(i);
                                        json.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(itemDepois, "Adicionado", true));
                                    }
                                }
                                else if (qtd_antes > qtd_depois)
                                {
                                    for (ushort i = 0; i < qtd_depois; i++)
                                    {
                                        var itemAntes = estabelecimento.EstabelecimentoCertificado.ElementAt(i);
                                        var itemDepois = item.EstabelecimentoCertificado.ElementAt(i);
                                        json.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(itemAntes, itemDepois));
                                    }
                                    for (var i = qtd_depois; i < qtd_antes; i++)
                                    {
                                        var itemAntes = estabelecimento.EstabelecimentoCertificado.ElementAt(i);
                                        json.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(itemAntes, "Removido", false));
                                    }
                                }
                                else
                                {
                                    for (ushort i = 0; i < qtd_antes; i++)
                                    {
                                        var itemAntes = estabelecimento.EstabelecimentoCertificado.ElementAt(i);
                                        var itemDepois = item.EstabelecimentoCertificado.ElementAt(i);
                                        json.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(itemAntes, itemDepois));
                                    }
                                }

                                #endregion

                                #region EstabelecimentoConfiguracao

                                // Invoice series configurations are audited positionally in the
                                // same three cases.
                                qtd_antes = estabelecimento.EstabelecimentoConfiguracao.Count();
                                qtd_depois = item.EstabelecimentoConfiguracao.Count();

                                if (qtd_antes < qtd_depois)
                                {
                                    for (ushort i = 0; i < qtd_antes; i++)
                                    {
                                        var itemAntes = estabelecimento.EstabelecimentoConfiguracao.ElementAt(i);
                                        var itemDepois = item.EstabelecimentoConfiguracao.ElementAt(i);
                                        json.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(itemAntes, itemDepois));
                                    }

                                    for (var i = qtd_antes; i < qtd_depois; i++)
                                    {
                                        var itemDepois = item.EstabelecimentoConfiguracao.ElementAt(i);
                                        json.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(itemDepois, "Adicionado", true));
                                    }
                                }
                                else if (qtd_antes > qtd_depois)
                                {
                                    for (ushort i = 0; i < qtd_depois; i++)
                                    {
                                        var itemAntes = estabelecimento.EstabelecimentoConfiguracao.ElementAt(i);
                                        var itemDepois = item.EstabelecimentoConfiguracao.ElementAt(i);
                                        json.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(itemAntes, itemDepois));
                                    }
                                    for (var i = qtd_depois; i < qtd_antes; i++)
                                    {
                                        var itemAntes = estabelecimento.EstabelecimentoConfiguracao.ElementAt(i);
                                        json.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(itemAntes, "Removido", false));
                                    }
                                }
                                else
                                {
                                    for (ushort i = 0; i < qtd_antes; i++)
                                    {
                                        var itemAntes = estabelecimento.EstabelecimentoConfiguracao.ElementAt(i);
                                        var itemDepois = item.EstabelecimentoConfiguracao.ElementAt(i);
                                        json.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(itemAntes, itemDepois));
                                    }
                                }

                                #endregion

                                #region EstabelecimentoConfiguracaoNFSeNotas

                                // Service-invoice note configurations are audited positionally in
                                // the same three cases.
                                qtd_antes = estabelecimento.EstabelecimentoConfiguracaoNFSeNotas.Count();
                                qtd_depois = item.EstabelecimentoConfiguracaoNFSeNotas.Count();

                                if (qtd_antes < qtd_depois)
                                {
                                    for (ushort i = 0; i < qtd_antes; i++)
                                    {
                                        var itemAntes = estabelecimento.EstabelecimentoConfiguracaoNFSeNotas.ElementAt(i);
                                        var itemDepois = item.EstabelecimentoConfiguracaoNFSeNotas.ElementAt(i);
                                        json.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(itemAntes, itemDepois));
                                    }

                                    for (var i = qtd_antes; i < qtd_depois; i++)
                                    {
                                        var itemDepois = item.EstabelecimentoConfiguracaoNFSeNotas.ElementAt(i);
                                        json.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(itemDepois, "Adicionado", true));
                                    }
                                }
                                else if (qtd_antes > qtd_depois)
                                {
                                    for (ushort i = 0; i < qtd_depois; i++)
                                    {
                                        var itemAntes = estabelecimento.EstabelecimentoConfiguracaoNFSeNotas.ElementAt(i);
                                        var itemDepois = item.EstabelecimentoConfiguracaoNFSeNotas.ElementAt(i);
                                        json.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(itemAntes, itemDepois));
                                    }
                                    for (var i = qtd_depois; i < qtd_antes; i++)
                                    {
                                        var itemAntes = estabelecimento.EstabelecimentoConfiguracaoNFSeNotas.ElementAt(i);
                                        json.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(itemAntes, "Removido", false));
                                    }
                                }
                                else
                                {
                                    for (ushort i = 0; i < qtd_antes; i++)
                                    {
                                        var itemAntes = estabelecimento.EstabelecimentoConfiguracaoNFSeNotas.ElementAt(i);
                                        var itemDepois = item.EstabelecimentoConfiguracaoNFSeNotas.ElementAt(i);
                                        json.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(itemAntes, itemDepois));
                                    }
                                }

                                #endregion

                                #region EstabelecimentoAutorizacaoDownload

                                // Download authorizations are audited positionally in the same
                                // three cases. On this path their CPF and CNPJ are compared as
                                // received, since the Tipo cleanup here happens only in the copy
                                // loop.
                                qtd_antes = estabelecimento.EstabelecimentoAutorizacaoDownload.Count();
                                qtd_depois = item.EstabelecimentoAutorizacaoDownload.Count();

                                if (qtd_antes < qtd_depois)
                                {
                                    for (ushort i = 0; i < qtd_antes; i++)
                                    {
                                        var itemAntes = estabelecimento.EstabelecimentoAutorizacaoDownload.ElementAt(i);
                                        var itemDepois = item.EstabelecimentoAutorizacaoDownload.ElementAt(i);
                                        json.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(itemAntes, itemDepois));
                                    }

                                    for (var i = qtd_antes; i < qtd_depois; i++)
                                    {
                                        var itemDepois = item.EstabelecimentoAutorizacaoDownload.ElementAt(i);
                                        json.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(itemDepois, "Adicionado", true));
                                    }
                                }
                                else if (qtd_antes > qtd_depois)
                                {
                                    for (ushort i = 0; i < qtd_depois; i++)
                                    {
                                        var itemAntes = estabelecimento.EstabelecimentoAutorizacaoDownload.ElementAt(i);
                                        var itemDepois = item.EstabelecimentoAutorizacaoDownload.ElementAt(i);
                                        json.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(itemAntes, itemDepois));
                                    }
                                    for (var i = qtd_depois; i < qtd_antes; i++)
                                    {
                                        var itemAntes = estabelecimento.EstabelecimentoAutorizacaoDownload.ElementAt(i);
                                        json.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(itemAntes, "Removido", false));
                                    }
                                }
                                else
                                {
                                    for (ushort i = 0; i < qtd_antes; i++)
                                    {
                                        var itemAntes = estabelecimento.EstabelecimentoAutorizacaoDownload.ElementAt(i);
                                        var itemDepois = item.EstabelecimentoAutorizacaoDownload.ElementAt(i);
                                        json.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(itemAntes, itemDepois));
                                    }
                                }

                                #endregion

                                #region EstabelecimentoConfiguracaoNFCe

                                // Consumer-invoice configurations are the last collection audited
                                // before the values are merged.
                                qtd_antes = estabelecimento.EstabelecimentoConfiguracaoNFCe.Count();
                                qtd_depois = item.EstabelecimentoConfiguracaoNFCe.Count();

                                if (qtd_antes < qtd_depois)
                                {
                                    for (ushort i = 0; i < qtd_antes; i++)
                                    {
                                        var itemAntes = estabelecimento.EstabelecimentoConfiguracaoNFCe.ElementAt(i);
                                        var itemDepois = item.EstabelecimentoConfiguracaoNFCe.ElementAt(i);
                                        json.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(itemAntes, itemDepois));
                                    }

                                    for (var i = qtd_antes; i < qtd_depois; i++)
                                    {
                                        var itemDepois = item.EstabelecimentoConfiguracaoNFCe.ElementAt(i);
                                        json.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(itemDepois, "Adicionado", true));
                                    }
                                }
                                else if (qtd_antes > qtd_depois)
                                {
                                    for (ushort i = 0; i < qtd_depois; i++)
                                    {
                                        var itemAntes = estabelecimento.EstabelecimentoConfiguracaoNFCe.ElementAt(i);
                                        var itemDepois = item.EstabelecimentoConfiguracaoNFCe.ElementAt(i);
                                        json.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(itemAntes, itemDepois));
                                    }
                                    for (var i = qtd_depois; i < qtd_antes; i++)
                                    {
                                        var itemAntes = estabelecimento.EstabelecimentoConfiguracaoNFCe.ElementAt(i);
                                        json.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(itemAntes, "Removido", false));
                                    }
                                }
                                else
                                {
                                    for (ushort i = 0; i < qtd_antes; i++)
                                    {
                                        var itemAntes = estabelecimento.EstabelecimentoConfiguracaoNFCe.ElementAt(i);
                                        var itemDepois = item.EstabelecimentoConfiguracaoNFCe.ElementAt(i);
                                        json.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(itemAntes, itemDepois));
                                    }
                                }

                                #endregion


                                // From here the stored establishment takes the incoming values;
                                // every assignment overwrites, except the email password further
                                // down.
                                estabelecimento.EmpresaID = itemOld.ID;
                                estabelecimento.Logo = item.Logo;
                                estabelecimento.Codigo = item.Codigo;
                                estabelecimento.CNPJ = item.CNPJ;
                                estabelecimento.RazaoSocial = item.RazaoSocial;
                                estabelecimento.Nome = item.Nome;
                                estabelecimento.Matriz = item.Matriz;
                                estabelecimento.IE = item.IE;
                                estabelecimento.IM = item.IM;

                                estabelecimento.NIRE = item.NIRE;
                                // These conditional forms yield the incoming value itself, so a
                                // null in the incoming object clears the stored value.
                                estabelecimento.InicioAtividade = item.InicioAtividade == null ? null : item.InicioAtividade;
                                estabelecimento.HoldingID = item.HoldingID == null ? null : item.HoldingID;
                                estabelecimento.Regime = item.Regime;
                                estabelecimento.CEP = item.CEP;
                                estabelecimento.Logradouro = item.Logradouro;
                                estabelecimento.Numero = item.Numero;
                                estabelecimento.Bairro = item.Bairro;
                                estabelecimento.Complemento = item.Complemento;
                                estabelecimento.MunicipioID = item.MunicipioID == null ? null : item.MunicipioID;
                                // Price links of 0 or null are stored as null: PrecoID 0 becomes
                                // null, while 7 stays 7. Holding, municipality and marketplace
                                // links are not normalized this way.
                                estabelecimento.PrecoID = ((item.PrecoID ?? 0) == 0 ? null : item.PrecoID);
                                estabelecimento.ComandaPrecoID = ((item.ComandaPrecoID ?? 0) == 0 ? null : item.ComandaPrecoID);
                                estabelecimento.EncomendaPrecoID = ((item.EncomendaPrecoID ?? 0) == 0 ? null : item.EncomendaPrecoID);
                                estabelecimento.MesaPrecoID = ((item.MesaPrecoID ?? 0) == 0 ? null : item.MesaPrecoID);
                                estabelecimento.TransferenciaEstoquePrecoID = ((item.TransferenciaEstoquePrecoID ?? 0) == 0 ? null : item.TransferenciaEstoquePrecoID);
                                estabelecimento.CNAE = item.CNAE;


                                estabelecimento.Prefeitura = item.Prefeitura;
                                estabelecimento.LogoPrefeitura = item.LogoPrefeitura;
                                estabelecimento.WebService = item.WebService;
                                estabelecimento.UsuarioWeb = item.UsuarioWeb;
                                // The web service password and secret phrase are copied as
                                // received, so a null in the incoming object clears the stored
                                // values.
                                estabelecimento.SenhaWeb = item.SenhaWeb == null ? null : item.SenhaWeb;
                                estabelecimento.FraseSecreta = item.FraseSecreta == null ? null : item.FraseSecreta;
                                estabelecimento.NaturezaOperacao = item.NaturezaOperacao;
                                estabelecimento.RegimeEspecial = item.RegimeEspecial;
                                estabelecimento.Exigibilidade = item.Exigibilidade;
                                estabelecimento.SituacaoTributaria = item.SituacaoTributaria;
                                estabelecimento.IncentivadorCultural = item.IncentivadorCultural;
                                estabelecimento.ChaveAcessoValidador = item.ChaveAcessoValidador;
                                estabelecimento.PedirVendedor = item.PedirVendedor == null ? null : item.PedirVendedor;
                                estabelecimento.PedirSenhaVendedor = item.PedirSenhaVendedor == null ? null : item.PedirSenhaVendedor;
                                estabelecimento.PosConferencia = item.PosConferencia == null ? null : item.PosConferencia;
                                estabelecimento.ImpressaoTipo = item.ImpressaoTipo;
                                estabelecimento.ImpressaoTempo = item.ImpressaoTempo;
                                estabelecimento.ImpressaoModalidadeBalcao = item.ImpressaoModalidadeBalcao;
                                estabelecimento.ImpressaoModalidadeComanda = item.ImpressaoModalidadeComanda;
                                estabelecimento.ImpressaoModalidadeEncomenda = item.ImpressaoModalidadeEncomenda;
                                estabelecimento.ImpressaoModalidadeMesa = item.ImpressaoModalidadeMesa;
                                estabelecimento.TEF = item.TEF;
                                estabelecimento.TEFOperadora = item.TEFOperadora;
                                estabelecimento.TEFRegistro = item.TEFRegistro;
                                estabelecimento.CobraTaxaServico = item.CobraTaxaServico;
                                estabelecimento.PermitirSangriaComValorNegativo = item.PermitirSangriaComValorNegativo;
                                estabelecimento.VendaMostrarCampoObservacao = item.VendaMostrarCampoObservacao == null ? null : item.VendaMostrarCampoObservacao;
                                estabelecimento.VendaEscolherUnidadeMedida = item.VendaEscolherUnidadeMedida == null ? null : item.VendaEscolherUnidadeMedida;
                                estabelecimento.BloquearAposConferencia = item.BloquearAposConferencia == null ? null : item.BloquearAposConferencia;
                                estabelecimento.ConferenciaEnderecoSeparado = item.ConferenciaEnderecoSeparado == null ? null : item.ConferenciaEnderecoSeparado;
                                estabelecimento.DFeCasaDecimalQde = item.DFeCasaDecimalQde;
                                estabelecimento.DFeCasaDecimalPreco = item.DFeCasaDecimalPreco;
                                estabelecimento.MarketPlaceIntegrarEntregaAposIntegracaoID = item.MarketPlaceIntegrarEntregaAposIntegracaoID == null ? null : item.MarketPlaceIntegrarEntregaAposIntegracaoID;
                                estabelecimento.AcompanharProducao = item.AcompanharProducao;
                                estabelecimento.AcompanharProducaoPor = item.AcompanharProducaoPor == null ? null : item.AcompanharProducaoPor;

                                // With tracking on, the password from the incoming object is
                                // passed to Codificar before storing. With tracking off it is
                                // stored empty. The earlier check guarantees a password whenever
                                // tracking is on, so the empty branch is reached only when
                                // tracking is off.
                                if (item.AcompanharProducao && !string.IsNullOrEmpty(item.AcompanharProducaoSenha))
                                    estabelecimento.AcompanharProducaoSenha = Infra.Security.Cryptography.Codificar(item.AcompanharProducaoSenha);
                                else
                                    estabelecimento.AcompanharProducaoSenha = "";
                                
                                estabelecimento.AcompanharProducaoImprimirMesmoComAcompanhamento = item.AcompanharProducaoImprimirMesmoComAcompanhamento;
                                estabelecimento.PosicaoCaixaVendaPorFormaPagamento = item.PosicaoCaixaVendaPorFormaPagamento;
                                estabelecimento.PosicaoCaixaVendaPorProduto = item.PosicaoCaixaVendaPorProduto;
                                estabelecimento.PosicaoCaixaVendaPorEntregador = item.PosicaoCaixaVendaPorEntregador;
                                estabelecimento.PosicaoCaixaVendaPorVendedor = item.PosicaoCaixaVendaPorVendedor;
                                estabelecimento.PosicaoCaixaVendaPorCategoria = item.PosicaoCaixaVendaPorCategoria;
                                estabelecimento.PosicaoCaixaAdiantamentoOutroCaixaDetalhe = item.PosicaoCaixaAdiantamentoOutroCaixaDetalhe;
                                // GetValueOrDefault turns a null incoming value into the type's
                                // default instead of storing null.
                                estabelecimento.PosicaoCaixaVendaDatalhadaPorFormaPagamento = item.PosicaoCaixaVendaDatalhadaPorFormaPagamento.GetValueOrDefault();
                                estabelecimento.PosicaoCaixaComissao = item.PosicaoCaixaComissao == null ? false : item.PosicaoCaixaComissao.GetValueOrDefault();
                                estabelecimento.CaixaNaoMostrarSaldoInicial = item.CaixaNaoMostrarSaldoInicial.GetValueOrDefault();
                                estabelecimento.ImpressaoMensagemRodape = item.ImpressaoMensagemRodape;
                                estabelecimento.CardapioDigital = item.CardapioDigital;
                                estabelecimento.CardapioDigitalTerceiro = item.CardapioDigitalTerceiro;
                                estabelecimento.CardapioDigitalExibirImagemDetalheProduto = item.CardapioDigitalExibirImagemDetalheProduto;
                                estabelecimento.CardapioDigitalExibirImagemProduto = item.CardapioDigitalExibirImagemProduto;
                                estabelecimento.CardapioDigitalModelo = item.CardapioDigitalModelo == null ? null : item.CardapioDigitalModelo;
                                estabelecimento.CardapioDigitalTipo = item.CardapioDigitalTipo == null ? null : item.CardapioDigitalTipo;
                                estabelecimento.PedirLocalizacaoComanda = item.PedirLocalizacaoComanda;
                                estabelecimento.PedirLocalizacaoMesa = item.PedirLocalizacaoMesa;
                                estabelecimento.ConferenciaApenasItensPrincipais = item.ConferenciaApenasItensPrincipais;
                                estabelecimento.ConferenciaNaoImprimirObservacao = item.ConferenciaNaoImprimirObservacao;
                                estabelecimento.ConferenciaUmaLinhaPorProduto = item.ConferenciaUmaLinhaPorProduto == null ? null : item.ConferenciaUmaLinhaPorProduto;
                                estabelecimento.ContaReceberNaoDeixarExcluirVinculadaVenda = item.ContaReceberNaoDeixarExcluirVinculadaVenda;
                                estabelecimento.BloquearDesconto = item.BloquearDesconto;
                                estabelecimento.BloquearDescontoPercentual = item.BloquearDescontoPercentual;
                                estabelecimento.MovimentoCalcularImpostos = item.MovimentoCalcularImpostos;
                                estabelecimento.VendaWebSelecionarSetor = item.VendaWebSelecionarSetor;
                                estabelecimento.VendaWebMostrarOperacao = item.VendaWebMostrarOperacao;
                                estabelecimento.DFEImportarVendaIncindirImposto = item.DFEImportarVendaIncindirImposto;
                                estabelecimento.ReservarEncomendaEmAberto = item.ReservarEncomendaEmAberto;
                                estabelecimento.UtilizarRegraDesconto = item.UtilizarRegraDesconto;
                                estabelecimento.MesaObrigarInformarQtdePessoas = item.MesaObrigarInformarQtdePessoas;
                                estabelecimento.MesaObrigarInformarQtdePessoasPorInformacoes = item.MesaObrigarInformarQtdePessoasPorInformacoes;
                                estabelecimento.VendaAbrirTelaCheque = item.VendaAbrirTelaCheque;
                                estabelecimento.VendaAbrirTelaCartao = item.VendaAbrirTelaCartao;
                                // Null incoming values are stored as the type's default through
                                // GetValueOrDefault.
                                estabelecimento.ColetagemLeitorCodigoBarras = item.ColetagemLeitorCodigoBarras.GetValueOrDefault();
                                estabelecimento.CompraMostrarManifesto = item.CompraMostrarManifesto;
                                estabelecimento.EmailConfigurar = item.EmailConfigurar.GetValueOrDefault();
                                estabelecimento.EmailConfigurarSMTP = item.EmailConfigurarSMTP;
                                estabelecimento.EmailConfigurarPorta = item.EmailConfigurarPorta;
                                estabelecimento.EmailConfigurarEmail = item.EmailConfigurarEmail;
                                // A blank email password leaves the stored one unchanged, so the
                                // form can omit it without clearing it.
                                if (!string.IsNullOrEmpty(item.EmailConfigurarSenha))
                                {
                                    estabelecimento.EmailConfigurarSenha = item.EmailConfigurarSenha;
                                }
                                estabelecimento.EmailConfigurarSSL = item.EmailConfigurarSSL.GetValueOrDefault();

                                // Each optional web service setting is cast from its nullable
                                // incoming value when present and cleared to null when absent.
                                if (item.WebServiceAmbiente != null)
                                    estabelecimento.WebServiceAmbiente = (byte)item.WebServiceAmbiente;
                                else
                                    estabelecimento.WebServiceAmbiente = null;

                                if (item.WebServiceUF != null)
                                    estabelecimento.WebServiceUF = (byte)item.WebServiceUF;
                                else
                                    estabelecimento.WebServiceUF = null;


                                if (item.WebServiceVisualizar != null)
                                    estabelecimento.WebServiceVisualizar = (bool)item.WebServiceVisualizar;
                                else
                                    estabelecimento.WebServiceVisualizar = null;

                                if (item.WebServiceSalvarSOAP != null)
                                    estabelecimento.WebServiceSalvarSOAP = (bool)item.WebServiceSalvarSOAP;
                                else
                                    estabelecimento.WebServiceSalvarSOAP = null;


                                if (item.WebServiceAjustarAut != null)
                                    estabelecimento.WebServiceAjustarAut = (bool)item.WebServiceAjustarAut;
                                else
                                    estabelecimento.WebServiceAjustarAut = null;


                                if (item.WebServiceAguardar != null)
                                    estabelecimento.WebServiceAguardar = (byte)item.WebServiceAguardar;
                                else
                                    estabelecimento.WebServiceAguardar = null;

                                if (item.WebServiceTentativas != null)
                                    estabelecimento.WebServiceTentativas = (byte)item.WebServiceTentativas;
                                else
                                    estabelecimento.WebServiceTentativas = null;

                                if (item.WebServiceIntervalo != null)
                                    estabelecimento.WebServiceIntervalo = (byte)item.WebServiceIntervalo;
                                else
                                    estabelecimento.WebServiceIntervalo = null;

                                // Printing type and emission form follow the same present-or-null
                                // rule as the web service settings above.
                                if (item.DanfeTipo != null)
                                    estabelecimento.DanfeTipo = (byte)item.DanfeTipo;
                                else
                                    estabelecimento.DanfeTipo = null;

                                if (item.FormaEmissao != null)
                                    estabelecimento.FormaEmissao = (byte)item.FormaEmissao;
                                else
                                    estabelecimento.FormaEmissao = null;


                                //Configuração
                                if (estabelecimento.ID != 0)
                                   for (var i = estabelecimento.EstabelecimentoConfiguracao.Count - 1; i >= 0; i--)
                                        if (item.EstabelecimentoConfiguracao.All(x => x.ID != estabelecimento.EstabelecimentoConfiguracao.ElementAt(i).ID))
                                            context.EstabelecimentoConfiguracao.Remove(estabelecimento.EstabelecimentoConfiguracao.ElementAt(i));

                                // Stored configurations without a matching incoming ID were
                                // removed just above, and only for stored establishments, since a
                                // new one has no children yet. Here incoming entries are upserted
                                // by ID, with unmatched non-zero IDs skipped.
                                foreach (var configuracao in item.EstabelecimentoConfiguracao)
                                {
                                    var estabelecimentoConfiguracao = configuracao.ID == 0 ? new Models.dbo.EstabelecimentoConfiguracao() : estabelecimento.EstabelecimentoConfiguracao.FirstOrDefault(x => x.ID == configuracao.ID);

                                    if (estabelecimentoConfiguracao != null)
                                    {
                                        // For an establishment not yet saved this ID is still 0;
                                        // the child is linked through the navigation collection it
                                        // is added to.
                                        estabelecimentoConfiguracao.EstabelecimentoID = estabelecimento.ID;
                                        estabelecimentoConfiguracao.Ambiente = configuracao.Ambiente;
                                        estabelecimentoConfiguracao.Modelo = configuracao.Modelo;
                                        estabelecimentoConfiguracao.Numero = configuracao.Numero;
                                        estabelecimentoConfiguracao.Serie = configuracao.Serie;
                                        estabelecimentoConfiguracao.Versao = configuracao.Versao;

                                        if (configuracao.ID == 0)
                                            estabelecimento.EstabelecimentoConfiguracao.Add(estabelecimentoConfiguracao);
                                    }
                                }

                                //EstabelecimentoConfiguracaoNFCe
                                if (estabelecimento.ID != 0)
                                    for (var i = estabelecimento.EstabelecimentoConfiguracaoNFCe.Count - 1; i >= 0; i--)
                                        if (item.EstabelecimentoConfiguracaoNFCe.All(x => x.ID != estabelecimento.EstabelecimentoConfiguracaoNFCe.ElementAt(i).ID))
                                            context.EstabelecimentoConfiguracaoNFCe.Remove(estabelecimento.EstabelecimentoConfiguracaoNFCe.ElementAt(i));

                                // Consumer-invoice configurations are pruned and upserted by ID in
                                // the same way, copying environment, CSC, its identifier and the
                                // active flag.
                                foreach (var configuracao in item.EstabelecimentoConfiguracaoNFCe)
                                {
                                    var estabelecimentoConfiguracaoNFCe = configuracao.ID == 0 ? new Models.dbo.EstabelecimentoConfiguracaoNFCe() : estabelecimento.EstabelecimentoConfiguracaoNFCe.FirstOrDefault(x => x.ID == configuracao.ID);

                                    if (estabelecimentoConfiguracaoNFCe != null)
                                    {
                                        estabelecimentoConfiguracaoNFCe.EstabelecimentoID = estabelecimento.ID;
                                        estabelecimentoConfiguracaoNFCe.Ambiente = configuracao.Ambiente;
                                        estabelecimentoConfiguracaoNFCe.CSC = configuracao.CSC;
                                        estabelecimentoConfiguracaoNFCe.CSCId = configuracao.CSCId;
                                        estabelecimentoConfiguracaoNFCe.Ativo = configuracao.Ativo;

                                        if (configuracao.ID == 0)
                                            estabelecimento.EstabelecimentoConfiguracaoNFCe.Add(estabelecimentoConfiguracaoNFCe);
                                    }
                                }

                                //EstabelecimentoConfiguracaoNFSeNotas
                                if (estabelecimento.ID != 0)
                                    for (var i = estabelecimento.EstabelecimentoConfiguracaoNFSeNotas.Count - 1; i >= 0; i--)
                                        if (item.EstabelecimentoConfiguracaoNFSeNotas.All(x => x.ID != estabelecimento.EstabelecimentoConfiguracaoNFSeNotas.ElementAt(i).ID))
                                            context.EstabelecimentoConfiguracaoNFSeNotas.Remove(estabelecimento.EstabelecimentoConfiguracaoNFSeNotas.ElementAt(i));

                                // Service-invoice note settings are pruned and upserted by ID,
                                // copying batch, model, RPS number and series, and environment.
                                foreach (var configuracao in item.EstabelecimentoConfiguracaoNFSeNotas)
                                {
                                    var estabelecimentoConfiguracaoNFSeNotas = configuracao.ID == 0 ? new Models.dbo.EstabelecimentoConfiguracaoNFSeNotas() : estabelecimento.EstabelecimentoConfiguracaoNFSeNotas.FirstOrDefault(x => x.ID == configuracao.ID);

                                    if (estabelecimentoConfiguracaoNFSeNotas != null)
                                    {
                                        estabelecimentoConfiguracaoNFSeNotas.EstabelecimentoID = estabelecimento.ID;
                                        estabelecimentoConfiguracaoNFSeNotas.Lote = configuracao.Lote;
                                        estabelecimentoConfiguracaoNFSeNotas.Modelo = configuracao.Modelo;
                                        estabelecimentoConfiguracaoNFSeNotas.RPSNumero = configuracao.RPSNumero;
                                        estabelecimentoConfiguracaoNFSeNotas.RPSSerie = configuracao.RPSSerie;
                                        estabelecimentoConfiguracaoNFSeNotas.Ambiente = configuracao.Ambiente;
                                        
                                        if (configuracao.ID == 0)
                                            estabelecimento.EstabelecimentoConfiguracaoNFSeNotas.Add(estabelecimentoConfiguracaoNFSeNotas);
                                    }
                                }

                                //EstabelecimentoContato
                                if (estabelecimento.ID != 0)
                                    for (var i = estabelecimento.EstabelecimentoContato.Count - 1; i >= 0; i--)
                                        if (item.EstabelecimentoContato.All(x => x.ID != estabelecimento.EstabelecimentoContato.ElementAt(i).ID))
                                            context.EstabelecimentoContato.Remove(estabelecimento.EstabelecimentoContato.ElementAt(i));

                                // Contacts are pruned and upserted by ID; the principal flag is
                                // copied as received, so several or none may end up marked
                                // principal.
                                foreach (var contato in item.EstabelecimentoContato)
                                {
                                    var estabelecimentoContato = contato.ID == 0 ? new Models.dbo.EstabelecimentoContato() : estabelecimento.EstabelecimentoContato.FirstOrDefault(x => x.ID == contato.ID);

                                    if (estabelecimentoContato != null)
                                    {
                                        estabelecimentoContato.EstabelecimentoID = estabelecimento.ID;
                                        estabelecimentoContato.Nome = contato.Nome;
                                        estabelecimentoContato.Telefone = contato.Telefone;
                                        estabelecimentoContato.Principal = contato.Principal;

                                        if (contato.ID == 0)
                                            estabelecimento.EstabelecimentoContato.Add(estabelecimentoContato);
                                    }
                                }

                                //EstabelecimentoEmail
                                if (estabelecimento.ID != 0)
                                    for (var i = estabelecimento.EstabelecimentoEmail.Count - 1; i >= 0; i--)
                                        if (item.EstabelecimentoEmail.All(x => x.ID != estabelecimento.EstabelecimentoEmail.ElementAt(i).ID))
                                            context.EstabelecimentoEmail.Remove(estabelecimento.EstabelecimentoEmail.ElementAt(i));

                                // Emails are pruned and upserted by ID, copying name, address and
                                // principal flag.
                                foreach (var em in item.EstabelecimentoEmail)
                                {
                                    var estabelecimentoEmail = em.ID == 0 ? new Models.dbo.EstabelecimentoEmail() : estabelecimento.EstabelecimentoEmail.FirstOrDefault(x => x.ID == em.ID);

                                    if (estabelecimentoEmail != null)
                                    {
                                        estabelecimentoEmail.EstabelecimentoID = estabelecimento.ID;
                                        estabelecimentoEmail.Nome = em.Nome;
                                        estabelecimentoEmail.Email = em.Email;
                                        estabelecimentoEmail.Principal = em.Principal;

                                        if (em.ID == 0)
                                            estabelecimento.EstabelecimentoEmail.Add(estabelecimentoEmail);
                                    }
                                }

                                //EstabelecimentoAutorizacaoDownload
                                if (estabelecimento.ID != 0)
                                    for (var i = estabelecimento.EstabelecimentoAutorizacaoDownload.Count - 1; i >= 0; i--)
                                        if (item.EstabelecimentoAutorizacaoDownload.All(x => x.ID != estabelecimento.EstabelecimentoAutorizacaoDownload.ElementAt(i).ID))
                                            context.EstabelecimentoAutorizacaoDownload.Remove(estabelecimento.EstabelecimentoAutorizacaoDownload.ElementAt(i));

                                // Download authorizations are pruned and upserted by ID; the Tipo
                                // decides which document number is kept.
                                foreach (var auto in item.EstabelecimentoAutorizacaoDownload)
                                {
                                    var estabelecimentoAutorizacao = auto.ID == 0 ? new Models.dbo.EstabelecimentoAutorizacaoDownload() : estabelecimento.EstabelecimentoAutorizacaoDownload.FirstOrDefault(x => x.ID == auto.ID);

                                    if (estabelecimentoAutorizacao != null)
                                    {
                                        estabelecimentoAutorizacao.EstabelecimentoID = estabelecimento.ID;
                                        estabelecimentoAutorizacao.Tipo = auto.Tipo;

                                        // Tipo 1 stores the CNPJ with an empty CPF; any other Tipo
                                        // stores the CPF with an empty CNPJ.
                                        if (auto.Tipo == 1)
                                        {
                                            estabelecimentoAutorizacao.CNPJ = auto.CNPJ;
                                            estabelecimentoAutorizacao.CPF = "";
                                        }
                                        else
                                        {
                                            estabelecimentoAutorizacao.CPF = auto.CPF;
                                            estabelecimentoAutorizacao.CNPJ = "";
                                        }

                                        if (auto.ID == 0)
                                            estabelecimento.EstabelecimentoAutorizacaoDownload.Add(estabelecimentoAutorizacao);
                                    }
                                }

                                //EstabelecimentoCertificado
                                if (estabelecimento.ID != 0)
                                    for (var i = estabelecimento.EstabelecimentoCertificado.Count - 1; i >= 0; i--)
                                        if (item.EstabelecimentoCertificado.All(x => x.ID != estabelecimento.EstabelecimentoCertificado.ElementAt(i).ID))
                                            context.EstabelecimentoCertificado.Remove(estabelecimento.EstabelecimentoCertificado.ElementAt(i));

                                // Certificates are pruned and upserted by ID, copying dates,
                                // number, password and file name as received.
                                foreach (var certificado in item.EstabelecimentoCertificado)
                                {
                                    var estabelecimentoCertificado = certificado.ID == 0 ? new Models.dbo.EstabelecimentoCertificado() : estabelecimento.EstabelecimentoCertificado.FirstOrDefault(x => x.ID == certificado.ID);

                                    if (estabelecimentoCertificado != null)
                                    {
                                        estabelecimentoCertificado.EstabelecimentoID = estabelecimento.ID;
                                        estabelecimentoCertificado.Tipo = certificado.Tipo;
                                        estabelecimentoCertificado.Emissao = certificado.Emissao;
                                        estabelecimentoCertificado.Vencimento = certificado.Vencimento;
                                        estabelecimentoCertificado.Numero = certificado.Numero;
                                        estabelecimentoCertificado.Senha = certificado.Senha;
                                        estabelecimentoCertificado.NomeArquivo = certificado.NomeArquivo;

                                        if (certificado.ID == 0)
                                            estabelecimento.EstabelecimentoCertificado.Add(estabelecimentoCertificado);
                                    }
                                }

                                //Historico
                                if (estabelecimento.ID != 0)
                                    for (var i = estabelecimento.EstabelecimentoHistorico.Count - 1; i >= 0; i--)
                                        if (item.EstabelecimentoHistorico.All(x => x.ID != estabelecimento.EstabelecimentoHistorico.ElementAt(i).ID))
                                            context.EstabelecimentoHistorico.Remove(estabelecimento.EstabelecimentoHistorico.ElementAt(i));

                                // History entries are pruned and upserted by ID; the single-active
                                // rule was already enforced on the incoming list at the start.
                                foreach (var historico in item.EstabelecimentoHistorico)
                                {
                                    var estabelecimentoHistorico = historico.ID == 0 ? new Models.dbo.EstabelecimentoHistorico() : estabelecimento.EstabelecimentoHistorico.FirstOrDefault(x => x.ID == historico.ID);

                                    if (estabelecimentoHistorico != null)
                                    {
                                        estabelecimentoHistorico.EstabelecimentoID = estabelecimento.ID;
                                        estabelecimentoHistorico.Regime = historico.Regime;
                                        estabelecimentoHistorico.Inicio = historico.Inicio;
                                        estabelecimentoHistorico.ContribuinteICMS = historico.ContribuinteICMS;
                                        estabelecimentoHistorico.ContribuinteIPI = historico.ContribuinteIPI;
                                        estabelecimentoHistorico.ContribuinteISS = historico.ContribuinteISS;

                                        // A DateTime.MinValue conclusion is stored as null, the
                                        // same as no conclusion. The validation at the top counts
                                        // only null as active.
                                        if (historico.Conclusao != null && historico.Conclusao != DateTime.MinValue)
                                            estabelecimentoHistorico.Conclusao = historico.Conclusao;
                                        else
                                            estabelecimentoHistorico.Conclusao = null;

                                        if (historico.ID == 0)
                                            estabelecimento.EstabelecimentoHistorico.Add(estabelecimentoHistorico);
                                    }
                                }

                                // A new establishment is attached to the company only after all
                                // its children are filled, so one SaveChanges inserts the whole
                                // subtree.
                                if (item.ID == 0)
                                    itemOld.Estabelecimento.Add(estabelecimento);
                            }
                        }
                        #endregion

                        // One save applies every removal, insert and update for the company,
                        // partners, establishments and their children; the usuario overload of the
                        // context is used.
                        context.SaveChanges(usuario);

                        // No audit record is created when the comparisons produced no text.
                        string t = json.ToString();
                        if (t != string.Empty)
                        {
                            // Trim strips commas only at both ends, so text such as ",x,y,"
                            // becomes "[x,y]".
                            t = "[" + t.Trim(new char[] { ',' }) + "]";

                            // The record uses the edit audit type with the company's ID as key and
                            // the same route string for both route arguments.
                            var auditoria = auditoriaRepository.CriarAuditoria((byte)Enumerador.Seguranca.AuditoriaTipo.Edicao, "Empresa",
                                       "/Cadastro/Empresa", "/Cadastro/Empresa", empresa.ID.ToString(), t, usuario);

                            // The audit is saved on the same context, inside the transaction,
                            // after the company save has succeeded.
                            auditoriaRepository.Salvar(auditoria, usuario);
                        }
                    }

                    // Reached on both paths only when no exception was thrown.
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Only the top-level message is inspected; a violation of this foreign key,
                    // raised when a removed partner is still referenced by a contract, gets a
                    // specific message.
                    if (ex.Message.Contains("FK_Contrato_EmpresaSocio"))
                        throw new Exception("Não pode excluir o Sócio, porque ele está vinculado no contrato.");

                    // Every other exception, including the validation messages thrown above, is
                    // rethrown as a new Exception whose message comes from the InnerException
                    // helper; the original is not attached as inner exception.
                    throw new Exception(Infra.Resource.InnerException.Exception(ex));
                }
                finally
                {
                    // Disposal runs on every exit, so when Commit was not reached the transaction
                    // ends without committing.
                    transaction.Dispose();
                }
            }
        }
    }
}
