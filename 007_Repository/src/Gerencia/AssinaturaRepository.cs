/*
 * Keeps subscription (Assinatura) records in the shared EntitiesContext and mirrors their state
 * into each customer's own database over a raw SqlConnection. Most write methods first append an
 * AssinaturaLog. They then build the destination connection string from the caller's string and
 * the decoded BaseDados.Conexao, find the destination company by EmpresaGUID, run SQL text from
 * the Deployment helpers, and only then call SaveChanges. Salvar validates and builds a new
 * subscription inside a context transaction. It hands remote provisioning to
 * AtualizaBaseDadosCliente, which inserts only rows a lookup does not find. Remote commands run on
 * their own connection, outside that transaction.
 */
using Infra.Resource;
using Microsoft.AspNet.Identity.EntityFramework;
using Models;
using Models.Bancos.Gerenciador;
using Models.Configuracao;
using Models.dbo;
using Models.Financeiro;
using Models.Gerencia;
using Models.Seguranca;
using Repository.Gerenciador;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.SqlClient;
using System.Linq;
using System.Security;
using ViewModels.Financeiro;
using Deployment;
using RestSharp;
using Models.Crm;
using ViewModels.Gerencia;
using ViewModels.Seguranca;
using Dispositivo = Models.Configuracao.Dispositivo;
using Estabelecimento = Models.dbo.Estabelecimento;

namespace Repository.Gerencia
{
    /// <summary>
    /// Works through the context field set up by the GenericRepository base. Every method reads and
    /// writes that one EntitiesContext, so a SaveChanges issued by any method here also persists
    /// whatever other changes are already pending on it, including changes made by other code
    /// sharing the same instance.
    /// </summary>
    public class AssinaturaRepository : GenericRepository<Assinatura>
    {
        /// <summary>
        /// The caller owns the context and its lifetime, and nothing in this class disposes it.
        /// Methods that talk to a customer database open their own SqlConnection instead of reusing
        /// the context's connection.
        /// </summary>
        public AssinaturaRepository(EntitiesContext context)
           : base(context)
        {
        }

        /// <summary>
        /// Returns the subscriptions whose Inicio falls on any day from inicio through fim
        /// inclusive, ignoring the time parts of both arguments. Conclusao plays no part, so
        /// subscriptions that started earlier but are still running are not included. If fim's day
        /// is before inicio's, the range is empty and an empty list comes back.
        /// </summary>
        public IList<Assinatura> GetPorPeriodo(DateTime inicio, DateTime fim)
        {
            // Truncates inicio to midnight by printing it as text and parsing it back, so the
            // result depends on the current culture reading dd/MM/yyyy day-first. For example, a
            // start at 14:30 on some day becomes 00:00:00.000 of that same day.
            var dataInicio = Convert.ToDateTime(inicio.ToString("dd/MM/yyyy 00:00:00.000"));
            // Stretches fim to the last value SQL Server's datetime type can store before
            // midnight. That type keeps time in steps of roughly 3 ms, so .997 stays on the same
            // day while .999 would round up to the next one. A fim at 09:00 therefore still covers
            // its entire day.
            var datafim = Convert.ToDateTime(fim.ToString("dd/MM/yyyy 23:59:59.997"));

            // Entity Framework translates CompareTo inside the expression into SQL >= and <=
            // comparisons, so both bounds are inclusive and the filter runs in the database.
            // ToList materialises the rows immediately instead of returning a deferred query.
            return context.Assinatura.Where(x => x.Inicio.CompareTo(dataInicio) >= 0 && x.Inicio.CompareTo(datafim) <= 0).ToList();
        }

        /// <summary>
        /// Looks up a participant's subscription by the participant's PessoaID and returns null
        /// when there is none. If several subscriptions share the same PessoaID, the query has no
        /// ordering, so which one comes back is up to the database.
        /// </summary>
        public Assinatura ObterPorParticipante(long pessoaId)
        {
            return context.Assinatura.FirstOrDefault(x => x.PessoaID == pessoaId);
        }

        /// <summary>
        /// Ends a subscription: it stamps Conclusao and a log entry on the tracked entity, then
        /// asks the customer database to deactivate the company's license. It throws when the
        /// destination company cannot be found by EmpresaGUID or when the update touches no rows,
        /// and in both cases it skips SaveChanges. The local Conclusao and log are therefore
        /// written only after the remote deactivation reported at least one affected row. The
        /// usuario argument only supplies the log's UsuarioID.
        /// </summary>
        public bool Desativar(Assinatura assinatura, Usuario usuario, string connectionString)
        {
            try
            {
                bool operacao = false;

                // Set before any remote work so the timestamp exists on the entity in memory, but
                // it only reaches the database through the SaveChanges call at the end of the
                // successful path.
                assinatura.Conclusao = DateTime.Now;
                // Adding the log through the navigation collection lets Entity Framework insert it
                // together with the entity on the next SaveChanges. The AssinaturaID copied here
                // is already valid because the subscription exists.
                var log = new AssinaturaLog
                {
                    AssinaturaID = assinatura.ID,
                    UsuarioID = usuario.Id,
                    Inclusao = DateTime.Now,
                    GUID = Guid.NewGuid(),
                    Descricao = "Desativando"
                };

                assinatura.AssinaturaLog.Add(log);

                // BaseDados must be loaded and non-null. Its Conexao column is stored encoded and
                // is decoded here before being merged into the caller's connection string. A null
                // BaseDados raises a NullReferenceException that the catch below rewraps.
                var banco = Infra.Security.Cryptography.Decodificar(assinatura.BaseDados.Conexao);
                // Takes the second semicolon-separated segment of the caller's connection string
                // as the login; for "Server=a;User ID=b;Password=c" that is "User ID=b". The
                // segment order of the incoming string therefore matters, and a string without any
                // semicolon makes the index throw.
                var login = connectionString.Split(';')[1];

                // ConfiguracaoConexao combines the original string, the decoded value and the
                // login segment into the string used to reach the customer database. The caller's
                // original string is not used to connect after this point.
                connectionString = ConfiguracaoConexao(connectionString, banco, login);
                // Appended with no leading separator, so the string returned by
                // ConfiguracaoConexao must end in a semicolon for SqlConnection to parse this
                // keyword. Connection Timeout limits only the wait for Open, here 120 seconds
                // instead of the SqlClient default of 15. The other methods do not append it.
                connectionString += "Connection Timeout=120;";

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlCommand comando = new SqlCommand())
                    {
                        comando.Connection = connection;
                        // CommandTimeout limits each individual command and is separate from the
                        // connection timeout. It is counted in seconds, allowing up to six minutes
                        // for the lookup and six more for the update.
                        comando.CommandTimeout = 360; 

                        // The Deployment helpers return finished SQL text, not parameterised
                        // commands. This one selects the destination company row whose GUID equals
                        // the subscription's EmpresaGUID, the key every method in this class uses
                        // to reach the customer's company.
                        string cmdSql = ImplantacaoEmpresa.Select(assinatura.EmpresaGUID);
                        comando.CommandText = cmdSql;

                        var dr = comando.ExecuteReader();

                        int destinoId = 0;

                        // If the select returns several rows, each one overwrites destinoId, so
                        // the last row read wins. A NULL ID reads as 0, which the check below
                        // treats the same as no row at all.
                        while (dr.Read())
                        {
                            destinoId = dr["ID"] == DBNull.Value ? 0 : Convert.ToInt32(dr["ID"]);
                        }

                        // The reader must be closed before the same command and connection run
                        // another statement. On a connection without multiple active result sets,
                        // SqlClient refuses a new execution while this reader is still open.
                        dr.Close();

                        if (destinoId != 0)
                        {
                            comando.CommandText = ImplantacaoLicenca.Desativar(destinoId, DateTime.Now);
                            // Success is measured only by the affected-row count: zero rows counts
                            // as failure even though the statement itself ran without error.
                            operacao = comando.ExecuteNonQuery() > 0;
                        }
                        else
                        {
                            // Thrown inside the try, so the catch below catches it and rethrows it
                            // as a new Exception whose message is whatever
                            // InnerException.Exception produces from it.
                            throw new Exception("Cliente não encontrado na base de dados");
                        }

                        comando.Dispose();
                    }
                    connection.Close();
                    connection.Dispose();
                }

                // Raised after the connection block has ended. It also prevents SaveChanges, so
                // neither the Conclusao stamp nor the log row is written for a deactivation that
                // touched no rows.
                if (!operacao)
                    throw new Exception("Erro ao desativar cliente.");

                // Reached only after the remote update succeeded. If this save fails, the customer
                // database has already been changed and nothing here undoes that.
                context.SaveChanges();

                return operacao;
            }
            catch (Exception ex)
            {
                // The new exception carries only the message text and does not attach the original
                // as its InnerException. Callers see the message but not the original type or
                // stack trace.
                throw new Exception(InnerException.Exception(ex));
            }
        }

        /// <summary>
        /// Same flow as Desativar, but the remote statement comes from
        /// ImplantacaoPainelControle.AtivarMobile. Nothing on the subscription itself changes
        /// besides the added log entry. It throws when the company is missing or the update affects
        /// no rows, and skips SaveChanges in both cases.
        /// </summary>
        public bool AtivarMobile(Assinatura assinatura, Usuario usuario, string connectionString)
        {
            try
            {
                bool operacao = false;

                var log = new AssinaturaLog
                {
                    AssinaturaID = assinatura.ID,
                    UsuarioID = usuario.Id,
                    Inclusao = DateTime.Now,
                    GUID = Guid.NewGuid(),
                    Descricao = "Ativando Mobile"
                };

                assinatura.AssinaturaLog.Add(log);

                var banco = Infra.Security.Cryptography.Decodificar(assinatura.BaseDados.Conexao);
                var login = connectionString.Split(';')[1];

                // Unlike Desativar, no Connection Timeout is appended, so opening the connection
                // uses whatever the built string specifies or the SqlClient default of 15 seconds.
                connectionString = ConfiguracaoConexao(connectionString, banco, login);

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlCommand comando = new SqlCommand())
                    {
                        comando.Connection = connection;
                        comando.CommandTimeout = 360; 

                        string cmdSql = ImplantacaoEmpresa.Select(assinatura.EmpresaGUID);
                        comando.CommandText = cmdSql;

                        var dr = comando.ExecuteReader();

                        int destinoId = 0;

                        while (dr.Read())
                        {
                            destinoId = dr["ID"] == DBNull.Value ? 0 : Convert.ToInt32(dr["ID"]);
                        }

                        dr.Close();

                        if (destinoId != 0)
                        {
                            // Targets the destination company ID found above, not a license or
                            // establishment ID. The helper turns that ID into the update statement
                            // run next.
                            comando.CommandText = ImplantacaoPainelControle.AtivarMobile(destinoId);
                            operacao = comando.ExecuteNonQuery() > 0;
                        }
                        else
                        {
                            throw new Exception("Cliente não encontrado na base de dados");
                        }

                        comando.Dispose();
                    }
                    connection.Close();
                    connection.Dispose();
                }

                if (!operacao)
                    throw new Exception("Erro ao ativar.");

                // Persists only the 'Ativando Mobile' log entry, since nothing else on the
                // subscription was changed.
                context.SaveChanges();

                return operacao;
            }
            catch (Exception ex)
            {
                throw new Exception(InnerException.Exception(ex));
            }
        }

        /// <summary>
        /// Mirror image of AtivarMobile: it logs 'Desativando Mobile', resolves the destination
        /// company by EmpresaGUID and runs ImplantacaoPainelControle.DesativarMobile for it. The
        /// log is saved only when at least one row was updated. Conclusao is left untouched, so the
        /// subscription itself stays active locally.
        /// </summary>
        public bool DesativarMobile(Assinatura assinatura, Usuario usuario, string connectionString)
        {
            try
            {
                bool operacao = false;

                var log = new AssinaturaLog
                {
                    AssinaturaID = assinatura.ID,
                    UsuarioID = usuario.Id,
                    Inclusao = DateTime.Now,
                    GUID = Guid.NewGuid(),
                    Descricao = "Desativando Mobile"
                };

                assinatura.AssinaturaLog.Add(log);

                var banco = Infra.Security.Cryptography.Decodificar(assinatura.BaseDados.Conexao);
                var login = connectionString.Split(';')[1];

                connectionString = ConfiguracaoConexao(connectionString, banco, login);

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlCommand comando = new SqlCommand())
                    {
                        comando.Connection = connection;
                        comando.CommandTimeout = 360;

                        string cmdSql = ImplantacaoEmpresa.Select(assinatura.EmpresaGUID);
                        comando.CommandText = cmdSql;

                        var dr = comando.ExecuteReader();

                        int destinoId = 0;

                        while (dr.Read())
                        {
                            destinoId = dr["ID"] == DBNull.Value ? 0 : Convert.ToInt32(dr["ID"]);
                        }

                        dr.Close();

                        if (destinoId != 0)
                        {
                            comando.CommandText = ImplantacaoPainelControle.DesativarMobile(destinoId);
                            operacao = comando.ExecuteNonQuery() > 0;
                        }
                        else
                        {
                            throw new Exception("Cliente não encontrado na base de dados");
                        }

                        comando.Dispose();
                    }
                    connection.Close();
                    connection.Dispose();
                }

                if (!operacao)
                    throw new Exception("Erro ao desativar.");

                context.SaveChanges();

                return operacao;
            }
            catch (Exception ex)
            {
                throw new Exception(InnerException.Exception(ex));
            }
        }

        /// <summary>
        /// Switches the manifesto feature on or off for every establishment of the subscription's
        /// company. It reads the company and its establishments from the customer database,
        /// registers each of them through GerenciadorConfiguracaoRepository, which returns the IDs
        /// used there, and toggles the feature per establishment. Failures reported by those calls
        /// end the method early with Success false and their message, skipping SaveChanges, while
        /// unexpected exceptions are rethrown. A company with no establishments is still registered
        /// and the log is saved.
        /// </summary>
        public GenericSimpleResult AtivarDesativarManifesto(Assinatura assinatura, Usuario usuario, bool ativar, string connectionString)
        {
            var result = new GenericSimpleResult();
            try
            {
                var log = new AssinaturaLog
                {
                    AssinaturaID = assinatura.ID,
                    UsuarioID = usuario.Id,
                    Inclusao = DateTime.Now,
                    GUID = Guid.NewGuid()
                };

                // The description is the only part of the log that depends on the direction of the
                // switch; the rest of the entry is identical for both.
                if (ativar)
                    log.Descricao = "Ativando Manifesto";
                else
                    log.Descricao = "Desativando Manifesto";

                assinatura.AssinaturaLog.Add(log);

                var banco = Infra.Security.Cryptography.Decodificar(assinatura.BaseDados.Conexao);
                var login = connectionString.Split(';')[1];

                connectionString = ConfiguracaoConexao(connectionString, banco, login);

                // Declared outside the connection block because the destination company ID is
                // still needed after the connection closes. If no company row matches EmpresaGUID,
                // it stays 0 and is still passed on to the establishment query and to
                // CriaRetornaIdEmpresa.
                var empresaId = 0;

                // Collected in memory so the connection can be closed before the per-establishment
                // calls run against the Gerenciador context.
                List<Estabelecimento> estabelecimentos = new List<Estabelecimento>();

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlCommand comando = new SqlCommand())
                    {
                        comando.Connection = connection;
                        comando.CommandTimeout = 360;

                        var empresaSql = Deployment.ImplantacaoEmpresa.Select(assinatura.EmpresaGUID);
                        comando.CommandText = empresaSql;

                        var dr = comando.ExecuteReader();

                        while (dr.Read())
                        {
                            empresaId = dr["ID"] == DBNull.Value ? 0 : Convert.ToInt32(dr["ID"]);
                        }

                        dr.Close();

                        // Selects the establishments of the company found above. Unlike the
                        // single-ID lookups elsewhere, the loop below keeps every row returned
                        // instead of only the last one.
                        var estabelecimentosSql = ImplantacaoEstabelecimento.Select(empresaId);
                        comando.CommandText = estabelecimentosSql;

                        var drEst = comando.ExecuteReader();

                        while (drEst.Read())
                        {
                            // Maps each destination row with defaults for NULL columns: ID 0,
                            // empty Nome and CNPJ, and a freshly generated GUID. That GUID differs
                            // on every call, so an establishment lacking a GUID reaches
                            // CriaRetornaIdEstabelecimento under a new key each time.
                            var estabelecimento = new Estabelecimento
                            {
                                ID = drEst["ID"] == DBNull.Value ? 0 : Convert.ToInt64(drEst["ID"]),
                                GUID = drEst["GUID"] == DBNull.Value ? Guid.NewGuid() : Guid.Parse(drEst["GUID"].ToString()),
                                Nome = drEst["Nome"] == DBNull.Value ? "" : drEst["Nome"].ToString(),
                                CNPJ = drEst["CNPJ"] == DBNull.Value ? "" : drEst["CNPJ"].ToString(),
                            };

                            estabelecimentos.Add(estabelecimento);
                        }

                        drEst.Close();

                        comando.Dispose();
                    }
                    connection.Close();
                    connection.Dispose();
                }

                // The configuration repository is built over this repository's context.
                // GetContexto supplies a second context object that is passed explicitly into each
                // of its calls below.
                var configuracaoRepository = new GerenciadorConfiguracaoRepository(context);
                var contextoGerenciador = configuracaoRepository.GetContexto();

                // Requires the Pessoa and BaseDados navigations to be loaded. The company is
                // identified by the subscription's EmpresaGUID, the destination company ID, the
                // participant's name and the environment's GUID. On success, Result holds the ID
                // used as parent for every establishment registered below.
                var retEmpresa = configuracaoRepository.CriaRetornaIdEmpresa(assinatura.EmpresaGUID, empresaId, assinatura.Pessoa.Nome, assinatura.BaseDados.GUID, contextoGerenciador);

                if (!retEmpresa.Success)
                {
                    result.Message = retEmpresa.Message;
                    return result;
                }

                // Processes establishments in the order the destination query returned them and
                // stops at the first failure. Establishments earlier in the list have therefore
                // already been registered and switched when a later one fails.
                foreach (var estabelecimento in estabelecimentos)
                {
                    var retEstab = configuracaoRepository.CriaRetornaIdEstabelecimento(estabelecimento.GUID, retEmpresa.Result, estabelecimento.Nome, estabelecimento.ID, estabelecimento.CNPJCompletoSemMascara, contextoGerenciador);

                    if (!retEstab.Success)
                    {
                        result.Message = retEstab.Message;
                        return result;
                    }

                    // Receives the establishment ID returned by the registration call, not the
                    // destination database ID, together with the requested direction.
                    var retManifesto = configuracaoRepository.AtivaDesativaManifesto(retEstab.Result, ativar, contextoGerenciador);

                    if (!retManifesto.Success)
                    {
                        result.Message = retManifesto.Message;
                        return result;
                    }
                }

                // Reached only when every establishment succeeded, and saves the log entry added
                // at the start.
                context.SaveChanges();

                result.Success = true;
            }
            catch (Exception ex)
            {
                // Unlike the early returns, exceptions are not turned into a result message; they
                // are rethrown with the message produced by InnerException.Exception.
                throw new Exception(InnerException.Exception(ex));
            }
            return result;
        }

        /// <summary>
        /// Creates or re-provisions a subscription. Validation runs first and throws on the first
        /// missing field. For a new subscription (ID 0) it then builds modules, the first period
        /// and its per-license quantity rows and hands the graph to Novo. For new and existing
        /// subscriptions alike, it provisions the customer database through
        /// AtualizaBaseDadosCliente, links the returned user with an AssinaturaUsuario row and
        /// saves. All context work happens inside one transaction committed only at the end; the
        /// customer database changes are not part of it.
        /// </summary>
        public void Salvar(Assinatura assinatura, Usuario usuario, string connectionString)
        {
            // Disposing the transaction without reaching Commit rolls back every context save made
            // inside this block, which covers all the exits by exception below.
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    // Permission is checked only for users attached to a company; a user whose
                    // EmpresaID is 0 skips the check entirely. Otherwise the user's permission
                    // group must be authorised for the given route text.
                    if (usuario.EmpresaID != 0 && !(new AutorizacaoRepository(context).Autorizar(usuario.GrupoPermissaoID, "/Gerencia/Clientes/Visualizar")))
                        throw new Exception("Atenção: Você não tem autorização para esta ação");

                    // The required-field checks run in this order and the first failing one
                    // decides the message. Nothing has been changed on the context yet when they
                    // throw.
                    if (assinatura.PessoaID == 0)
                        throw new Exception("Campo Participante Obrigatório!");

                    if (!assinatura.BaseDadosID.HasValue || assinatura.BaseDadosID == 0)
                        throw new Exception("Campo Ambiente Obrigatório!");

                    if (string.IsNullOrEmpty(assinatura.UsuarioPrincipalEmail))
                        throw new Exception("Campo Email Obrigatório!");

                    if (string.IsNullOrEmpty(assinatura.UsuarioPrincipalNome))
                        throw new Exception("Campo Nome Obrigatório!");

                    // The caller must have selected at least one module; a new subscription gets
                    // one more module appended automatically further down.
                    if (!assinatura.AssinaturaModulo.Any())
                        throw new Exception("Nenhum módulo foi selecionado");

                    var ambiente = context.BaseDados.FirstOrDefault(f => f.ID == assinatura.BaseDadosID.Value);

                    if (ambiente == null)
                        throw new Exception("Base de dados não encontrada");

                    // Counts subscriptions already assigned to the chosen environment, including
                    // this one when it is already saved there. With QtdeClientes 10 and 10
                    // subscriptions present, 10 <= 10 and the save is refused. A QtdeClientes of 0
                    // disables the limit.
                    var qtdeTenants = context.Assinatura.Count(c => c.BaseDadosID != null && c.BaseDadosID == assinatura.BaseDadosID.Value);

                    if (ambiente.QtdeClientes != 0 && ambiente.QtdeClientes <= qtdeTenants)
                        throw new Exception("Limite de qtde de cliente no ambiente selecionado ultrapassdo");

                    // For a new subscription AssinaturaID is still 0 here. Adding the log through
                    // the navigation collection lets Entity Framework fill in the real key when
                    // the subscription is inserted.
                    var log1 = new AssinaturaLog
                    {
                        AssinaturaID = assinatura.ID,
                        UsuarioID = usuario.Id,
                        Inclusao = DateTime.Now,
                        GUID = Guid.NewGuid(),
                        Descricao = "Iniciando..."
                    };
                    assinatura.AssinaturaLog.Add(log1);

                    // A zero Valor means the subscription has no instalments, so any
                    // AssinaturaValor rows are deleted. The loop runs from the last index down to
                    // 0 so that, if each Remove also takes the row out of the navigation
                    // collection, the indexes still to be visited do not shift.
                    if (assinatura.Valor == 0)
                    {
                        for (int i = assinatura.AssinaturaValor.Count - 1; i >= 0; i--)
                            context.AssinaturaValor.Remove(assinatura.AssinaturaValor.ElementAt(i));
                    }
                    else
                    {
                        // Instalments must add up exactly to Valor. With Valor 300 and instalments
                        // of 100, 100 and 100 the check passes, while 100 and 150 give 250 and the
                        // save throws with both figures in the message.
                        decimal total = assinatura.AssinaturaValor.Sum(x => x.Total);
                        decimal totalRep = assinatura.AssinaturaValor.Sum(x => x.ValorRepresentante);

                        if (assinatura.Valor != total)
                            throw new Exception($"Valor Assinatura {assinatura.Valor} diferente do total das parcelas {total}");

                        foreach (var vencimento in assinatura.AssinaturaValor)
                        {
                            // DateTime.MinValue is the default of an unset non-nullable date, so
                            // an instalment whose due date was never filled in is rejected here.
                            if (vencimento.Vencimento == DateTime.MinValue)
                                throw new Exception("Campo Vencimento Obrigatório");
                        }
                    }

                    var pessoa = new Pessoa();

                    // Uses the loaded Pessoa navigation when present; otherwise it loads the
                    // participant by PessoaID and throws if no row exists. The participant
                    // supplies the company name, document and address sent to the customer
                    // database.
                    if (assinatura.Pessoa == null)
                    {
                        if (assinatura.PessoaID == 0)
                            throw new Exception("Campo Participante Obrigatório");

                        pessoa = context.Pessoa.FirstOrDefault(x => x.ID == assinatura.PessoaID);

                        if (pessoa == null)
                            throw new Exception("Participante não encontrado");
                    }
                    else
                    {
                        pessoa = assinatura.Pessoa;
                    }

                    // The establishment and user quantities are mandatory only when creating. An
                    // existing subscription can be saved with zero, because its quantity rows are
                    // not rebuilt here.
                    if (assinatura.EstabelecimentoQuantidade == 0 && assinatura.ID == 0)
                        throw new Exception("Digite a quantidade de estabelecimentos");

                    if (assinatura.UsuarioQuantidade == 0 && assinatura.ID == 0)
                        throw new Exception("Digite a quantidade de usuários");

                    // Wraps only the construction of a new subscription, so errors there are
                    // rethrown with the InnerException text before any remote provisioning starts.
                    try
                    {
                        if (assinatura.ID == 0)
                        {
                            // Every new subscription gets an extra module row with ModuloID 1 on
                            // top of the caller's selection; if the selection already contains
                            // ModuloID 1, that module appears twice. The loop then stamps the same
                            // start time on all modules.
                            var aux = new AssinaturaModulo { Inicio = DateTime.Now, ModuloID = 1 };
                            assinatura.AssinaturaModulo.Add(aux);
                            foreach (var modulo in assinatura.AssinaturaModulo)
                            {
                                modulo.Inicio = DateTime.Now;
                            }

                            assinatura.Inicio = DateTime.Now;
                            // EmpresaGUID is generated once here. From then on it is the only key
                            // used to find this subscription's company in the customer database,
                            // both in this method and in the others.
                            assinatura.GUID = Guid.NewGuid();
                            assinatura.EmpresaGUID = Guid.NewGuid();

                            foreach (var vencimento in assinatura.AssinaturaValor)
                            {
                                var conta = new Models.Financeiro.Conta();

                                conta.EmpresaID = usuario.EmpresaID;
                                conta.EstabelecimentoID = usuario.EstabelecimentoID;
                                conta.Tipo = (byte)Enumerador.Financeiro.ContaTipo.ContaPagar;
                                conta.PessoaID = assinatura.PessoaID;
                                conta.PessoaNome = pessoa.Nome;
                                conta.Situacao = 0;
                                conta.Emissao = vencimento.Vencimento;
                                conta.Vencimento = vencimento.Vencimento;
                                conta.Valor = vencimento.Valor;
                                conta.Total = vencimento.Valor;
                                conta.TotalConta = vencimento.Valor;
                                conta.Historico = "Licença de Uso";
                                conta.Parcela = 1;
                                conta.Parcelas = 1;

                                vencimento.ContaID = conta.ID;
                            }

                            // Opens the first period. For Tipo 1 or 2 it ends one month from now
                            // plus DiasCarencia days; a DiasCarencia of 7, for example, ends it
                            // one month and seven days after creation. Any other Tipo leaves
                            // Conclusao null, an open-ended period.
                            var aux2 = new AssinaturaPeriodo
                            {
                                Inicio = DateTime.Now,
                                Conclusao = assinatura.Tipo == 1 || assinatura.Tipo == 2 ? DateTime.Now.AddMonths(1).AddDays(assinatura.DiasCarencia) : (DateTime?)null
                            };

                            // Each license type gets a quantity-history row under the first
                            // period, carrying quantity, price and representative price.
                            // Establishment and desktop-user rows are always created, the others
                            // only when their quantity is positive, and IntegradorIPOS rows carry
                            // zero prices.
                            var aux3 = new AssinaturaHistoricoQtde
                            {
                                Inicio = DateTime.Now,
                                LicencaTipoID = (byte)LicencaTipo.Estabelecimento,
                                Qtde = assinatura.EstabelecimentoQuantidade,
                                Valor = assinatura.EstabelecimentoValor,
                                ValorRepresentante = assinatura.EstabelecimentoValorRepresentante
                            };
                            aux2.AssinaturaHistoricoQtde.Add(aux3);

                            var aux4 = new AssinaturaHistoricoQtde
                            {
                                Inicio = DateTime.Now,
                                LicencaTipoID = (byte)LicencaTipo.UsuarioDesktop,
                                Qtde = assinatura.UsuarioQuantidade,
                                Valor = assinatura.UsuarioValor,
                                ValorRepresentante = assinatura.UsuarioValorRepresentante
                            };
                            aux2.AssinaturaHistoricoQtde.Add(aux4);

                            if (assinatura.PDVWebQuantidade > 0)
                            {
                                var aux5 = new AssinaturaHistoricoQtde
                                {
                                    Inicio = DateTime.Now,
                                    LicencaTipoID = (byte)LicencaTipo.PDV_Web,
                                    Qtde = assinatura.PDVWebQuantidade,
                                    Valor = assinatura.PDVWebValor,
                                    ValorRepresentante = assinatura.PDVWebValorRepresentante
                                };
                                aux2.AssinaturaHistoricoQtde.Add(aux5);
                            }

                            if (assinatura.PDVDesktopQuantidade > 0)
                            {
                                var aux6 = new AssinaturaHistoricoQtde
                                {
                                    Inicio = DateTime.Now,
                                    LicencaTipoID = (byte)LicencaTipo.PDVDesktop,
                                    Qtde = assinatura.PDVDesktopQuantidade,
                                    Valor = assinatura.PDVDesktopValor,
                                    ValorRepresentante = assinatura.PDVDesktopValorRepresentante
                                };
                                aux2.AssinaturaHistoricoQtde.Add(aux6);
                            }

                            if (assinatura.PDVMobileQuantidade > 0)
                            {
                                var aux7 = new AssinaturaHistoricoQtde
                                {
                                    Inicio = DateTime.Now,
                                    LicencaTipoID = (byte)LicencaTipo.PDVMobile,
                                    Qtde = assinatura.PDVMobileQuantidade,
                                    Valor = assinatura.PDVMobileValor,
                                    ValorRepresentante = assinatura.PDVMobileValorRepresentante
                                };
                                aux2.AssinaturaHistoricoQtde.Add(aux7);
                            }

                            if (assinatura.MyHouseQuantidade > 0)
                            {
                                var aux7 = new AssinaturaHistoricoQtde
                                {
                                    Inicio = DateTime.Now,
                                    LicencaTipoID = (byte)LicencaTipo.MyHouse,
                                    Qtde = assinatura.MyHouseQuantidade,
                                    Valor = assinatura.MyHouseValor,
                                    ValorRepresentante = assinatura.MyHouseValorRepresentante
                                };
                                aux2.AssinaturaHistoricoQtde.Add(aux7);
                            }

                            if (assinatura.IntegradorIPOSQuantidade > 0)
                            {
                                var aux7 = new AssinaturaHistoricoQtde
                                {
                                    Inicio = DateTime.Now,
                                    LicencaTipoID = (byte)LicencaTipo.IntegradorIPOS,
                                    Qtde = assinatura.IntegradorIPOSQuantidade,
                                    Valor = 0,
                                    ValorRepresentante = 0
                                };
                                aux2.AssinaturaHistoricoQtde.Add(aux7);
                            }

                            // The period, with its quantity rows, is attached before Novo so that
                            // the whole graph is added together with the subscription.
                            assinatura.AssinaturaPeriodo.Add(aux2);
                            Novo(assinatura);
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(InnerException.Exception(ex));
                    }

                    try
                    {
                        // Runs the lookup-then-insert provisioning against the customer database
                        // and returns the Id of the company's principal user there, which is
                        // recorded locally below.
                        string idUsuario = AtualizaBaseDadosCliente(assinatura, pessoa, ambiente, connectionString);

                        // A new link row is added on every Salvar call, so re-saving an existing
                        // subscription adds another AssinaturaUsuario for the same user Id.
                        var usuarioAssinatura = new AssinaturaUsuario
                        {
                            GUID = Guid.NewGuid(),
                            Inclusao = DateTime.Now,
                            UsuarioEmail = assinatura.UsuarioPrincipalEmail,
                            UsuarioID = idUsuario
                        };
                        assinatura.AssinaturaUsuario.Add(usuarioAssinatura);

                        // SaveChangesBasic persists the graph inside the still-open transaction;
                        // nothing is final until Commit.
                        context.SaveChangesBasic();
                    }
                    catch (Exception ex)
                    {
                        // The message depends on whether the subscription still has ID 0 and
                        // includes only the inner message text.
                        if (assinatura.ID == 0)
                            throw new Exception("Cliente criado com sucesso, mas ocorreu erro ao criar o cliente na base de dados destino: " + ex.Message);
                        else
                            throw new Exception("Ocorreu erro ao criar o cliente na base de dados destino: " + ex.Message);
                    }

                    // Reached only after validation, construction, provisioning and the save have
                    // all succeeded. Any earlier throw leaves the transaction uncommitted, so the
                    // context work is rolled back, while statements already run on the customer
                    // database remain.
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    throw new Exception(InnerException.Exception(ex));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Extends a subscription by a new period of diasLicenca days, both locally and in the
        /// customer database, and reactivates the license there. The default is 30 days and the
        /// maximum 255, since the parameter is a byte. Local changes are saved only after the
        /// remote insert and activation have run.
        /// </summary>
        public void AddLicenca(Assinatura assinatura, Usuario usuario, string connectionString, byte diasLicenca = 30)
        {
            try
            {
                if (usuario.EmpresaID != 0 && !(new AutorizacaoRepository(context).Autorizar(usuario.GrupoPermissaoID, "/Gerencia/Clientes/Visualizar")))
                    throw new Exception("Atenção: Você não tem autorização para esta ação");

                // Only assinatura.ID is used to find the stored entity; every change below is made
                // on the loaded instance.
                var licencaDb = context.Assinatura.FirstOrDefault(x => x.ID == assinatura.ID);

                if (licencaDb == null)
                    throw new Exception("Licença não encontrada");

                // Clearing Conclusao undoes an earlier Desativar on the local record.
                licencaDb.Conclusao = null;

                var log = new AssinaturaLog
                {
                    AssinaturaID = assinatura.ID,
                    UsuarioID = usuario.Id,
                    Inclusao = DateTime.Now,
                    GUID = Guid.NewGuid(),
                    Descricao = "Adicionando Licença"
                };

                licencaDb.AssinaturaLog.Add(log);

                // Picks the period with the latest Inicio as the one to extend from. The
                // subscription must already have at least one period, since the next statement
                // reads Conclusao from this result.
                var licencaPeriodoAtivo = licencaDb.AssinaturaPeriodo.OrderByDescending(x => x.Inicio).FirstOrDefault();

                var periodo = new AssinaturaPeriodo
                {
                    GUID = Guid.NewGuid(),
                    Inicio = licencaPeriodoAtivo.Conclusao == null ? DateTime.Now : licencaPeriodoAtivo.Conclusao.Value.AddDays(1)
                };
                periodo.Conclusao = periodo.Inicio.AddDays(diasLicenca);

                licencaDb.AssinaturaPeriodo.Add(periodo);

                var banco = Infra.Security.Cryptography.Decodificar(licencaDb.BaseDados.Conexao);
                var login = connectionString.Split(';')[1];

                connectionString = ConfiguracaoConexao(connectionString, banco, login);

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlCommand comando = new SqlCommand())
                    {
                        comando.Connection = connection;
                        comando.CommandTimeout = 360; 

                        string cmdSql = Deployment.ImplantacaoEmpresa.Select(licencaDb.EmpresaGUID);
                        comando.CommandText = cmdSql;

                        var dr = comando.ExecuteReader();

                        int destinoId = 0;

                        while (dr.Read())
                        {
                            destinoId = dr["ID"] == DBNull.Value ? 0 : Convert.ToInt32(dr["ID"]);
                        }

                        dr.Close();

                        // The company and its license must already exist remotely. This method
                        // does not create them; that is done by AtualizaBaseDadosCliente.
                        if (destinoId == 0)
                        {
                            throw new Exception("Empresa destino não encontrado");
                        }

                        long destinoLicencaId = 0;

                        string cmdSqlDestinoLicenca = ImplantacaoLicenca.Select(destinoId);
                        comando.CommandText = cmdSqlDestinoLicenca;

                        var drDestLicenca = comando.ExecuteReader();

                        // As with the company lookup, the last row returned wins if the company
                        // has more than one license row.
                        while (drDestLicenca.Read())
                        {
                            destinoLicencaId = drDestLicenca["ID"] == DBNull.Value ? 0 : Convert.ToInt64(drDestLicenca["ID"]);
                        }

                        drDestLicenca.Close();

                        if (destinoLicencaId == 0)
                            throw new Exception("Licença destino não encontrado");

                       
                        // The end date is sent as a quoted date-only literal, so the remote side
                        // drops the time of day of Conclusao while the local row keeps it.
                        string conclusao = periodo.Conclusao == null ? "NULL" : "'" + periodo.Conclusao.Value.ToString("yyyy-MM-dd") + "'";                        
                        // The remote period reuses the local period's GUID, and
                        // AddUsuarioEstabelecimentoOutros and AtualizaBaseDadosCliente later find
                        // it by that same GUID.
                        string cmdSqlDestinoHistorico = ImplantacaoLicencaPeriodo.Insert(destinoLicencaId, periodo.Inicio, conclusao, periodo.GUID);
                        comando.CommandText = cmdSqlDestinoHistorico;
                        comando.ExecuteNonQuery();

                        // Activation is addressed by the destination company ID, not by the
                        // license ID found above, and its affected-row count is not checked.
                        string cmdSqlDestinoAtiva = ImplantacaoLicenca.Ativar(destinoId);
                        comando.CommandText = cmdSqlDestinoAtiva;
                        comando.ExecuteNonQuery();
                    }
                }

                // Saves the cleared Conclusao, the log and the new period only after both remote
                // statements have run.
                context.SaveChanges();
            }
            catch (Exception ex)
            {
                throw new Exception(InnerException.Exception(ex));
            }
        }

        /// <summary>
        /// Replaces the subscription's active module set. Every open local module is closed with
        /// the current time, and a new module row with a fresh GUID is added for each module in
        /// assinatura.AssinaturaModulo, copying its prices. The customer database gets the same
        /// treatment: its active modules are closed and the new ones inserted. The saved entity is
        /// reloaded by ID.
        /// </summary>
        public void AddModulo(Assinatura assinatura, Usuario usuario, string connectionString)
        {
            try
            {
                if (usuario.EmpresaID != 0 && !(new AutorizacaoRepository(context).Autorizar(usuario.GrupoPermissaoID, "/Gerencia/Clientes/Visualizar")))
                    throw new Exception("Atenção: Você não tem autorização para esta ação");

                var licencaDb = context.Assinatura.FirstOrDefault(x => x.ID == assinatura.ID);

                if (licencaDb == null)
                    throw new Exception("Licença não encontrada");

                var log = new AssinaturaLog
                {
                    AssinaturaID = assinatura.ID,
                    UsuarioID = usuario.Id,
                    Inclusao = DateTime.Now,
                    GUID = Guid.NewGuid(),
                    Descricao = "Adicionando Módulos"
                };

                licencaDb.AssinaturaLog.Add(log);

                var aux = new AssinaturaModulo { Inicio = DateTime.Now, ModuloID = 1 };
                licencaDb.AssinaturaModulo.Add(aux);

                // Closes every module that is still open on the reloaded entity at this point, so
                // that afterwards only the modules added in the next loop remain open.
                foreach (var modulo in licencaDb.AssinaturaModulo.Where(x => !x.Conclusao.HasValue))
                {
                    modulo.Conclusao = DateTime.Now;
                }

                // The argument's modules are read only for ModuloID and prices. New rows with new
                // GUIDs are created, so the closed history rows stay as they are.
                foreach (var modulo in assinatura.AssinaturaModulo)
                {
                    var auxModulo = new AssinaturaModulo
                    {
                        GUID = Guid.NewGuid(),
                        ModuloID = modulo.ModuloID,
                        Inicio = DateTime.Now,
                        Valor = modulo.Valor,
                        ValorRepresentante = modulo.ValorRepresentante
                    };
                    licencaDb.AssinaturaModulo.Add(auxModulo);
                }

                var banco = Infra.Security.Cryptography.Decodificar(licencaDb.BaseDados.Conexao);
                var login = connectionString.Split(';')[1];

                connectionString = ConfiguracaoConexao(connectionString, banco, login);

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlCommand comando = new SqlCommand())
                    {
                        comando.Connection = connection;
                        comando.CommandTimeout = 360; 

                        string cmdSql = ImplantacaoEmpresa.Select(licencaDb.EmpresaGUID);
                        comando.CommandText = cmdSql;

                        var dr = comando.ExecuteReader();

                        int destinoId = 0;

                        while (dr.Read())
                        {
                            destinoId = dr["ID"] == DBNull.Value ? 0 : Convert.ToInt32(dr["ID"]);
                        }

                        dr.Close();

                        if (destinoId == 0)
                        {
                            throw new Exception("Empresa destino não encontrado");
                        }

                        long destinoLicencaId = 0;

                        string cmdSqlDestinoLicenca = ImplantacaoLicenca.Select(destinoId);
                        comando.CommandText = cmdSqlDestinoLicenca;

                        var drDestLicenca = comando.ExecuteReader();

                        while (drDestLicenca.Read())
                        {
                            destinoLicencaId = drDestLicenca["ID"] == DBNull.Value ? 0 : Convert.ToInt64(drDestLicenca["ID"]);
                        }

                        drDestLicenca.Close();

                        if (destinoLicencaId == 0)
                            throw new Exception("Licença destino não encontrado");

                        // Closes the company license's active modules on the remote side with the
                        // current time before the new ones are inserted, mirroring the local loop
                        // above.
                        string cmdSqlDestinoFinalizaModulos = ImplantacaoLicencaModulo.UpdateFinalizaModulosAtivos(destinoLicencaId, DateTime.Now);
                        comando.CommandText = cmdSqlDestinoFinalizaModulos;
                        comando.ExecuteNonQuery();

                        // At this point the still-open local modules are exactly the ones added
                        // from the argument. Each is looked up remotely by GUID and inserted only
                        // when missing, so a repeated run does not duplicate rows.
                        foreach (var modulo in licencaDb.AssinaturaModulo.Where(x =>  !x.Conclusao.HasValue))
                        {
                            long destinoModuloId = 0;

                            string cmdSqlDestinoHistoricoSel = ImplantacaoLicencaModulo.Select(modulo.GUID);
                            comando.CommandText = cmdSqlDestinoHistoricoSel;

                            var drDestLicencaHistSel = comando.ExecuteReader();

                            while (drDestLicencaHistSel.Read())
                            {
                                destinoModuloId = drDestLicencaHistSel["ID"] == DBNull.Value ? 0 : Convert.ToInt64(drDestLicencaHistSel["ID"]);
                            }

                            drDestLicencaHistSel.Close();

                            if (destinoModuloId == 0)
                            {
                                string cmdSqlDestinoHistorico = ImplantacaoLicencaModulo.Insert(destinoLicencaId, modulo.ModuloID, modulo.Inicio, modulo.GUID);
                                comando.CommandText = cmdSqlDestinoHistorico;
                                comando.ExecuteNonQuery();
                            }
                        }
                    }
                }

                // Saves the closed modules, the new module rows and the log after the remote
                // statements have run.
                context.SaveChanges();
            }
            catch (Exception ex)
            {
                throw new Exception(InnerException.Exception(ex));
            }
        }

        /// <summary>
        /// Brings each license type's quantity in the subscription's last period in line with the
        /// quantities requested in assinatura. For each type, an open history row is created when
        /// none exists and a positive quantity was requested, or changed when the requested
        /// quantity differs; unchanged types are skipped. Each collected row is then closed and
        /// replaced by a new open row, both locally and in the customer database, and everything is
        /// saved at the end.
        /// </summary>
        public void AddUsuarioEstabelecimentoOutros(Assinatura assinatura, Usuario usuario, string connectionString)
        {
            try
            {
                if (usuario.EmpresaID != 0 && !(new AutorizacaoRepository(context).Autorizar(usuario.GrupoPermissaoID, "/Gerencia/Clientes/Visualizar")))
                    throw new Exception("Atenção: Você não tem autorização para esta ação");

                var licencaDb = context.Assinatura.FirstOrDefault(x => x.ID == assinatura.ID);

                if (licencaDb == null)
                    throw new Exception("Licença não encontrada");

                var log = new AssinaturaLog
                {
                    AssinaturaID = assinatura.ID,
                    UsuarioID = usuario.Id,
                    Inclusao = DateTime.Now,
                    GUID = Guid.NewGuid(),
                    Descricao = "Adicionando Usuários, Estabelecimentos e Outros aplicativos"
                };

                licencaDb.AssinaturaLog.Add(log);

                // Takes the last period in the order of the loaded collection, not by Inicio as
                // AddLicenca does. The period must also exist remotely under the same GUID.
                var licencaPeriodoAtivo = licencaDb.AssinaturaPeriodo.LastOrDefault();

                // Without a period there is nothing to attach quantity rows to, so the method
                // stops before opening a connection to the customer database.
                if (licencaPeriodoAtivo == null)
                    throw new Exception("Período não encontrado");

                var banco = Infra.Security.Cryptography.Decodificar(licencaDb.BaseDados.Conexao);
                var login = connectionString.Split(';')[1];

                connectionString = ConfiguracaoConexao(connectionString, banco, login);

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlCommand comando = new SqlCommand())
                    {
                        comando.Connection = connection;
                        comando.CommandTimeout = 360; 

                        string cmdSql = Deployment.ImplantacaoEmpresa.Select(licencaDb.EmpresaGUID);
                        comando.CommandText = cmdSql;

                        var dr = comando.ExecuteReader();

                        int destinoId = 0;

                        while (dr.Read())
                        {
                            destinoId = dr["ID"] == DBNull.Value ? 0 : Convert.ToInt32(dr["ID"]);
                        }

                        dr.Close();

                        if (destinoId == 0)
                        {
                            throw new Exception("Empresa destino não encontrado");
                        }

                        long destinoLicencaId = 0;

                        string cmdSqlDestinoLicenca = ImplantacaoLicenca.Select(destinoId);
                        comando.CommandText = cmdSqlDestinoLicenca;

                        var drDestLicenca = comando.ExecuteReader();

                        while (drDestLicenca.Read())
                        {
                            destinoLicencaId = drDestLicenca["ID"] == DBNull.Value ? 0 : Convert.ToInt64(drDestLicenca["ID"]);
                        }

                        drDestLicenca.Close();

                        if (destinoLicencaId == 0)
                            throw new Exception("Licença destino não encontrado");

                        long destinoLicencaPeriodoId = 0;

                        // The remote period is found by the local period's GUID, which works
                        // because the methods here insert periods remotely under their local GUID.
                        string cmdSqlDestinoLicencaPerSel = ImplantacaoLicencaPeriodo.Select(licencaPeriodoAtivo.GUID);
                        comando.CommandText = cmdSqlDestinoLicencaPerSel;

                        var drDestLicencaPerSel = comando.ExecuteReader();

                        while (drDestLicencaPerSel.Read())
                        {
                            destinoLicencaPeriodoId = drDestLicencaPerSel["ID"] == DBNull.Value ? 0 : Convert.ToInt64(drDestLicencaPerSel["ID"]);
                        }

                        drDestLicencaPerSel.Close();

                        // Quantity rows are inserted under this remote period, so it must exist
                        // before any of them is processed.
                        if (destinoLicencaPeriodoId == 0)
                            throw new Exception("Licença Periodo destino não encontrado");

                        // Collects only the license types whose quantity is being created or
                        // changed; each entry is processed in the loop further down.
                        var qtdes = new List<AssinaturaHistoricoQtde>();

                        // A type's open row is the one without Conclusao. A type with no open row
                        // and a requested quantity of 0 is left alone. An existing row whose
                        // quantity is requested as 0 is still replaced, leaving an open row with
                        // Qtde 0.
                        var qtdeEstabelecimento = licencaPeriodoAtivo.AssinaturaHistoricoQtde
                            .FirstOrDefault(x => !x.Conclusao.HasValue && x.LicencaTipoID == (byte)LicencaTipo.Estabelecimento);

                        // A new row gets a GUID but no Inicio and is never added to the period. It
                        // only carries the requested values into the replacement step below.
                        if (qtdeEstabelecimento == null && assinatura.EstabelecimentoQuantidade > 0)
                        {
                            qtdeEstabelecimento = new AssinaturaHistoricoQtde();
                            qtdeEstabelecimento.GUID = Guid.NewGuid();
                            qtdeEstabelecimento.LicencaTipoID = (byte)LicencaTipo.Estabelecimento;
                            qtdeEstabelecimento.Qtde = assinatura.EstabelecimentoQuantidade;
                            qtdeEstabelecimento.Valor = assinatura.EstabelecimentoValor;
                            qtdeEstabelecimento.ValorRepresentante = assinatura.EstabelecimentoValorRepresentante;
                            qtdes.Add(qtdeEstabelecimento);
                        }
                        else if (qtdeEstabelecimento != null && qtdeEstabelecimento.Qtde != assinatura.EstabelecimentoQuantidade)
                        {
                            // The existing tracked row has its quantity and prices overwritten in
                            // memory before being collected, so the replacement step copies the
                            // requested values from it.
                            qtdeEstabelecimento.Qtde = assinatura.EstabelecimentoQuantidade;
                            qtdeEstabelecimento.Valor = assinatura.EstabelecimentoValor;
                            qtdeEstabelecimento.ValorRepresentante = assinatura.EstabelecimentoValorRepresentante;
                            qtdes.Add(qtdeEstabelecimento);
                        }

                        var qtdeUsuario = licencaPeriodoAtivo.AssinaturaHistoricoQtde
                            .FirstOrDefault(x => !x.Conclusao.HasValue && x.LicencaTipoID == (byte)LicencaTipo.UsuarioDesktop);

                        if (qtdeUsuario == null && assinatura.UsuarioQuantidade > 0)
                        {
                            qtdeUsuario = new AssinaturaHistoricoQtde();
                            qtdeUsuario.GUID = Guid.NewGuid();
                            qtdeUsuario.LicencaTipoID = (byte)LicencaTipo.UsuarioDesktop;
                            qtdeUsuario.Qtde = assinatura.UsuarioQuantidade;
                            qtdeUsuario.Valor = assinatura.UsuarioValor;
                            qtdeUsuario.ValorRepresentante = assinatura.UsuarioValorRepresentante;
                            qtdes.Add(qtdeUsuario);
                        }
                        else if (qtdeUsuario != null && qtdeUsuario.Qtde != assinatura.UsuarioQuantidade)
                        {
                            qtdeUsuario.Qtde = assinatura.UsuarioQuantidade;
                            qtdeUsuario.Valor = assinatura.UsuarioValor;
                            qtdeUsuario.ValorRepresentante = assinatura.UsuarioValorRepresentante;
                            qtdes.Add(qtdeUsuario);
                        }

                        var qtdeDesktop = licencaPeriodoAtivo.AssinaturaHistoricoQtde
                            .FirstOrDefault(x => !x.Conclusao.HasValue && x.LicencaTipoID == (byte)LicencaTipo.PDVDesktop);

                        if (qtdeDesktop == null && assinatura.PDVDesktopQuantidade > 0)
                        {
                            qtdeDesktop = new AssinaturaHistoricoQtde();
                            qtdeDesktop.GUID = Guid.NewGuid();
                            qtdeDesktop.LicencaTipoID = (byte)LicencaTipo.PDVDesktop;
                            qtdeDesktop.Qtde = assinatura.PDVDesktopQuantidade;
                            qtdeDesktop.Valor = assinatura.PDVDesktopValor;
                            qtdeDesktop.ValorRepresentante = assinatura.PDVDesktopValorRepresentante;
                            qtdes.Add(qtdeDesktop);
                        }
                        else if (qtdeDesktop != null && qtdeDesktop.Qtde != assinatura.PDVDesktopQuantidade)
                        {
                            qtdeDesktop.Qtde = assinatura.PDVDesktopQuantidade;
                            qtdeDesktop.Valor = assinatura.PDVDesktopValor;
                            qtdeDesktop.ValorRepresentante = assinatura.PDVDesktopValorRepresentante;
                            qtdes.Add(qtdeDesktop);
                        }

                        var qtdePdvWeb = licencaPeriodoAtivo.AssinaturaHistoricoQtde
                            .FirstOrDefault(x => !x.Conclusao.HasValue && x.LicencaTipoID == (byte)LicencaTipo.PDV_Web);

                        if (qtdePdvWeb == null && assinatura.PDVWebQuantidade > 0)
                        {
                            qtdePdvWeb = new AssinaturaHistoricoQtde();
                            qtdePdvWeb.GUID = Guid.NewGuid();
                            qtdePdvWeb.LicencaTipoID = (byte)LicencaTipo.PDV_Web;
                            qtdePdvWeb.Qtde = assinatura.PDVWebQuantidade;
                            qtdePdvWeb.Valor = assinatura.PDVWebValor;
                            qtdePdvWeb.ValorRepresentante = assinatura.PDVWebValorRepresentante;
                            qtdes.Add(qtdePdvWeb);
                        }
                        else if (qtdePdvWeb != null && qtdePdvWeb.Qtde != assinatura.PDVWebQuantidade)
                        {
                            qtdePdvWeb.Qtde = assinatura.PDVWebQuantidade;
                            qtdePdvWeb.Valor = assinatura.PDVWebValor;
                            qtdePdvWeb.ValorRepresentante = assinatura.PDVWebValorRepresentante;
                            qtdes.Add(qtdePdvWeb);
                        }


                        var qtdePdvMobile = licencaPeriodoAtivo.AssinaturaHistoricoQtde
                            .FirstOrDefault(x => !x.Conclusao.HasValue && x.LicencaTipoID == (byte)LicencaTipo.PDVMobile);

                        if (qtdePdvMobile == null && assinatura.PDVMobileQuantidade > 0)
                        {
                            qtdePdvMobile = new AssinaturaHistoricoQtde();
                            qtdePdvMobile.GUID = Guid.NewGuid();
                            qtdePdvMobile.LicencaTipoID = (byte)LicencaTipo.PDVMobile;
                            qtdePdvMobile.Qtde = assinatura.PDVMobileQuantidade;
                            qtdePdvMobile.Valor = assinatura.PDVMobileValor;
                            qtdePdvMobile.ValorRepresentante = assinatura.PDVMobileValorRepresentante;
                            qtdes.Add(qtdePdvMobile);
                        }
                        else if (qtdePdvMobile != null && qtdePdvMobile.Qtde != assinatura.PDVMobileQuantidade)
                        {
                            qtdePdvMobile.Qtde = assinatura.PDVMobileQuantidade;
                            qtdePdvMobile.Valor = assinatura.PDVMobileValor;
                            qtdePdvMobile.ValorRepresentante = assinatura.PDVMobileValorRepresentante;
                            qtdes.Add(qtdePdvMobile);
                        }

                        var qtdeMyHouse = licencaPeriodoAtivo.AssinaturaHistoricoQtde
                            .FirstOrDefault(x => !x.Conclusao.HasValue && x.LicencaTipoID == (byte)LicencaTipo.MyHouse);

                        if (qtdeMyHouse == null && assinatura.MyHouseQuantidade > 0)
                        {
                            qtdeMyHouse = new AssinaturaHistoricoQtde();
                            qtdeMyHouse.GUID = Guid.NewGuid();
                            qtdeMyHouse.LicencaTipoID = (byte)LicencaTipo.MyHouse;
                            qtdeMyHouse.Qtde = assinatura.MyHouseQuantidade;
                            qtdeMyHouse.Valor = assinatura.MyHouseValor;
                            qtdeMyHouse.ValorRepresentante = assinatura.MyHouseValorRepresentante;
                            qtdes.Add(qtdeMyHouse);
                        }
                        else if (qtdeMyHouse != null && qtdeMyHouse.Qtde != assinatura.MyHouseQuantidade)
                        {
                            qtdeMyHouse.Qtde = assinatura.MyHouseQuantidade;
                            qtdeMyHouse.Valor = assinatura.MyHouseValor;
                            qtdeMyHouse.ValorRepresentante = assinatura.MyHouseValorRepresentante;
                            qtdes.Add(qtdeMyHouse);
                        }

                        var qtdeIPOS = licencaPeriodoAtivo.AssinaturaHistoricoQtde
                            .FirstOrDefault(x => !x.Conclusao.HasValue && x.LicencaTipoID == (byte)LicencaTipo.IntegradorIPOS);

                        // IntegradorIPOS quantities are tracked with zero prices whatever prices
                        // the argument carries, and so are the AutoAtendimento ones below.
                        if (qtdeIPOS == null && assinatura.IntegradorIPOSQuantidade > 0)
                        {
                            qtdeIPOS = new AssinaturaHistoricoQtde();
                            qtdeIPOS.GUID = Guid.NewGuid();
                            qtdeIPOS.LicencaTipoID = (byte)LicencaTipo.IntegradorIPOS;
                            qtdeIPOS.Qtde = assinatura.IntegradorIPOSQuantidade;
                            qtdeIPOS.Valor = 0;
                            qtdeIPOS.ValorRepresentante = 0;
                            qtdes.Add(qtdeIPOS);
                        }
                        else if (qtdeIPOS != null && qtdeIPOS.Qtde != assinatura.IntegradorIPOSQuantidade)
                        {
                            qtdeIPOS.Qtde = assinatura.IntegradorIPOSQuantidade;
                            qtdeIPOS.Valor = 0;
                            qtdeIPOS.ValorRepresentante = 0;
                            qtdes.Add(qtdeIPOS);
                        }

                        // Salvar builds no AutoAtendimento row, so for a subscription created
                        // there this method creates the first one once a positive quantity is
                        // requested.
                        var qtdeAutoAtendimento = licencaPeriodoAtivo.AssinaturaHistoricoQtde
                            .FirstOrDefault(x => !x.Conclusao.HasValue && x.LicencaTipoID == (byte)LicencaTipo.AutoAtendimento);

                        if (qtdeAutoAtendimento == null && assinatura.AutoAtendimentoQuantidade > 0)
                        {
                            qtdeAutoAtendimento = new AssinaturaHistoricoQtde();
                            qtdeAutoAtendimento.GUID = Guid.NewGuid();
                            qtdeAutoAtendimento.LicencaTipoID = (byte)LicencaTipo.AutoAtendimento;
                            qtdeAutoAtendimento.Qtde = assinatura.AutoAtendimentoQuantidade;
                            qtdeAutoAtendimento.Valor = 0;
                            qtdeAutoAtendimento.ValorRepresentante = 0;
                            qtdes.Add(qtdeAutoAtendimento);
                        }
                        else if (qtdeAutoAtendimento != null && qtdeAutoAtendimento.Qtde != assinatura.AutoAtendimentoQuantidade)
                        {
                            qtdeAutoAtendimento.Qtde = assinatura.AutoAtendimentoQuantidade;
                            qtdeAutoAtendimento.Valor = 0;
                            qtdeAutoAtendimento.ValorRepresentante = 0;
                            qtdes.Add(qtdeAutoAtendimento);
                        }

                        foreach (var item in qtdes)
                        {
                            // Looks the collected row up in the period by GUID. A newly created
                            // row is not found and stands for itself; an existing row is found as
                            // the same object and is closed with the current time.
                            var histOld = licencaPeriodoAtivo.AssinaturaHistoricoQtde.FirstOrDefault(x => x.GUID == item.GUID);

                            if (histOld == null)
                                histOld = item;
                            else
                                histOld.Conclusao = DateTime.Now;

                            // Only a row already saved with a non-zero ID has a remote counterpart
                            // to close. That counterpart is found by GUID, and its absence raises
                            // an error, so the local and remote histories must share GUIDs.
                            if (histOld.ID != 0)
                            {
                                long destinoPeriodoHistoricoId = 0;

                                string cmdSqlDestinoLicencaHistSel = ImplantacaoLicencaHistoricoQtde.Select(histOld.GUID);
                                comando.CommandText = cmdSqlDestinoLicencaHistSel;

                                var drDestLicencaHistSel = comando.ExecuteReader();

                                while (drDestLicencaHistSel.Read())
                                {
                                    destinoPeriodoHistoricoId = drDestLicencaHistSel["ID"] == DBNull.Value ? 0 : Convert.ToInt64(drDestLicencaHistSel["ID"]);
                                }

                                drDestLicencaHistSel.Close();

                                if (destinoPeriodoHistoricoId == 0)
                                    throw new Exception("Licença Histórico destino não encontrado");

                               
                                string cmdSqlDestinoLicencaHist = ImplantacaoLicencaHistoricoQtde.Update(destinoPeriodoHistoricoId, DateTime.Now);
                                comando.CommandText = cmdSqlDestinoLicencaHist;
                                comando.ExecuteNonQuery();
                            }
                                 
                            // The replacement row gets a fresh GUID and start time and takes its
                            // quantity and prices from the collected row. Because histOld is the
                            // collected row itself in both branches, as long as GUIDs in the
                            // period are unique, either source yields the requested values.
                            var qtde = new AssinaturaHistoricoQtde();
                            qtde.GUID = Guid.NewGuid();
                            qtde.Inicio = DateTime.Now;
                            qtde.LicencaTipoID = histOld.LicencaTipoID;
                            qtde.Qtde = histOld.ID == 0 ? histOld.Qtde : item.Qtde;
                            qtde.Valor = histOld.ID == 0 ? histOld.Valor : item.Valor;
                            qtde.ValorRepresentante = histOld.ID == 0 ? histOld.ValorRepresentante : item.ValorRepresentante;

                            licencaPeriodoAtivo.AssinaturaHistoricoQtde.Add(qtde);
                            
                            // Inserts the replacement remotely under the period found earlier and
                            // with the same GUID, so a later call can close it in turn. The
                            // representative price is stored only locally.
                            string cmdSqlDestinoLicencaHist2 = ImplantacaoLicencaHistoricoQtde.Insert(
                                                                        destinoLicencaPeriodoId, 
                                                                        qtde.GUID, 
                                                                        qtde.Inicio, 
                                                                        qtde.Qtde, 
                                                                        qtde.Valor, 
                                                                        qtde.LicencaTipoID);

                            comando.CommandText = cmdSqlDestinoLicencaHist2;
                            comando.ExecuteNonQuery();
                        }
                    }
                }

                // Persists the closed rows, the replacement rows and the log only after all remote
                // statements have run.
                context.SaveChanges();
            }
            catch (Exception ex)
            {
                throw new Exception(InnerException.Exception(ex));
            }
        }

        /// <summary>
        /// Provisions a customer's company in its database and returns the Id of its principal user
        /// there. Each step looks for an existing row first and inserts only when none is found,
        /// re-reading after the insert to obtain the generated ID. The steps cover company,
        /// establishment, license with modules, periods and quantities, collaborator, permission
        /// group and its establishment link, user, and authorisations for the subscription's
        /// modules. The destination company ID is also stored on assinatura.EmpresaID.
        /// </summary>
        public string AtualizaBaseDadosCliente(Assinatura assinatura, Pessoa participante, BaseDados baseDados, string connectionString)
        {
            try
            {
                string retorno = "";

                var banco = Infra.Security.Cryptography.Decodificar(baseDados.Conexao);
                var login = connectionString.Split(';')[1];                

                connectionString = ConfiguracaoConexao(connectionString, banco, login);

                // The company and establishment are named after the participant, with special
                // characters removed by the shared helper.
                var nomeEmpresa = Infra.Resource.Caracteres.RemoverCaracteresEspeciais(participante.Nome, true);
                
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlCommand comando = new SqlCommand())
                    {
                        comando.Connection = connection;
                        comando.CommandTimeout = 360; 

                        string cmdSqlEmpresa = ImplantacaoEmpresa.Select(assinatura.EmpresaGUID);
                        comando.CommandText = cmdSqlEmpresa;

                        var drEmpresa = comando.ExecuteReader();

                        int empresaId = 0;

                        while (drEmpresa.Read())
                        {
                            empresaId = drEmpresa["ID"] == DBNull.Value ? 0 : Convert.ToInt32(drEmpresa["ID"]);
                        }

                        drEmpresa.Close();

                        // A missing company is inserted under the subscription's EmpresaGUID and
                        // then selected again by that GUID to learn the ID the database generated
                        // for it.
                        if(empresaId == 0)
                        {
                            string cmdSqlEmpresaIns = ImplantacaoEmpresa.Insert(assinatura.EmpresaGUID, nomeEmpresa, participante.CNPJCPF);
                            comando.CommandText = cmdSqlEmpresaIns;
                            comando.ExecuteNonQuery();

                            comando.CommandText = cmdSqlEmpresa;

                            var dr = comando.ExecuteReader();                            

                            while (dr.Read())
                            {
                                empresaId = dr["ID"] == DBNull.Value ? 0 : Convert.ToInt32(dr["ID"]);
                            }

                            dr.Close();
                        }

                        // Stores the destination company ID on the tracked subscription; it
                        // reaches the local database with the caller's next save.
                        assinatura.EmpresaID = empresaId;

                        long destinoEstabelecimentoId = 0;
                        // The establishment is searched by company ID, so any existing
                        // establishment of the company is reused. If several exist, the last row
                        // read is the one linked to the permission group and user below.
                        string cmdSqlEstabelecimento = ImplantacaoEstabelecimento.Select(empresaId);
                        comando.CommandText = cmdSqlEstabelecimento;

                        var drEstabelecimento = comando.ExecuteReader();

                        while (drEstabelecimento.Read())
                        {
                            destinoEstabelecimentoId = drEstabelecimento["ID"] == DBNull.Value ? 0 : Convert.ToInt64(drEstabelecimento["ID"]);
                        }

                        drEstabelecimento.Close();

                        if (destinoEstabelecimentoId == 0)
                        {
                            string logradouro = "";
                            string numero = "";
                            string bairro = "";
                            string complemento = "";
                            string cep = "";
                            int municipioId = 0;

                            // Only the participant's first address is used. With no address, the
                            // establishment is created with empty address fields and municipality
                            // ID 0.
                            if (participante.PessoaEndereco.Any())
                            {
                                var end = participante.PessoaEndereco.FirstOrDefault();
                                logradouro = Infra.Resource.Caracteres.RemoverCaracteresEspeciais(end.Logradouro, true);
                                numero = Infra.Resource.Caracteres.RemoverCaracteresEspeciais(end.Numero, true);
                                bairro = Infra.Resource.Caracteres.RemoverCaracteresEspeciais(end.Bairro, true);
                                complemento = Infra.Resource.Caracteres.RemoverCaracteresEspeciais(end.Complemento, true);
                                cep = end.CEP;
                                municipioId = end.MunicipioID;
                            }                            

                            string cmdSqlEstabelecimentoIns = ImplantacaoEstabelecimento.Insert(
                                empresaId, nomeEmpresa, participante.CNPJCPF,
                                logradouro, numero, bairro, complemento, municipioId, cep);


                            comando.CommandText = cmdSqlEstabelecimentoIns;
                            comando.ExecuteNonQuery();

                            comando.CommandText = cmdSqlEstabelecimento;

                            var dr = comando.ExecuteReader();

                            while (dr.Read())
                            {
                                destinoEstabelecimentoId = dr["ID"] == DBNull.Value ? 0 : Convert.ToInt64(dr["ID"]);
                            }

                            dr.Close();
                        }

                        long destinoLicencaId = 0;

                        string cmdSqlDestinoLicenca = ImplantacaoLicenca.Select(empresaId);
                        comando.CommandText = cmdSqlDestinoLicenca;

                        var drDestLicenca = comando.ExecuteReader();

                        while (drDestLicenca.Read())
                        {
                            destinoLicencaId = drDestLicenca["ID"] == DBNull.Value ? 0 : Convert.ToInt64(drDestLicenca["ID"]);
                        }

                        drDestLicenca.Close();

                        // The license is created only when the company has none; an existing
                        // license is kept as is, including its Tipo and representative.
                        if(destinoLicencaId == 0)
                        {
                            // Holds either the text NULL or, once found, the remote
                            // representative's ID as text, and is handed to the insert helper in
                            // that form. The local representative must exist, but a representative
                            // missing remotely simply leaves NULL.
                            string repGUID = "NULL";
                            if (assinatura.RepresentanteID != null)
                            {
                                var representante = context.Representante.FirstOrDefault(x => x.ID == assinatura.RepresentanteID);

                                if (representante == null)
                                    throw new Exception("Representante não encontrado");

                                string cmdSqlDestinoRepresentante = Deployment.ImplantacaoRepresentante.Select(representante.GUID);
                                comando.CommandText = cmdSqlDestinoRepresentante;
                                var drRepresentante = comando.ExecuteReader();

                                while (drRepresentante.Read())
                                {
                                    repGUID = drRepresentante["ID"] == DBNull.Value ? "NULL" : drRepresentante["ID"].ToString();
                                }

                                drRepresentante.Close();
                            }

                            string cmdSqlDestinoLicencaIns = ImplantacaoLicenca.Insert(empresaId, assinatura.Tipo, repGUID);
                            comando.CommandText = cmdSqlDestinoLicencaIns;
                            comando.ExecuteNonQuery();

                            comando.CommandText = cmdSqlDestinoLicenca;

                            var drDest = comando.ExecuteReader();

                            while (drDest.Read())
                            {
                                destinoLicencaId = drDest["ID"] == DBNull.Value ? 0 : Convert.ToInt64(drDest["ID"]);
                            }

                            drDest.Close();
                        }

                        // Each module is inserted under the license, with its ModuloID and start
                        // time, only when its GUID is not yet present remotely.
                        foreach (var modulo in assinatura.AssinaturaModulo)
                        {
                            long destinoModuloId = 0;

                            string cmdSqlDestinoModuloSel = ImplantacaoLicencaModulo.Select(modulo.GUID);
                            comando.CommandText = cmdSqlDestinoModuloSel;

                            var drDestModLic = comando.ExecuteReader();

                            while (drDestModLic.Read())
                            {
                                destinoModuloId = drDestModLic["ID"] == DBNull.Value ? 0 : Convert.ToInt64(drDestModLic["ID"]);
                            }

                            drDestModLic.Close();

                            if (destinoModuloId == 0)
                            {
                                string cmdSqlDestinoModuloIns = ImplantacaoLicencaModulo.Insert(destinoLicencaId, modulo.ModuloID, modulo.Inicio, modulo.GUID);
                                comando.CommandText = cmdSqlDestinoModuloIns;
                                comando.ExecuteNonQuery();
                            }
                        }

                        // Periods are copied by GUID in the same way. When a period is inserted it
                        // is read back to get the ID its quantity rows need as parent; otherwise
                        // the existing remote ID is used.
                        foreach (var periodo in assinatura.AssinaturaPeriodo)
                        {
                            long destinoPeriodoId = 0;

                            string cmdSqlDestinoPeriodoLicencaSel = ImplantacaoLicencaPeriodo.Select(periodo.GUID);
                            comando.CommandText = cmdSqlDestinoPeriodoLicencaSel;

                            var drDestPeriodoLicenca = comando.ExecuteReader();

                            while (drDestPeriodoLicenca.Read())
                            {
                                destinoPeriodoId = drDestPeriodoLicenca["ID"] == DBNull.Value ? 0 : Convert.ToInt64(drDestPeriodoLicenca["ID"]);
                            }

                            drDestPeriodoLicenca.Close();

                            if (destinoPeriodoId == 0)
                            {
                                // Conclusao is sent as a quoted date-only literal, or as the bare
                                // word NULL for an open-ended period.
                                string conclusaoPeriodo = periodo.Conclusao.HasValue ? "'" + periodo.Conclusao.Value.ToString("yyyy-MM-dd") + "'" : "NULL";

                                string cmdSqlDestinoPeriodoLicencaIns = ImplantacaoLicencaPeriodo.Insert(
                                    destinoLicencaId,
                                    periodo.Inicio,
                                    conclusaoPeriodo,
                                    periodo.GUID);

                                comando.CommandText = cmdSqlDestinoPeriodoLicencaIns;
                                comando.ExecuteNonQuery();

                                comando.CommandText = cmdSqlDestinoPeriodoLicencaSel;

                                var drSelDestinoLicP = comando.ExecuteReader();

                                while (drSelDestinoLicP.Read())
                                {
                                    destinoPeriodoId = drSelDestinoLicP["ID"] == DBNull.Value ? 0 : Convert.ToInt64(drSelDestinoLicP["ID"]);
                                }

                                drSelDestinoLicP.Close();
                            }

                            // Quantity rows are inserted under the period when their GUID is
                            // missing remotely. Rows already present are not updated, so changed
                            // values on an existing row are not sent by this loop.
                            foreach (var qtde in periodo.AssinaturaHistoricoQtde)
                            {
                                long destinoPeriodoHistoricoId = 0;

                                string cmdSqlDestinoLicencaHistSel = ImplantacaoLicencaHistoricoQtde.Select(qtde.GUID);
                                comando.CommandText = cmdSqlDestinoLicencaHistSel;

                                var drDestLicencaHistSel = comando.ExecuteReader();

                                while (drDestLicencaHistSel.Read())
                                {
                                    destinoPeriodoHistoricoId = drDestLicencaHistSel["ID"] == DBNull.Value ? 0 : Convert.ToInt64(drDestLicencaHistSel["ID"]);
                                }

                                drDestLicencaHistSel.Close();

                                if (destinoPeriodoHistoricoId == 0)
                                {
                                    string cmdSqlDestinoLicencaHistIns = ImplantacaoLicencaHistoricoQtde.Insert(
                                        destinoPeriodoId,
                                        qtde.GUID, 
                                        qtde.Inicio,
                                        qtde.Qtde,
                                        qtde.Valor,
                                        qtde.LicencaTipoID);

                                    comando.CommandText = cmdSqlDestinoLicencaHistIns;
                                    comando.ExecuteNonQuery();
                                }
                            }
                        }

                        // Holds the ID of the company's collaborator row, which the user insert
                        // below receives as its fourth argument. When none exists, one is created
                        // with the principal user's name.
                        long destinoUsuarioGrupoPermissaoId = 0;

                        string cmdSqlDestinoColaboradorSel = ImplantacaoColaborador.Select(empresaId);
                        comando.CommandText = cmdSqlDestinoColaboradorSel;

                        var drDestColaborador = comando.ExecuteReader();

                        while (drDestColaborador.Read())
                        {
                            destinoUsuarioGrupoPermissaoId = drDestColaborador["ID"] == DBNull.Value ? 0 : Convert.ToInt64(drDestColaborador["ID"]);
                        }

                        drDestColaborador.Close();

                        if (destinoUsuarioGrupoPermissaoId == 0)
                        {
                            string cmdSqlDestinoColaboradorIns = ImplantacaoColaborador.Insert(assinatura.UsuarioPrincipalNome, empresaId);
                            comando.CommandText = cmdSqlDestinoColaboradorIns;
                            comando.ExecuteNonQuery();

                            comando.CommandText = cmdSqlDestinoColaboradorSel;

                            var dr = comando.ExecuteReader();

                            while (dr.Read())
                            {
                                destinoUsuarioGrupoPermissaoId = dr["ID"] == DBNull.Value ? 0 : Convert.ToInt64(dr["ID"]);
                            }

                            dr.Close();
                        }

                        // The permission group key is text. A new group gets a newly generated
                        // GUID string and is then read back, which leaves the string empty only if
                        // that read returns a NULL Id.
                        string destinoGrupoPermissaoId = "";

                        string cmdSqlDestinoGrupoPermissaoSel = ImplantacaoGrupoPermissao.Select(empresaId);
                        comando.CommandText = cmdSqlDestinoGrupoPermissaoSel;

                        var drDestGrupoPer = comando.ExecuteReader();

                        while (drDestGrupoPer.Read())
                        {
                            destinoGrupoPermissaoId = drDestGrupoPer["Id"] == DBNull.Value ? "" : drDestGrupoPer["Id"].ToString();
                        }

                        drDestGrupoPer.Close();

                        if (string.IsNullOrEmpty(destinoGrupoPermissaoId))
                        {
                            destinoGrupoPermissaoId = Guid.NewGuid().ToString();

                            string cmdSqlDestinoGrupoPermissaoIns = ImplantacaoGrupoPermissao.Insert(destinoGrupoPermissaoId, empresaId);
                            comando.CommandText = cmdSqlDestinoGrupoPermissaoIns;
                            comando.ExecuteNonQuery();

                            comando.CommandText = cmdSqlDestinoGrupoPermissaoSel;

                            var dr = comando.ExecuteReader();

                            while (dr.Read())
                            {
                                destinoGrupoPermissaoId = dr["Id"] == DBNull.Value ? "" : dr["Id"].ToString();
                            }

                            dr.Close();
                        }

                        // Links the group once to the establishment resolved above. The lookup is
                        // by establishment ID, and the link is inserted only when none exists.
                        if (!String.IsNullOrEmpty(destinoGrupoPermissaoId))
                        {
                            long destinoGrupoPermissaoEstabelecimentoId = 0;

                            string cmdSqlDestinoGrupoPermissaoEstabSel = ImplantacaoGrupoPermissaoEstabelecimento.Select(destinoEstabelecimentoId);
                            comando.CommandText = cmdSqlDestinoGrupoPermissaoEstabSel;

                            var drDestGrupoEst = comando.ExecuteReader();

                            while (drDestGrupoEst.Read())
                            {
                                destinoGrupoPermissaoEstabelecimentoId = drDestGrupoEst["ID"] == DBNull.Value ? 0 : Convert.ToInt64(drDestGrupoEst["ID"].ToString());
                            }

                            drDestGrupoEst.Close();

                            if (destinoGrupoPermissaoEstabelecimentoId == 0)
                            {
                                string cmdSqlDestinoGrupoPermissaoEstabIns = ImplantacaoGrupoPermissaoEstabelecimento.Insert(destinoGrupoPermissaoId, destinoEstabelecimentoId);
                                comando.CommandText = cmdSqlDestinoGrupoPermissaoEstabIns;
                                comando.ExecuteNonQuery();
                            }
                        }

                        // Any existing user of the company is returned as the principal user, even
                        // when its e-mail differs from UsuarioPrincipalEmail. Only a company
                        // without users gets a new user with that e-mail, a new GUID Id, and the
                        // group, collaborator and establishment found above.
                        string cmdSqlDestinoUsuarioSel = ImplantacaoUsuario.Select(empresaId);
                        comando.CommandText = cmdSqlDestinoUsuarioSel;

                        var dest1 = comando.ExecuteReader();

                        while (dest1.Read())
                        {
                            retorno = dest1["Id"] == DBNull.Value ? "" : dest1["Id"].ToString();
                        }

                        dest1.Close();

                        if (string.IsNullOrEmpty(retorno))
                        {
                            retorno = Guid.NewGuid().ToString();
                            string cmdSqlDestinoUsuarioIns = ImplantacaoUsuario.Insert(retorno, assinatura.UsuarioPrincipalEmail, destinoGrupoPermissaoId, destinoUsuarioGrupoPermissaoId, empresaId, destinoEstabelecimentoId);
                            comando.CommandText = cmdSqlDestinoUsuarioIns;
                            comando.ExecuteNonQuery();

                            comando.CommandText = cmdSqlDestinoUsuarioSel;

                            var dr = comando.ExecuteReader();

                            while (dr.Read())
                            {
                                retorno = dr["Id"] == DBNull.Value ? "" : dr["Id"].ToString();
                            }

                            dr.Close();
                        }

                        // Module IDs are joined with commas, so modules 1, 3 and 5 become "1,3,5".
                        // All matching authorisable entries are read into memory first, because
                        // the reader must be closed before the per-entry lookups and inserts can
                        // run on the same command.
                        var modulos = assinatura.AssinaturaModulo.Select(x => x.ModuloID);
                        string cmdSqlDestinoAutorizavelSel = ImplantacaoAutorizacao.SelectByModulos(string.Join(",", modulos));
                        comando.CommandText = cmdSqlDestinoAutorizavelSel;

                        var dest = comando.ExecuteReader();

                        List<Autorizavel> aux = new List<Autorizavel>();

                        while (dest.Read())
                        {
                            var autorizavel = new Autorizavel();
                            autorizavel.ID = dest["ID"] == DBNull.Value ? 0 : Convert.ToInt32(dest["ID"].ToString());
                            autorizavel.Chave = dest["Chave"] == DBNull.Value ? "" : dest["Chave"].ToString();
                            
                            aux.Add(autorizavel);
                        }

                        dest.Close();

                        // Grants the permission group each authorisable entry it does not have
                        // yet, looked up by group, key and ID; entries already granted are left as
                        // they are.
                        foreach (var autorizavel in aux)
                        {
                            long destinoAutorizacao = 0;

                            string cmdSqlDestinoAutorizacaoSel = ImplantacaoAutorizacao.Select(destinoGrupoPermissaoId, autorizavel.Chave, autorizavel.ID);
                            comando.CommandText = cmdSqlDestinoAutorizacaoSel;

                            var drDestAuto = comando.ExecuteReader();

                            while (drDestAuto.Read())
                            {
                                destinoAutorizacao = drDestAuto["Id"] == DBNull.Value ? 0 : Convert.ToInt64(drDestAuto["Id"].ToString());
                            }

                            drDestAuto.Close();

                            if (destinoAutorizacao == 0)
                            {
                                string cmdSqlDestinoAutorizacaoIns = ImplantacaoAutorizacao.Insert(destinoGrupoPermissaoId, autorizavel.Chave, autorizavel.ID);
                                comando.CommandText = cmdSqlDestinoAutorizacaoIns;
                                comando.ExecuteNonQuery();
                            }
                        }
                        comando.Dispose();
                    }

                    connection.Close();
                    connection.Dispose();
                }

                // Returns the Id read back from the database, or the generated GUID string if the
                // re-read after an insert found no row.
                return retorno;
            }
            catch (Exception ex)
            {
                throw new Exception(InnerException.Exception(ex));
            }
        }

        /// <summary>
        /// Returns the destination company ID for the subscription's EmpresaGUID, or 0 when the
        /// customer database has no such company. Unlike the write methods, it does not throw on a
        /// missing company.
        /// </summary>
        public int PesquisaEmpresaIdCliente(Assinatura assinatura, Usuario usuario, string connectionString)
        {
            try
            {
                var banco = Infra.Security.Cryptography.Decodificar(assinatura.BaseDados.Conexao);
                var login = connectionString.Split(';')[1];

                connectionString = ConfiguracaoConexao(connectionString, banco, login);

                var retorno = 0;

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlCommand comando = new SqlCommand())
                    {
                        comando.Connection = connection;
                        comando.CommandTimeout = 360; 

                        string cmdSql = Deployment.ImplantacaoEmpresa.Select(assinatura.EmpresaGUID);
                        comando.CommandText = cmdSql;

                        var dr = comando.ExecuteReader();

                        while (dr.Read())
                        {
                            retorno = dr["ID"] == DBNull.Value ? 0 : Convert.ToInt32(dr["ID"]);
                        }

                        dr.Close();
                    }
                }

                return retorno;
                    
            }
            catch (Exception ex)
            {
                throw new Exception(InnerException.Exception(ex));
            }
        }

        /// <summary>
        /// Lists the users and collaborators of a company in the customer database. Passing a
        /// non-zero empresaId, such as one obtained from PesquisaEmpresaIdCliente, skips the lookup
        /// by EmpresaGUID. With 0 the lookup runs, and a missing company throws. NULL flags read as
        /// false and NULL texts as empty strings.
        /// </summary>
        public List<UsuarioClienteViewModel> PesquisaUsuariosCliente(Assinatura assinatura, Usuario usuario, string connectionString, int empresaId = 0)
        {
            var lista = new List<UsuarioClienteViewModel>();
            try
            {
                var banco = Infra.Security.Cryptography.Decodificar(assinatura.BaseDados.Conexao);
                var login = connectionString.Split(';')[1];

                connectionString = ConfiguracaoConexao(connectionString, banco, login);

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlCommand comando = new SqlCommand())
                    {
                        comando.Connection = connection;
                        comando.CommandTimeout = 360; 

                        if (empresaId == 0)
                        {
                            string cmdSql = Deployment.ImplantacaoEmpresa.Select(assinatura.EmpresaGUID);
                            comando.CommandText = cmdSql;

                            var dr = comando.ExecuteReader();

                            while (dr.Read())
                            {
                                empresaId = dr["ID"] == DBNull.Value ? 0 : Convert.ToInt32(dr["ID"]);
                            }

                            dr.Close();

                            if (empresaId == 0)
                            {
                                throw new Exception("Empresa destino não encontrado");
                            }
                        }

                        // Users and collaborators come from a single helper query, and the column
                        // names read below must match the ones it selects.
                        string sql = Deployment.ImplantacaoUsuario.SelectUsuariosEColaboradores(empresaId);
                        comando.CommandText = sql;

                        var dr1 = comando.ExecuteReader();

                        while (dr1.Read())
                        {
                            var model = new UsuarioClienteViewModel();
                            model.ResponsavelEmpresa = dr1["ResponsavelEmpresa"] != DBNull.Value && Convert.ToBoolean(dr1["ResponsavelEmpresa"]);
                            model.Ativo = dr1["Ativo"] != DBNull.Value && Convert.ToBoolean(dr1["Ativo"]);
                            model.Nome = dr1["Nome"] == DBNull.Value ? "" : dr1["Nome"].ToString();
                            model.Apelido = dr1["Apelido"] == DBNull.Value ? "" : dr1["Apelido"].ToString();
                            model.Email = dr1["Email"] == DBNull.Value ? "" : dr1["Email"].ToString();
                            lista.Add(model);

                        }

                        dr1.Close();
                    }

                    connection.Close();
                    connection.Dispose();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(InnerException.Exception(ex));
            }
            return lista;
        }

        /// <summary>
        /// Lists the devices registered for a company in the customer database, with the name of
        /// the establishment each one belongs to. empresaId behaves as in PesquisaUsuariosCliente:
        /// a non-zero value is used as given, and 0 triggers the lookup by EmpresaGUID.
        /// </summary>
        public List<Dispositivo> PesquisaDispositivosCliente(Assinatura assinatura, Usuario usuario, string connectionString, int empresaId = 0)
        {
            var lista = new List<Dispositivo>();
            try
            {
                var banco = Infra.Security.Cryptography.Decodificar(assinatura.BaseDados.Conexao);
                var login = connectionString.Split(';')[1];

                connectionString = ConfiguracaoConexao(connectionString, banco, login);

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlCommand comando = new SqlCommand())
                    {
                        comando.Connection = connection;
                        comando.CommandTimeout = 360; 

                        if (empresaId == 0)
                        {
                            string cmdSql = Deployment.ImplantacaoEmpresa.Select(assinatura.EmpresaGUID);
                            comando.CommandText = cmdSql;

                            var dr = comando.ExecuteReader();

                            while (dr.Read())
                            {
                                empresaId = dr["ID"] == DBNull.Value ? 0 : Convert.ToInt32(dr["ID"]);
                            }

                            dr.Close();

                            if (empresaId == 0)
                            {
                                throw new Exception("Empresa destino não encontrado");
                            }
                        }

                        // empresaId is an int, so the interpolation inserts only digits. The inner
                        // join drops devices whose establishment row does not exist.
                        var sql = $@"SELECT D.*, E.Nome EstabelecimentoNome 
                                                            FROM Configuracao.Dispositivo D 
                                                            INNER JOIN Estabelecimento E ON D.EstabelecimentoID = E.ID
                                                            WHERE D.EmpresaID = {empresaId}";

                        comando.CommandText = sql;

                        var dr1 = comando.ExecuteReader();

                        while (dr1.Read())
                        {
                            Dispositivo dispositivo = new Dispositivo();
                            dispositivo.Ativo = dr1["Ativo"] != DBNull.Value && Convert.ToBoolean(dr1["Ativo"]);
                            // A missing Inclusao or Edicao value is shown as the current time, and
                            // a missing Tipo as 0.
                            dispositivo.Inclusao = dr1["Inclusao"] == DBNull.Value ? DateTime.Now : Convert.ToDateTime(dr1["Inclusao"]);
                            dispositivo.Edicao = dr1["Edicao"] == DBNull.Value ? DateTime.Now : Convert.ToDateTime(dr1["Edicao"]);
                            dispositivo.Nome = dr1["Nome"] == DBNull.Value ? "" : dr1["Nome"].ToString();
                            dispositivo.EstabelecimentoNome = dr1["EstabelecimentoNome"] == DBNull.Value ? "" : dr1["EstabelecimentoNome"].ToString();
                            dispositivo.Tipo = dr1["Tipo"] == DBNull.Value ? (byte)0 : Convert.ToByte(dr1["Tipo"]);
                            dispositivo.ComputadorNome = dr1["ComputadorNome"] == DBNull.Value ? "" : dr1["ComputadorNome"].ToString();
                            dispositivo.CPU = dr1["CPU"] == DBNull.Value ? "" : dr1["CPU"].ToString();
                            dispositivo.Memoria = dr1["Memoria"] == DBNull.Value ? "" : dr1["Memoria"].ToString();
                            lista.Add(dispositivo);                            
                        }

                        dr1.Close();
                    }

                    connection.Close();
                    connection.Dispose();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(InnerException.Exception(ex));
            }
            return lista;
        }

        /// <summary>
        /// Updates only the support e-mail, support password and remote-access fields of a saved
        /// subscription and logs the change. Errors, including a subscription ID that matches no
        /// row, are not thrown but returned in Message with Success false.
        /// </summary>
        public GenericSimpleResult SalvarAtendimentoSimples(Assinatura assinatura, Usuario usuario)
        {
            var result = new GenericSimpleResult();
            try
            {
                var model = context.Assinatura.FirstOrDefault(f => f.ID == assinatura.ID);
                model.SuporteEmail = assinatura.SuporteEmail;
                model.SuporteSenha = assinatura.SuporteSenha;
                model.AcessoRemoto = assinatura.AcessoRemoto;
                var log = new AssinaturaLog()
                {
                    Inclusao = DateTime.Now,
                    UsuarioID = usuario.Id,
                    AssinaturaID = model.ID,
                    Descricao = "Dados salvos pela tela de atendimento"
                };
                model.AssinaturaLog.Add(log);
                context.SaveChangesBasic();
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Message = InnerException.Exception(ex);
            }
            return result;
        }

        /// <summary>
        /// Records an occurrence for a subscription and, for types 0 and 1, may open a CRM task for
        /// it. A task is created only when the user's company has a PainelControleGerencia with an
        /// occurrence workflow configured, and that workflow must contain a process marked
        /// InicializaTarefa. All saves happen in one transaction, so an early return or exception
        /// leaves nothing behind. Failures are reported in Message rather than thrown.
        /// </summary>
        public GenericSimpleResult SalvarOcorrencia(AssinaturaOcorrencia ocorrencia, Usuario usuario)
        {
            var result = new GenericSimpleResult();
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    if (string.IsNullOrEmpty(ocorrencia.Titulo))
                    {
                        // Returning inside the using block disposes the transaction without a
                        // commit; nothing has been saved yet at this point.
                        result.Message = "Campo Título Obrigatório";
                        return result;
                    }

                    //Verificar se deve criar Tarefa
                    if (ocorrencia.Tipo == 0 || ocorrencia.Tipo == 1)
                    {
                        // The task settings come from the control panel of the logged-in user's
                        // own company, not from the subscription's customer.
                        var painelControle = context.PainelControle.FirstOrDefault(f => f.EmpresaID == usuario.EmpresaID);
                        if (painelControle != null && painelControle.PainelControleGerencia != null)
                        {
                            if (painelControle.PainelControleGerencia.FluxoTrabalhoOcorrenciaID != null)
                            {
                                var fluxoTrabalho = context.FluxoTrabalho.FirstOrDefault(f => f.ID == painelControle.PainelControleGerencia.FluxoTrabalhoOcorrenciaID.Value);
                                if (fluxoTrabalho != null)
                                {
                                    // The first process of the workflow flagged InicializaTarefa
                                    // becomes the task's process. Without one, the occurrence is
                                    // not saved at all.
                                    var processo = fluxoTrabalho.FluxoTrabalhoProcesso.FirstOrDefault(f => f.Processo.InicializaTarefa);

                                    if (processo == null)
                                    {
                                        result.Message = $"Configure o processo do fluxo para ser criado a tarefa";
                                        return result;
                                    }

                                    var tarefa = new Tarefa();
                                    tarefa.Inclusao = DateTime.Now;
                                    tarefa.Edicao = DateTime.Now;
                                    tarefa.GUID = Guid.NewGuid();
                                    tarefa.EmpresaID = usuario.EmpresaID;
                                    tarefa.FluxoTrabalhoID = fluxoTrabalho.ID;
                                    tarefa.ProcessoID = processo.ProcessoID;
                                    // Tipo 0 prefixes the title with [ERRO]; Tipo 1 prefixes it
                                    // with [MELHORIA].
                                    string tipoOcorrencia = ocorrencia.Tipo == 0 ? "[ERRO]" : "[MELHORIA]";
                                    tarefa.Titulo = tipoOcorrencia + " " + ocorrencia.Titulo;
                                    tarefa.DataAtendimento = ocorrencia.Data.Date;
                                    // Round-trips through text to get the time of day truncated to
                                    // whole seconds; 14:05:09.750 becomes 14:05:09.
                                    tarefa.HoraAtendimento = TimeSpan.Parse(ocorrencia.Data.ToString("HH:mm:ss"));
                                    // Requires the user to be linked to a Pessoa. A null PessoaID
                                    // makes .Value throw, and the catch turns that into a result
                                    // message.
                                    tarefa.AlocadorID = usuario.PessoaID.Value;
                                    tarefa.CriadorID = usuario.PessoaID.Value;
                                    // Loaded only to copy the subscription's participant onto the
                                    // task as its PessoaID; the subscription must exist.
                                    var assinatura = context.Assinatura.FirstOrDefault(f => f.ID == ocorrencia.AssinaturaID);
                                    tarefa.PessoaID = assinatura.PessoaID;
                                    var tarefaComent = new TarefaComentario();
                                    tarefaComent.Inclusao = DateTime.Now;
                                    tarefaComent.Edicao = DateTime.Now;
                                    tarefaComent.GUID = Guid.NewGuid();
                                    tarefaComent.Data = tarefa.DataAtendimento.Value;
                                    tarefaComent.Hora = tarefa.HoraAtendimento.Value;
                                    tarefaComent.Conteudo = ocorrencia.Descricao;
                                    tarefaComent.PessoaID = usuario.PessoaID.Value;
                                    tarefa.TarefaComentario.Add(tarefaComent);

                                    context.Tarefa.Add(tarefa);
                                    // Saved now, still inside the transaction, so the database
                                    // assigns tarefa.ID before the occurrence refers to it.
                                    context.SaveChangesBasic();

                                    ocorrencia.TarefaID = tarefa.ID;
                                }
                            }
                        }
                    }

                    // The occurrence is attributed to the logged-in user's Id. TarefaID is set
                    // only when a task was created above.
                    ocorrencia.UsuarioID = usuario.Id;

                    context.AssinaturaOcorrencia.Add(ocorrencia);
                    context.SaveChanges();
                    // The commit makes the task and the occurrence permanent together.
                    transaction.Commit();
                    result.Success = true;
                }
                catch (Exception ex)
                {
                    result.Message = InnerException.Exception(ex);
                }
                finally
                {
                    transaction.Dispose();
                }
            }
            return result;
        }

        /// <summary>
        /// Builds and returns a raw SQL query over occurrences joined with their subscription,
        /// customer, creator and optional task. The date window covers whole days from inicio to
        /// fim on the column chosen by tipoFiltro. Each remaining filter is skipped by a sentinel:
        /// tipo 100, criadoPorId "0", and finalizadoPorId or clienteId of 0 or less. The result is
        /// a deferred query that runs each time it is enumerated.
        /// </summary>
        public IEnumerable<OcorrenciaViewModel> GetOcorrencias(byte tipoFiltro, DateTime inicio, DateTime fim, byte tipo, string criadoPorId, long finalizadoPorId, long clienteId)
        {            
            // Dates are sent as month-first text literals covering the whole first and last day.
            // The end time is .997 so that SQL Server's datetime does not round into the next day.
            string ini = inicio.ToString("MM/dd/yyyy 00:00:00.000");
            string fi = fim.ToString("MM/dd/yyyy 23:59:59.997");

            // tipoFiltro 1 filters on the task's completion date and 2 on its expected completion;
            // any other value uses the occurrence's own date. Because the task is a LEFT JOIN,
            // choosing a task column excludes occurrences without a task, as a NULL never falls
            // BETWEEN the bounds.
            string campo = "AO.Data";

            if (tipoFiltro == 1)
                campo = "T.Conclusao";
            else if (tipoFiltro == 2)
                campo = "T.PrevisaoConclusao";

            string query = $@"SELECT 	
	                                        AO.Data,	
	                                        AO.Tipo,
	                                        Ao.Titulo,
	                                        Ao.Descricao,
                                            C.Nome Cliente,
	                                        PU.Apelido Criador,
	                                        PT.Apelido Alocador,
	                                        T.Concluido,
	                                        T.Conclusao,
	                                        T.PrevisaoConclusao
                                        FROM
	                                        Gerencia.AssinaturaOcorrencia AO
                                            INNER JOIN Gerencia.Assinatura ASS ON AO.AssinaturaID = ASS.ID
	                                        INNER JOIN Pessoa C ON ASS.PessoaID = C.ID
	                                        LEFT JOIN CRM.Tarefa T ON AO.TarefaID = T.ID
	                                        LEFT JOIN Pessoa PT ON T.AlocadorID = PT.ID
	                                        INNER JOIN AspNetUsers A ON AO.UsuarioID = A.Id
	                                        INNER JOIN Pessoa PU ON A.PessoaID = PU.ID
                                      WHERE
                                            {campo} BETWEEN '{ini}' AND '{fi}'";

            var parametros = new List<object>();

            // tipo 100 acts as all types; any other value is appended to the condition as a
            // number.
            if (tipo != 100)
                query += " AND AO.Tipo = " + tipo;

            // The creator filter is the only one passed as a parameter. A null criadoPorId is not
            // equal to "0", so the condition is still added, with a NULL value, and matches no
            // rows.
            if (criadoPorId != "0")
            {
                query += " AND AO.UsuarioID = @criadoPorId";
                parametros.Add(new SqlParameter("@criadoPorId", (object)criadoPorId ?? DBNull.Value));
            }

            // Filters on the task's AlocadorID, so occurrences without a task are excluded
            // whenever finalizadoPorId is positive.
            if (finalizadoPorId > 0)
                query += " AND T.AlocadorID = " + finalizadoPorId;

            // Compares the task's PessoaID, not the subscription's, so the customer filter matches
            // only occurrences that have a task.
            if (clienteId > 0)
                query += " AND T.PessoaID = " + clienteId;

            // Sorts newest first on the same column used for the date window.
            query += $" ORDER BY {campo} DESC";

            return context.Database.SqlQuery<OcorrenciaViewModel>(query, parametros.ToArray());
        }

        /// <summary>
        /// Links a user Id and e-mail to the subscription with the given EmpresaGUID in the
        /// database named by conexao. It uses a context created and disposed here rather than the
        /// repository's. It returns Success only when the subscription exists and the save
        /// succeeded; otherwise Message explains the failure.
        /// </summary>
        public GenericSimpleResult CriarUsuarioMultiTenant(string conexao, Guid empresaGuid, string usuarioId, string usuarioEmail)
        {
            var result = new GenericSimpleResult();

            try
            {
                using (var ctx = new EntitiesContext(conexao))
                {
                    // If several subscriptions share the EmpresaGUID, the first one returned is
                    // used. If none matches, Success stays false and a not-found message is
                    // returned.
                    var assinatura = ctx.Assinatura.FirstOrDefault(f => f.EmpresaGUID == empresaGuid);

                    if (assinatura != null)
                    {

                        var assinaturaUsuario = new AssinaturaUsuario()
                        {
                            GUID = Guid.NewGuid(),
                            Inclusao = DateTime.Now,
                            UsuarioID = usuarioId,
                            UsuarioEmail = usuarioEmail
                        };

                        assinatura.AssinaturaUsuario.Add(assinaturaUsuario);

                        // Saved through the separate context, so nothing pending on the
                        // repository's own context is written by this call.
                        ctx.SaveChangesBasic();

                        result.Success = true;
                    }
                    else
                    {
                        result.Message = "Assinatura não encontrado";
                    }
                }
            }
            catch (Exception ex)
            {
                result.Message = InnerException.Exception(ex);
            }

            return result;
        }

    }
}
