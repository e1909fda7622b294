/*
 * Saves a collaborator (a Pessoa with Colaborador forced to true) inside one database transaction.
 * It inserts when ID is 0 and updates otherwise. Both paths check a menu-path permission, keep the
 * code unique within the user's company, and fill display names for the cargo, departamento,
 * horario, bank, commission and establishment ids. They then build a JSON audit trail in a
 * StringBuilder, which becomes one Auditoria row. The update path diffs the stored record against
 * the incoming one, copies fields onto the tracked entity and reconciles commissions and
 * establishments by ID before saving. When the company has ConsultaIndexada set, the result is
 * also sent to ElasticSearchService, and Commit runs only after every step has succeeded.
 */
using Models.Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Models.dbo;
using System.Data.Entity;
using ViewModels.dbo;
using Integration;
using Newtonsoft.Json;
using Business;
using Newtonsoft.Json.Serialization;
using Repository.Seguranca;
using Repository.Financeiro;
using Repository.Ponto;
using Dapper;
using Models.Financeiro;
using Models.Ponto;

namespace Repository.dbo
{
    public partial class PessoaRepository : GenericRepository<Pessoa>
    {
        /// <summary>
        /// Takes the incoming Pessoa and the acting Usuario; both must be non-null, and
        /// usuario.Empresa must be loaded because ConsultaIndexada is read on both paths. The child
        /// collections (PessoaEndereco, PessoaContato, PessoaBanco, PessoaComissao,
        /// PessoaEstabelecimento) are counted with Count(), so a null collection on either the
        /// incoming or the stored person throws before anything is committed. Nothing is returned;
        /// every rule violation is reported by throwing a plain Exception whose message is meant
        /// for the user.
        /// </summary>
        public void SalvarColaborador(Pessoa pessoa, Usuario usuario)
        {
            // Every repository below is built on this same context, so their reads and writes run
            // inside this one transaction and become permanent together at Commit.
            using (var dbContextTransaction = context.Database.BeginTransaction())
            {
                // The try/finally spans both branches, so the transaction ends on every exit path,
                // including the validation throws that fire before anything is written.
                try
                {
                    // A code is generated only when none was typed; a code supplied by the caller
                    // is kept and only checked for uniqueness further down.
                    if (String.IsNullOrEmpty(pessoa.Codigo))
                    {
                        // Any failure of GetProximoCodigo is replaced by a fixed message, so the
                        // original exception and its details are not passed to the caller.
                        try
                        {
                            // The next code is computed per company (usuario.EmpresaID) and stored
                            // as text, because Codigo is a string.
                            pessoa.Codigo = GetProximoCodigo(usuario.EmpresaID).ToString();
                        }
                        catch
                        {
                            // The message tells the user that automatic numbering can fail when an
                            // existing collaborator code contains letters, and that typing the
                            // code by hand is the way around it.
                            throw new Exception("Erro ao gerar código automático do colaborador, por favor verifique se foi criado anteriormente colaborador com código com letras. Caso tenha, então digite o código do colaborador.");
                        }
                    }

                    // Set on the incoming object so the insert path stores it; the update path
                    // sets it again on the tracked entity, because only that object is saved
                    // there.
                    pessoa.Colaborador = true;

                    // Validar campo identificacao estrangeiro
                    if (pessoa.Origem == 1)
                        pessoa.IdentificaoEstrangeiro = "";

                    // Admission date is mandatory. It is checked before any permission check or
                    // database work, so a missing date fails the same way for new and existing
                    // records.
                    if (!pessoa.Admissao.HasValue)
                    {
                        // Thrown inside the transaction before any write, so nothing has to be
                        // undone.
                        throw new Exception("Campo Admissão Obrigatório");
                    }

                    // The authorization and audit repositories share this context; audit rows
                    // saved through auditoriaRepositorio therefore belong to the same transaction
                    // as the person.
                    AutorizacaoRepository autoRepositorio = new AutorizacaoRepository(context);
                    AuditoriaRepository auditoriaRepositorio = new AuditoriaRepository(context);

                    // Collects one JSON fragment per entity or compared pair; the fragments are
                    // joined into a single array for one audit entry at the end of each branch.
                    StringBuilder sbLog = new StringBuilder();

                    // The menu path is passed as two separate arguments to CriarAuditoria in both
                    // branches.
                    String CaminhoMenu = "/Cadastro/Colaborador";

                    // An ID of 0 marks a person not yet persisted; any other value is treated as
                    // an edit of an existing row.
                    if (pessoa.ID == 0)
                    {
                        // Creating requires the "Novo" menu permission for the user's permission
                        // group; editing checks "Editar" instead.
                        if (!autoRepositorio.Autorizar(usuario.GrupoPermissaoID, "/Cadastro/Colaborador/Novo"))
                        {
                            // This is the same wording used for the edit-path refusals, so callers
                            // cannot tell which check failed.
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }

                        // Company and establishment always come from the logged-in user on insert
                        // and overwrite whatever the caller sent. The edit path never copies
                        // EmpresaID, so a record cannot be moved to another company.
                        pessoa.EmpresaID = usuario.EmpresaID;
                        pessoa.EstabelecimentoID = usuario.EstabelecimentoID;

                        // The uniqueness check runs after any automatic code has been assigned, so
                        // generated codes are checked too. The person's GUID is passed along with
                        // the code and company.
                        if (ExisteCodigo(pessoa.Codigo, pessoa.GUID, usuario.EmpresaID))
                        {
                            throw new Exception("Já existe código cadastrado");
                        }

                        // Inserts through Novo. The name lookups and audit snapshot below run
                        // afterwards, and pessoa.ID is read for the audit record key.
                        Novo(pessoa, usuario);

                        // The search-index insert runs before Commit. If a later step throws, the
                        // database work is not committed, but this call has already been made.
                        if (usuario.Empresa.ConsultaIndexada)
                        {
                            // Builds the index document from the incoming object, because on the
                            // insert path that object is the one that was persisted.
                            var pessoaElastic = ConvertePessoaEmConsultaIndexada(pessoa);

                            ElasticSearchService service = new ElasticSearchService(usuario.Empresa.GUID);
                            service.InsertParticipante(pessoaElastic);
                        }

                        // These repositories are created only on the insert path; the edit path
                        // builds its own copies because the two branches do not share locals.
                        CargoRepository cargoRepositorio = new CargoRepository(context);
                        DepartamentoRepository departamentoRepositorio = new DepartamentoRepository(context);
                        Ponto.HorarioRepository horarioRepositorio = new Ponto.HorarioRepository(context);

                        // An unknown or missing CargoID makes ObterPorId return nothing here, and
                        // the name field is left as it was instead of failing the save.
                        Cargo cargo = cargoRepositorio.ObterPorId(pessoa.CargoID);
                        if (cargo != null)
                            pessoa.CargoNome = cargo.Nome;

                        // Same pattern for the department: the name is filled only when the lookup
                        // finds a row.
                        Departamento departamento = departamentoRepositorio.ObterPorId(pessoa.DepartamentoID);
                        if (departamento != null)
                            pessoa.DepartamentoNome = departamento.Nome;

                        // Same pattern for the schedule, fetched from the Ponto schedule
                        // repository.
                        Horario horario = horarioRepositorio.ObterPorId(pessoa.HorarioID);
                        if (horario != null)
                            pessoa.HorarioNome = horario.Nome;

                    // Logs
                    sbLog.Append(auditoriaRepositorio.ValidarPropriedadesCriarCampoJson<Pessoa>(pessoa, null, true));

                        // A new person has no previous state, so each child entity is logged on
                        // its own with the "Adicionado" label and true as the third argument. The
                        // edit path uses the same call with "Removido" and false for entries that
                        // disappear.
                        int pessoaEnderecoCount = pessoa.PessoaEndereco.Count();
                        for (ushort i = 0; i < pessoaEnderecoCount; i++)
                        {
                            // Positional access through ElementAt keeps the loop working on
                            // whatever collection type the navigation property uses.
                            PessoaEndereco pessoaEndereco = pessoa.PessoaEndereco.ElementAt(i);
                            sbLog.Append(auditoriaRepositorio.ValidarPropriedadesCriarCampoJson<PessoaEndereco>(pessoaEndereco, "Adicionado", true));
                        }

                        // Contacts are logged exactly like addresses, without any name resolution.
                        int pessoaContatoCount = pessoa.PessoaContato.Count();
                        for (ushort i = 0; i < pessoaContatoCount; i++)
                        {
                            PessoaContato pessoaContato = pessoa.PessoaContato.ElementAt(i);
                            sbLog.Append(auditoriaRepositorio.ValidarPropriedadesCriarCampoJson<PessoaContato>(pessoaContato, "Adicionado", true));
                        }

                        // The bank repository is used only to fill BancoNome before each bank
                        // entry is logged.
                        BancoRepository bancoRepositorio = new BancoRepository(context);

                        // For each bank link, the bank name is looked up first, so the logged JSON
                        // already includes it.
                        int pessoaBancoCount = pessoa.PessoaBanco.Count();
                        for (ushort i = 0; i < pessoaBancoCount; i++)
                        {
                            PessoaBanco pessoaBanco = pessoa.PessoaBanco.ElementAt(i);
                            // A missing bank leaves BancoNome untouched; the entry is logged
                            // anyway.
                            Banco banco = bancoRepositorio.ObterPorId(pessoaBanco.BancoID);
                            if (banco != null)
                                pessoaBanco.BancoNome = banco.Nome;

                            sbLog.Append(auditoriaRepositorio.ValidarPropriedadesCriarCampoJson<PessoaBanco>(pessoaBanco, "Adicionado", true));
                        }

                        // The commission repository fills ComissaoNome on each commission link
                        // before logging, following the same pattern as banks.
                        ComissaoRepository comissaoRepositorio = new ComissaoRepository(context);

                        // Commission links are logged on insert even when the person is not a
                        // Vendedor; only the edit path treats the Vendedor flag specially.
                        int pessoaComissaoCount = pessoa.PessoaComissao.Count();
                        for (ushort i = 0; i < pessoaComissaoCount; i++)
                        {
                            PessoaComissao pessoaComissao = pessoa.PessoaComissao.ElementAt(i);

                            Comissao comissao = comissaoRepositorio.ObterPorId(pessoaComissao.ComissaoID);
                            if (comissao != null)
                                pessoaComissao.ComissaoNome = comissao.Nome;

                            sbLog.Append(auditoriaRepositorio.ValidarPropriedadesCriarCampoJson<PessoaComissao>(pessoaComissao, "Adicionado", true));
                        }

                        // Establishment links get EstabelecimentoNome filled the same way before
                        // logging.
                        EstabelecimentoRepository estabelecimentoRepositorio = new EstabelecimentoRepository(context);

                        // Every establishment link sent by the caller is logged as added, each
                        // with its resolved name when the lookup succeeds.
                        int pessoaEstabelecimentoCount = pessoa.PessoaEstabelecimento.Count();
                        for (ushort i = 0; i < pessoaEstabelecimentoCount; i++)
                        {
                            PessoaEstabelecimento pessoaEstabelecimento = pessoa.PessoaEstabelecimento.ElementAt(i);

                            Estabelecimento estabelecimento = estabelecimentoRepositorio.ObterPorId(pessoaEstabelecimento.EstabelecimentoID);
                            if (estabelecimento != null)
                                pessoaEstabelecimento.EstabelecimentoNome = estabelecimento.Nome;

                            sbLog.Append(auditoriaRepositorio.ValidarPropriedadesCriarCampoJson<PessoaEstabelecimento>(pessoaEstabelecimento, "Adicionado", true));
                        }
                        // Fim dos logs

                        String Log = sbLog.ToString();
                        // An empty builder means no fragment was produced, and no audit row is
                        // written.
                        if (Log != string.Empty)
                        {
                            // Trim removes commas only at the two ends, so if fragments arrive as
                            // "A," and "B," the text "A,B," becomes "[A,B]", a JSON array.
                            Log = "[" + (Log.Trim(new char[] { ',' })) + "]";
                            // The insert audit passes 1 as the first argument, and the edit audit
                            // passes 2. The record key is the person's ID as text.
                            Auditoria auditoria = auditoriaRepositorio.CriarAuditoria(1, "Colaboradores", CaminhoMenu, CaminhoMenu, pessoa.ID.ToString(), Log, usuario);
                            // The audit row is saved through the shared context, so it is kept or
                            // lost together with the person at Commit.
                            auditoriaRepositorio.Salvar(auditoria, usuario);
                        }
                    }
                    else
                    {
                        // Editing needs its own permission, checked before the stored record is
                        // read.
                        if (!autoRepositorio.Autorizar(usuario.GrupoPermissaoID, "/Cadastro/Colaborador/Editar"))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }

                        // Loads the stored record as a tracked entity. Its fields are overwritten
                        // later, so it is the object that SaveChanges persists, not the incoming
                        // one.
                        Pessoa pessoaAntiga = ObterPorId(pessoa.ID);

                        // A missing ID and an ID belonging to another company get the same refusal
                        // as a permission failure.
                        if (pessoaAntiga == null || pessoaAntiga.EmpresaID != usuario.EmpresaID)
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }

                        // Uniqueness is checked again only when the code actually changed. Keeping
                        // the same code never collides with itself, even without relying on the
                        // GUID argument.
                        if (pessoaAntiga.Codigo != pessoa.Codigo)
                        {
                            if (ExisteCodigo(pessoa.Codigo, pessoa.GUID, usuario.EmpresaID))
                            {
                                throw new Exception("Já existe código cadastrado");
                            }
                        }

                        // Names are resolved for both the stored and the incoming ids, so each
                        // side of the field-by-field comparison carries a readable name.
                        CargoRepository cargoRepositorio = new CargoRepository(context);
                        DepartamentoRepository departamentoRepositorio = new DepartamentoRepository(context);
                        HorarioRepository horarioRepositorio = new HorarioRepository(context);

                        // The stored side is looked up first. Its CargoNome is filled on the
                        // tracked entity, which is assigned before the comparison reads it.
                        Cargo cargo = cargoRepositorio.ObterPorId(pessoaAntiga.CargoID);
                        if (cargo != null)
                            pessoaAntiga.CargoNome = cargo.Nome;

                        // The same variable is reused for the incoming cargo; a failed lookup
                        // leaves pessoa.CargoNome as the caller sent it.
                        cargo = cargoRepositorio.ObterPorId(pessoa.CargoID);
                        if (cargo != null)
                            pessoa.CargoNome = cargo.Nome;

                        // Department names follow the same stored-then-incoming order.
                        Departamento departamento = departamentoRepositorio.ObterPorId(pessoaAntiga.DepartamentoID);
                        if (departamento != null)
                            pessoaAntiga.DepartamentoNome = departamento.Nome;

                        departamento = departamentoRepositorio.ObterPorId(pessoa.DepartamentoID);
                        if (departamento != null)
                            pessoa.DepartamentoNome = departamento.Nome;

                        // Schedule names follow the same stored-then-incoming order.
                        Horario horario = horarioRepositorio.ObterPorId(pessoaAntiga.HorarioID);
                        if (horario != null)
                            pessoaAntiga.HorarioNome = horario.Nome;

                        horario = horarioRepositorio.ObterPorId(pessoa.HorarioID);
                        if (horario != null)
                            pessoa.HorarioNome = horario.Nome;

                    // Logs
                    sbLog.Append(auditoriaRepositorio.ComparaPropriedadesCriarCampoJson<Pessoa>(pessoaAntiga, pessoa));

                        // Child collections are compared by position, not by ID: element i of the
                        // stored list is paired with element i of the incoming list, so the audit
                        // depends on both lists being in the same order.
                        int pessoaEnderecoCount = pessoaAntiga.PessoaEndereco.Count();
                        int pessoaEnderecoCountNovo = pessoa.PessoaEndereco.Count();

                        // Three cases by count. With 2 stored and 3 incoming addresses, indices
                        // 0–1 are compared and index 2 is logged as added. With 3 stored and 1
                        // incoming, index 0 is compared and indices 1–2 are logged as removed.
                        // With equal counts every pair is compared.
                        if (pessoaEnderecoCount < pessoaEnderecoCountNovo)
                        {
                            // Compares the positions both lists share, from 0 up to the stored
                            // count.
                            for (ushort i = 0; i < pessoaEnderecoCount; i++)
                            {
                                PessoaEndereco pessoaEnderecoAntigo = pessoaAntiga.PessoaEndereco.ElementAt(i);
                                PessoaEndereco pessoaEnderecoNovo = pessoa.PessoaEndereco.ElementAt(i);
                                sbLog.Append(auditoriaRepositorio.ComparaPropriedadesCriarCampoJson<PessoaEndereco>(pessoaEnderecoAntigo, pessoaEnderecoNovo));
                            }

                            // Positions beyond the stored count exist only in the incoming list
                            // and are logged as added.
                            for (int i = pessoaEnderecoCount; i < pessoaEnderecoCountNovo; i++)
                            {
                                PessoaEndereco pessoaEnderecoNovo = pessoa.PessoaEndereco.ElementAt(i);
                                sbLog.Append(auditoriaRepositorio.ValidarPropriedadesCriarCampoJson<PessoaEndereco>(pessoaEnderecoNovo, "Adicionado", true));
                            }
                        }
                        else if (pessoaEnderecoCount > pessoaEnderecoCountNovo)
                        {
                            // When the list shrank, only the positions present in the incoming
                            // list are compared.
                            for (ushort i = 0; i < pessoaEnderecoCountNovo; i++)
                            {
                                PessoaEndereco pessoaEnderecoAnterior = pessoaAntiga.PessoaEndereco.ElementAt(i);
                                PessoaEndereco pessoaEnderecoNovo = pessoa.PessoaEndereco.ElementAt(i);
                                sbLog.Append(auditoriaRepositorio.ComparaPropriedadesCriarCampoJson<PessoaEndereco>(pessoaEnderecoAnterior, pessoaEnderecoNovo));
                            }

                            // The trailing stored entries have no partner and are logged with
                            // "Removido" and false.
                            for (int i = pessoaEnderecoCountNovo; i < pessoaEnderecoCount; i++)
                            {
                                PessoaEndereco pessoaEnderecoAnterior = pessoaAntiga.PessoaEndereco.ElementAt(i);
                                sbLog.Append(auditoriaRepositorio.ValidarPropriedadesCriarCampoJson<PessoaEndereco>(pessoaEnderecoAnterior, "Removido", false));
                            }
                        }
                        else
                        {
                            // Equal counts, including both being empty, only produce comparisons;
                            // with zero elements nothing is appended.
                            for (ushort i = 0; i < pessoaEnderecoCount; i++)
                            {
                                PessoaEndereco pessoaEnderecoAnterior = pessoaAntiga.PessoaEndereco.ElementAt(i);
                                PessoaEndereco pessoaEnderecoNovo = pessoa.PessoaEndereco.ElementAt(i);
                                sbLog.Append(auditoriaRepositorio.ComparaPropriedadesCriarCampoJson<PessoaEndereco>(pessoaEnderecoAnterior, pessoaEnderecoNovo));
                            }
                        }

                        // Contacts use the same positional three-case diff as addresses.
                        int pessoaContatoCount = pessoaAntiga.PessoaContato.Count();
                        int pessoaContatoCountNovo = pessoa.PessoaContato.Count();

                        if (pessoaContatoCount < pessoaContatoCountNovo)
                        {
                            for (ushort i = 0; i < pessoaContatoCount; i++)
                            {
                                PessoaContato pessoaContatoAnterior = pessoaAntiga.PessoaContato.ElementAt(i);
                                PessoaContato pessoaContatoNovo = pessoa.PessoaContato.ElementAt(i);
                                sbLog.Append(auditoriaRepositorio.ComparaPropriedadesCriarCampoJson<PessoaContato>(pessoaContatoAnterior, pessoaContatoNovo));
                            }

                            // Incoming contacts past the stored count are logged as added.
                            for (int i = pessoaContatoCount; i < pessoaContatoCountNovo; i++)
                            {
                                PessoaContato pessoaContatoNovo = pessoa.PessoaContato.ElementAt(i);
                                sbLog.Append(auditoriaRepositorio.ValidarPropriedadesCriarCampoJson<PessoaContato>(pessoaContatoNovo, "Adicionado", true));
                            }
                        }
                        else if (pessoaContatoCount > pessoaContatoCountNovo)
                        {
                            for (ushort i = 0; i < pessoaContatoCountNovo; i++)
                            {
                                PessoaContato pessoaContatoAnterior = pessoaAntiga.PessoaContato.ElementAt(i);
                                PessoaContato pessoaContatoNovo = pessoa.PessoaContato.ElementAt(i);
                                sbLog.Append(auditoriaRepositorio.ComparaPropriedadesCriarCampoJson<PessoaContato>(pessoaContatoAnterior, pessoaContatoNovo));
                            }

                            // Stored contacts past the incoming count are logged as removed.
                            for (int i = pessoaContatoCountNovo; i < pessoaContatoCount; i++)
                            {
                                PessoaContato pessoaContatoAnterior = pessoaAntiga.PessoaContato.ElementAt(i);
                                sbLog.Append(auditoriaRepositorio.ValidarPropriedadesCriarCampoJson<PessoaContato>(pessoaContatoAnterior, "Removido", false));
                            }
                        }
                        else
                        {
                            for (ushort i = 0; i < pessoaContatoCount; i++)
                            {
                                PessoaContato pessoaContatoAnterior = pessoaAntiga.PessoaContato.ElementAt(i);
                                PessoaContato pessoaContatoNovo = pessoa.PessoaContato.ElementAt(i);
                                sbLog.Append(auditoriaRepositorio.ComparaPropriedadesCriarCampoJson<PessoaContato>(pessoaContatoAnterior, pessoaContatoNovo));
                            }
                        }

                        // Bank links use the positional diff, and each side has BancoNome filled
                        // before it is compared or logged.
                        BancoRepository bancoRepositorio = new BancoRepository(context);

                        int pessoaBancoCount = pessoaAntiga.PessoaBanco.Count();
                        int pessoaBancoCountNovo = pessoa.PessoaBanco.Count();

                        if (pessoaBancoCount < pessoaBancoCountNovo)
                        {
                            for (ushort i = 0; i < pessoaBancoCount; i++)
                            {
                                PessoaBanco pessoaBancoAnterior = pessoaAntiga.PessoaBanco.ElementAt(i);
                                PessoaBanco pessoaBancoNovo = pessoa.PessoaBanco.ElementAt(i);

                                // Both the stored and the incoming bank entry are looked up, so a
                                // change of BancoID shows up with both bank names.
                                Banco banco = bancoRepositorio.ObterPorId(pessoaBancoAnterior.BancoID);
                                if (banco != null)
                                    pessoaBancoAnterior.BancoNome = banco.Nome;
                                banco = bancoRepositorio.ObterPorId(pessoaBancoNovo.BancoID);
                                if (banco != null)
                                    pessoaBancoNovo.BancoNome = banco.Nome;

                                sbLog.Append(auditoriaRepositorio.ComparaPropriedadesCriarCampoJson<PessoaBanco>(pessoaBancoAnterior, pessoaBancoNovo));
                            }

                            for (int i = pessoaBancoCount; i < pessoaBancoCountNovo; i++)
                            {
                                PessoaBanco pessoaBancoNovo = pessoa.PessoaBanco.ElementAt(i);
                                // An added bank entry gets its name before being logged as added.
                                Banco banco = bancoRepositorio.ObterPorId(pessoaBancoNovo.BancoID);
                                if (banco != null)
                                    pessoaBancoNovo.BancoNome = banco.Nome;
                                sbLog.Append(auditoriaRepositorio.ValidarPropriedadesCriarCampoJson<PessoaBanco>(pessoaBancoNovo, "Adicionado", true));
                            }
                        }
                        else if (pessoaBancoCount > pessoaBancoCountNovo)
                        {
                            for (ushort i = 0; i < pessoaBancoCountNovo; i++)
                            {
                                PessoaBanco pessoaBancoAnterior = pessoaAntiga.PessoaBanco.ElementAt(i);
                                PessoaBanco pessoaBancoNovo = pessoa.PessoaBanco.ElementAt(i);

                                Banco banco = bancoRepositorio.ObterPorId(pessoaBancoAnterior.BancoID);
                                if (banco != null)
                                    pessoaBancoAnterior.BancoNome = banco.Nome;
                                banco = bancoRepositorio.ObterPorId(pessoaBancoNovo.BancoID);
                                if (banco != null)
                                    pessoaBancoNovo.BancoNome = banco.Nome;

                                sbLog.Append(auditoriaRepositorio.ComparaPropriedadesCriarCampoJson<PessoaBanco>(pessoaBancoAnterior, pessoaBancoNovo));
                            }

                            for (int i = pessoaBancoCountNovo; i < pessoaBancoCount; i++)
                            {
                                PessoaBanco pessoaBancoAnterior = pessoaAntiga.PessoaBanco.ElementAt(i);
                                // A removed bank entry gets its name from the stored BancoID
                                // before being logged as removed.
                                Banco banco = bancoRepositorio.ObterPorId(pessoaBancoAnterior.BancoID);
                                if (banco != null)
                                    pessoaBancoAnterior.BancoNome = banco.Nome;
                                sbLog.Append(auditoriaRepositorio.ValidarPropriedadesCriarCampoJson<PessoaBanco>(pessoaBancoAnterior, "Removido", false));
                            }
                        }
                        else
                        {
                            for (ushort i = 0; i < pessoaBancoCount; i++)
                            {
                                PessoaBanco pessoaBancoAnterior = pessoaAntiga.PessoaBanco.ElementAt(i);
                                PessoaBanco pessoaBancoNovo = pessoa.PessoaBanco.ElementAt(i);

                                Banco banco = bancoRepositorio.ObterPorId(pessoaBancoAnterior.BancoID);
                                if (banco != null)
                                    pessoaBancoAnterior.BancoNome = banco.Nome;
                                banco = bancoRepositorio.ObterPorId(pessoaBancoNovo.BancoID);
                                if (banco != null)
                                    pessoaBancoNovo.BancoNome = banco.Nome;

                                sbLog.Append(auditoriaRepositorio.ComparaPropriedadesCriarCampoJson<PessoaBanco>(pessoaBancoAnterior, pessoaBancoNovo));
                            }
                        }

                        // Commission links use the same positional diff, with ComissaoNome filled
                        // on both sides.
                        ComissaoRepository comissaoRepositorio = new ComissaoRepository(context);

                        int pessoaComissaoCount = pessoaAntiga.PessoaComissao.Count();
                        int pessoaComissaoCountNovo = pessoa.PessoaComissao.Count();

                        if (pessoaComissaoCount < pessoaComissaoCountNovo)
                        {
                            for (ushort i = 0; i < pessoaComissaoCount; i++)
                            {
                                PessoaComissao pessoaComissaoAnterior = pessoaAntiga.PessoaComissao.ElementAt(i);
                                PessoaComissao pessoaComissaoNovo = pessoa.PessoaComissao.ElementAt(i);

                                // Stored side first, then incoming, so a changed ComissaoID is
                                // logged with both commission names.
                                Comissao comissao = comissaoRepositorio.ObterPorId(pessoaComissaoAnterior.ComissaoID);
                                if (comissao != null)
                                    pessoaComissaoAnterior.ComissaoNome = comissao.Nome;

                                comissao = comissaoRepositorio.ObterPorId(pessoaComissaoNovo.ComissaoID);
                                if (comissao != null)
                                    pessoaComissaoNovo.ComissaoNome = comissao.Nome;

                                sbLog.Append(auditoriaRepositorio.ComparaPropriedadesCriarCampoJson<PessoaComissao>(pessoaComissaoAnterior, pessoaComissaoNovo));
                            }

                            for (int i = pessoaComissaoCount; i < pessoaComissaoCountNovo; i++)
                            {
                                PessoaComissao pessoaComissaoNovo = pessoa.PessoaComissao.ElementAt(i);
                                // Added commission entries are named before being logged as added.
                                Comissao comissao = comissaoRepositorio.ObterPorId(pessoaComissaoNovo.ComissaoID);
                                if (comissao != null)
                                    pessoaComissaoNovo.ComissaoNome = comissao.Nome;
                                sbLog.Append(auditoriaRepositorio.ValidarPropriedadesCriarCampoJson<PessoaComissao>(pessoaComissaoNovo, "Adicionado", true));
                            }
                        }
                        else if (pessoaComissaoCount > pessoaComissaoCountNovo)
                        {
                            for (ushort i = 0; i < pessoaComissaoCountNovo; i++)
                            {
                                PessoaComissao pessoaComissaoAnterior = pessoaAntiga.PessoaComissao.ElementAt(i);
                                PessoaComissao pessoaComissaoNovo = pessoa.PessoaComissao.ElementAt(i);

                                Comissao comissao = comissaoRepositorio.ObterPorId(pessoaComissaoAnterior.ComissaoID);
                                if (comissao != null)
                                    pessoaComissaoAnterior.ComissaoNome = comissao.Nome;

                                comissao = comissaoRepositorio.ObterPorId(pessoaComissaoNovo.ComissaoID);
                                if (comissao != null)
                                    pessoaComissaoNovo.ComissaoNome = comissao.Nome;

                                sbLog.Append(auditoriaRepositorio.ComparaPropriedadesCriarCampoJson<PessoaComissao>(pessoaComissaoAnterior, pessoaComissaoNovo));
                            }

                            for (int i = pessoaComissaoCountNovo; i < pessoaComissaoCount; i++)
                            {
                                PessoaComissao pessoaComissaoAnterior = pessoaAntiga.PessoaComissao.ElementAt(i);
                                // Removed commission entries are named from the stored side before
                                // being logged as removed.
                                Comissao comissao = comissaoRepositorio.ObterPorId(pessoaComissaoAnterior.ComissaoID);
                                if (comissao != null)
                                    pessoaComissaoAnterior.ComissaoNome = comissao.Nome;
                                sbLog.Append(auditoriaRepositorio.ValidarPropriedadesCriarCampoJson<PessoaComissao>(pessoaComissaoAnterior, "Removido", false));
                            }
                        }
                        else
                        {
                            for (ushort i = 0; i < pessoaComissaoCount; i++)
                            {
                                PessoaComissao pessoaComissaoAnterior = pessoaAntiga.PessoaComissao.ElementAt(i);
                                PessoaComissao pessoaComissaoNovo = pessoa.PessoaComissao.ElementAt(i);

                                Comissao comissao = comissaoRepositorio.ObterPorId(pessoaComissaoAnterior.ComissaoID);
                                if (comissao != null)
                                    pessoaComissaoAnterior.ComissaoNome = comissao.Nome;

                                comissao = comissaoRepositorio.ObterPorId(pessoaComissaoNovo.ComissaoID);
                                if (comissao != null)
                                    pessoaComissaoNovo.ComissaoNome = comissao.Nome;

                                sbLog.Append(auditoriaRepositorio.ComparaPropriedadesCriarCampoJson<PessoaComissao>(pessoaComissaoAnterior, pessoaComissaoNovo));
                            }
                        }

                        // Establishment links use the same positional diff, with
                        // EstabelecimentoNome filled on both sides.
                        EstabelecimentoRepository estabelecimentoRepositorio = new EstabelecimentoRepository(context);

                        int pessoaEstabelecimentoCount = pessoaAntiga.PessoaEstabelecimento.Count();
                        int pessoaEstabelecimentoCountNovo = pessoa.PessoaEstabelecimento.Count();

                        if (pessoaEstabelecimentoCount < pessoaEstabelecimentoCountNovo)
                        {
                            for (ushort i = 0; i < pessoaEstabelecimentoCount; i++)
                            {
                                PessoaEstabelecimento pessoaEstabelecimentoAnterior = pessoaAntiga.PessoaEstabelecimento.ElementAt(i);
                                PessoaEstabelecimento pessoaEstabelecimentoNovo = pessoa.PessoaEstabelecimento.ElementAt(i);

                                // Stored side first, then incoming, so a changed EstabelecimentoID
                                // is logged with both establishment names.
                                Estabelecimento estabelecimento = estabelecimentoRepositorio.ObterPorId(pessoaEstabelecimentoAnterior.EstabelecimentoID);
                                if (estabelecimento != null)
                                    pessoaEstabelecimentoAnterior.EstabelecimentoNome = estabelecimento.Nome;

                                estabelecimento = estabelecimentoRepositorio.ObterPorId(pessoaEstabelecimentoNovo.EstabelecimentoID);
                                if (estabelecimento != null)
                                    pessoaEstabelecimentoNovo.EstabelecimentoNome = estabelecimento.Nome;

                                sbLog.Append(auditoriaRepositorio.ComparaPropriedadesCriarCampoJson<PessoaEstabelecimento>(pessoaEstabelecimentoAnterior, pessoaEstabelecimentoNovo));
                            }

                            for (int i = pessoaEstabelecimentoCount; i < pessoaEstabelecimentoCountNovo; i++)
                            {
                                PessoaEstabelecimento pessoaEstabelecimentoNovo = pessoa.PessoaEstabelecimento.ElementAt(i);
                                // Added establishment entries are named before being logged as
                                // added.
                                Estabelecimento estabelecimento = estabelecimentoRepositorio.ObterPorId(pessoaEstabelecimentoNovo.EstabelecimentoID);
                                if (estabelecimento != null)
                                    pessoaEstabelecimentoNovo.EstabelecimentoNome = estabelecimento.Nome;
                                sbLog.Append(auditoriaRepositorio.ValidarPropriedadesCriarCampoJson<PessoaEstabelecimento>(pessoaEstabelecimentoNovo, "Adicionado", true));
                            }
                        }
                        else if (pessoaEstabelecimentoCount > pessoaEstabelecimentoCountNovo)
                        {
                            for (ushort i = 0; i < pessoaEstabelecimentoCountNovo; i++)
                            {
                                PessoaEstabelecimento pessoaEstabelecimentoAnterior = pessoaAntiga.PessoaEstabelecimento.ElementAt(i);
                                PessoaEstabelecimento pessoaEstabelecimentoNovo = pessoa.PessoaEstabelecimento.ElementAt(i);

                                Estabelecimento estabelecimento = estabelecimentoRepositorio.ObterPorId(pessoaEstabelecimentoAnterior.EstabelecimentoID);
                                if (estabelecimento != null)
                                    pessoaEstabelecimentoAnterior.EstabelecimentoNome = estabelecimento.Nome;

                                estabelecimento = estabelecimentoRepositorio.ObterPorId(pessoaEstabelecimentoNovo.EstabelecimentoID);
                                if (estabelecimento != null)
                                    pessoaEstabelecimentoNovo.EstabelecimentoNome = estabelecimento.Nome;

                                sbLog.Append(auditoriaRepositorio.ComparaPropriedadesCriarCampoJson<PessoaEstabelecimento>(pessoaEstabelecimentoAnterior, pessoaEstabelecimentoNovo));
                            }

                            for (int i = pessoaEstabelecimentoCountNovo; i < pessoaEstabelecimentoCount; i++)
                            {
                                PessoaEstabelecimento pessoaEstabelecimentoAnterior = pessoaAntiga.PessoaEstabelecimento.ElementAt(i);
                                // Removed establishment entries are named from the stored side
                                // before being logged as removed.
                                Estabelecimento estabelecimento = estabelecimentoRepositorio.ObterPorId(pessoaEstabelecimentoAnterior.EstabelecimentoID);
                                if (estabelecimento != null)
                                    pessoaEstabelecimentoAnterior.EstabelecimentoNome = estabelecimento.Nome;
                                sbLog.Append(auditoriaRepositorio.ValidarPropriedadesCriarCampoJson<PessoaEstabelecimento>(pessoaEstabelecimentoAnterior, "Removido", false));
                            }
                        }
                        else
                        {
                            for (ushort i = 0; i < pessoaEstabelecimentoCount; i++)
                            {
                                PessoaEstabelecimento pessoaEstabelecimentoAnterior = pessoaAntiga.PessoaEstabelecimento.ElementAt(i);
                                PessoaEstabelecimento pessoaEstabelecimentoNovo = pessoa.PessoaEstabelecimento.ElementAt(i);

                                Estabelecimento estabelecimento = estabelecimentoRepositorio.ObterPorId(pessoaEstabelecimentoAnterior.EstabelecimentoID);
                                if (estabelecimento != null)
                                    pessoaEstabelecimentoAnterior.EstabelecimentoNome = estabelecimento.Nome;

                                estabelecimento = estabelecimentoRepositorio.ObterPorId(pessoaEstabelecimentoNovo.EstabelecimentoID);
                                if (estabelecimento != null)
                                    pessoaEstabelecimentoNovo.EstabelecimentoNome = estabelecimento.Nome;

                                sbLog.Append(auditoriaRepositorio.ComparaPropriedadesCriarCampoJson<PessoaEstabelecimento>(pessoaEstabelecimentoAnterior, pessoaEstabelecimentoNovo));
                            }
                        }

                        // Fim dos logs

                        pessoaAntiga.Colaborador = true;
                        // Scalar fields are copied one by one onto the tracked entity. Fields not
                        // listed here, such as ID, GUID, EmpresaID and EstabelecimentoID, keep
                        // their stored values whatever the caller sent.
                        pessoaAntiga.Vendedor = pessoa.Vendedor;
                        pessoaAntiga.Entregador = pessoa.Entregador;
                        pessoaAntiga.Producao = pessoa.Producao;
                        pessoaAntiga.Origem = pessoa.Origem;
                        pessoaAntiga.Sexo = pessoa.Sexo;
                        pessoaAntiga.Ativo = pessoa.Ativo;
                        pessoaAntiga.Nome = pessoa.Nome;
                        // The code is copied only after the uniqueness check above has passed for
                        // any change.
                        pessoaAntiga.Codigo = pessoa.Codigo;
                        pessoaAntiga.Apelido = pessoa.Apelido;
                        pessoaAntiga.Foto = pessoa.Foto;
                        pessoaAntiga.Tipo = pessoa.Tipo;
                        pessoaAntiga.CPF = pessoa.CPF;
                        pessoaAntiga.RG = pessoa.RG;
                        pessoaAntiga.PIS = pessoa.PIS;
                        pessoaAntiga.Nascimento = pessoa.Nascimento;
                        pessoaAntiga.EstadoCivil = pessoa.EstadoCivil;
                        pessoaAntiga.Filiacao1 = pessoa.Filiacao1;
                        pessoaAntiga.Filiacao2 = pessoa.Filiacao2;
                        pessoaAntiga.Escolaridade = pessoa.Escolaridade;
                        // Admission was already required to have a value at the top of the method.
                        pessoaAntiga.Admissao = pessoa.Admissao;
                        pessoaAntiga.Desligamento = pessoa.Desligamento;
                        pessoaAntiga.HorarioID = pessoa.HorarioID;
                        pessoaAntiga.Salario = pessoa.Salario;
                        pessoaAntiga.DepartamentoID = pessoa.DepartamentoID;
                        pessoaAntiga.CargoID = pessoa.CargoID;
                        pessoaAntiga.Observacao = pessoa.Observacao;
                        pessoaAntiga.Identificacao = pessoa.Identificacao;
                        pessoaAntiga.PrecoPadraoID = pessoa.PrecoPadraoID;

                        // Receives the tracked entity and the incoming object after the scalar
                        // copy and before the commission and establishment collections are
                        // reconciled.
                        DadosSecundarios(pessoaAntiga, pessoa);

                        // When the person is a seller, commission links are merged by ID. When
                        // not, every stored commission link is deleted, whatever the incoming list
                        // holds.
                        if (pessoa.Vendedor)
                        {
                            // Walks from the last index down, so that if a removal also takes the
                            // entity out of the navigation collection, the indices still to be
                            // visited stay valid.
                            for (int i = pessoaAntiga.PessoaComissao.Count - 1; i >= 0; i--)
                            {
                                // A stored link is deleted when no incoming entry has its ID.
                                // All() is true for an empty incoming list, so sending no
                                // commissions deletes every stored one.
                                if (pessoa.PessoaComissao.All(x => x.ID != pessoaAntiga.PessoaComissao.ElementAt(i).ID))
                                {
                                    context.PessoaComissao.Remove(pessoaAntiga.PessoaComissao.ElementAt(i));
                                }
                            }
                            foreach (PessoaComissao view in pessoa.PessoaComissao)
                            {
                                // ID 0 means a new link, and a fresh entity is created. Any other
                                // ID is matched against the stored links, and an ID not found
                                // there gives null and is ignored.
                                PessoaComissao comissao = view.ID == 0 ? new PessoaComissao() : pessoaAntiga.PessoaComissao.FirstOrDefault(x => x.ID == view.ID);
                                if (comissao != null)
                                {
                                    // PessoaID is taken from the stored record, not from the
                                    // incoming entry, so a link cannot point at another person.
                                    comissao.PessoaID = pessoaAntiga.ID;
                                    comissao.ComissaoID = view.ComissaoID;
                                    comissao.Domingo = view.Domingo;
                                    comissao.Segunda = view.Segunda;
                                    comissao.Terca = view.Terca;
                                    comissao.Quarta = view.Quarta;
                                    comissao.Quinta = view.Quinta;
                                    comissao.Sexta = view.Sexta;
                                    comissao.Sabado = view.Sabado;
                                    // Only new entities are added to the collection; matched ones
                                    // are already tracked, so the assignments above are enough for
                                    // SaveChanges to update them.
                                    if (view.ID == 0)
                                    {
                                        pessoaAntiga.PessoaComissao.Add(comissao);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Not a seller: every stored commission link is marked for deletion,
                            // again from the end backwards.
                            for (int i = pessoaAntiga.PessoaComissao.Count - 1; i >= 0; i--)
                            {
                                context.PessoaComissao.Remove(pessoaAntiga.PessoaComissao.ElementAt(i));
                            }
                        }

                        // Establishment links are merged by ID for every collaborator, whatever
                        // the seller flag. A stored link missing from the incoming list is
                        // deleted.
                        for (int i = pessoaAntiga.PessoaEstabelecimento.Count - 1; i >= 0; i--)
                        {
                            if (pessoa.PessoaEstabelecimento.All(x => x.ID != pessoaAntiga.PessoaEstabelecimento.ElementAt(i).ID))
                            {
                                context.PessoaEstabelecimento.Remove(pessoaAntiga.PessoaEstabelecimento.ElementAt(i));
                            }
                        }
                        // The same create-or-match rule as commissions: ID 0 adds a link, a known
                        // ID updates the stored one, and an unknown ID is skipped.
                        foreach (PessoaEstabelecimento view in pessoa.PessoaEstabelecimento)
                        {
                            PessoaEstabelecimento estabelecimento = view.ID == 0 ? new PessoaEstabelecimento() : pessoaAntiga.PessoaEstabelecimento.FirstOrDefault(x => x.ID == view.ID);
                            if (estabelecimento != null)
                            {
                                // Only the person and establishment ids are copied; the
                                // EstabelecimentoNome filled for the audit is not carried over.
                                estabelecimento.PessoaID = pessoaAntiga.ID;
                                estabelecimento.EstabelecimentoID = view.EstabelecimentoID;

                                if (view.ID == 0)
                                {
                                    pessoaAntiga.PessoaEstabelecimento.Add(estabelecimento);
                                }
                            }
                        }

                        // The usuario overload of SaveChanges writes all tracked changes,
                        // including deletions and new child links, inside the open transaction.
                        // Nothing is permanent until Commit.
                        context.SaveChanges(usuario);

                        // The search-index update happens after the database save but before
                        // Commit, so it runs even if committing fails later.
                        if (usuario.Empresa.ConsultaIndexada)
                        {
                            // Converts the tracked entity, which now holds the merged state, not
                            // the incoming object.
                            var pessoaElastic = ConvertePessoaEmConsultaIndexada(pessoaAntiga);

                            ElasticSearchService service = new ElasticSearchService(usuario.Empresa.GUID);
                            service.UpdateParticipante(pessoaElastic);
                        }

                        // The edit audit is written after SaveChanges, so the audit row is saved
                        // after the person's changes, within the same transaction.
                        String Log = sbLog.ToString();
                        if (Log != string.Empty)
                        {
                            Log = "[" + (Log.Trim(new char[] { ',' })) + "]";
                            // pessoa.ID equals pessoaAntiga.ID here, since the stored record was
                            // loaded by that ID.
                            Auditoria auditoria = auditoriaRepositorio.CriarAuditoria(2, "Colaboradores", CaminhoMenu, CaminhoMenu, pessoa.ID.ToString(), Log, usuario);
                            auditoriaRepositorio.Salvar(auditoria, usuario);
                        }
                    }

                    // Reached only when the chosen branch finished without throwing; every throw
                    // above skips this line, and the work is not committed.
                    dbContextTransaction.Commit();
                }
                catch (Exception)
                {
                    // A bare throw rethrows the same exception with its original stack trace, so
                    // callers see the exact validation or database failure.
                    throw;
                }
                finally
                {
                    // Disposing a transaction that was never committed rolls it back, which is
                    // what undoes partial work after a failure.
                    dbContextTransaction.Dispose();
                }
            }
        }
    }
}
