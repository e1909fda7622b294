/*
 * Records and queries audit entries for a company. The read methods filter the Auditoria set of
 * the shared context by company and by period, record, route, login log or recency. Two factory
 * methods fill a new Auditoria from the acting user: one also resolves the user's login log, the
 * other takes the user, device and cash register from point-of-sale settings, and neither saves.
 * Each entry's description is a bracketed list of single-quoted field objects, built by hand or
 * through CriarCampoJson and its reflection-based callers. Entries are saved either into the
 * shared context or, through Salvar, into a separate audit database context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Models;
using System.Data.Entity;
using Models.Seguranca;
using Enumerador;
using Enumerador.Seguranca;
using Models.Movimentacao;
using ViewModels.dbo;
using System.Configuration;
using Dapper;
using System.Data.SqlClient;
using System.Data.Common;
using System.Linq.Expressions;
using System.Reflection;
using System.Data;
using Models.Auditoria;
using System.ComponentModel.DataAnnotations;
using Projeto.Models.Auditoria.Extensions;
using Auditoria = Models.Seguranca.Auditoria;

namespace Repository.Seguranca
{
    public class AuditoriaRepository : GenericRepository<Auditoria>
    {
        /// <summary>
        /// The context is handed to the base repository, and every method here reads and writes
        /// through the inherited context field.
        /// </summary>
        public AuditoriaRepository(EntitiesContext context) : base(context)
        {

        }


        public List<Auditoria> ObterTodosPorPeriodo(DateTime inicio, DateTime fim, int empresaId)
        {
            // The start is truncated to the first second of its minute and the end is pushed to
            // :59.997, so whole minutes are included at both ends. The .997 matches the 3 ms
            // precision of SQL Server datetime, whose next tick would round up into the following
            // minute. Example: 10:15:42 to 10:20:05 becomes 10:15:00.000 to 10:20:59.997.
            var dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, inicio.Hour, inicio.Minute, 0, 0);
            var datafim = new DateTime(fim.Year, fim.Month, fim.Day, fim.Hour, fim.Minute, 59, 997);
            // Results are loaded without change tracking, so editing them and calling save does
            // not update the audit rows.
            return context.Auditoria.AsNoTracking().Where(x => x.EmpresaID == empresaId && x.Data.CompareTo(dataInicio) >= 0 && x.Data.CompareTo(datafim) <= 0).ToList();
        }
        public List<Auditoria> ObterTodosPorRegistro(string registroId, int empresaId)
        {
            // Unlike the period and log queries, this one tracks the returned entities in the
            // shared context.
            return context.Auditoria.Where(x => x.RegistroID == registroId && x.EmpresaID == empresaId).ToList();
        }
        public List<Auditoria> ObterTodosPorRegistro(string registroId, string rota, int empresaId)
        {
            // The route test is a case-insensitive substring match, because both sides are
            // upper-cased. For example, rota "usuario" matches "/Seguranca/Usuario".
            return context.Auditoria.Where(x => x.RegistroID == registroId && x.EmpresaID == empresaId && x.Rota.ToUpper().Contains(rota.ToUpper())).ToList();
        }
        public IEnumerable<Auditoria> ObterTodosPorLog(long logId, int empresaId)
        {
            // The query is returned unexecuted, so it runs only when enumerated and needs the
            // context to still be alive at that point.
            return context.Auditoria.AsNoTracking().Where(x => x.LogID != null && x.LogID.Value == logId && x.EmpresaID == empresaId);
        }
        public List<Auditoria> ObterTodosPorQuantidadeOrderByDesc(int empresaId, int quantidade)
        {
            // Returns the newest entries by descending ID, with Estabelecimento loaded eagerly. A
            // quantidade of 0 yields an empty list.
            return context.Auditoria.Include(i => i.Estabelecimento).Where(x => x.EmpresaID == empresaId).OrderByDescending(x => x.ID).Take(quantidade).ToList();
        }


        /// <summary>
        /// Builds an unsaved entry stamped with the acting user's company, establishment, id and
        /// email, and links it to a login log when one can be found. The caller must add and save
        /// it, for example through Salvar.
        /// </summary>
        public Auditoria CriarAuditoria(byte tipo, string tela, string entidade, string rota, string registroId, string descricao, Usuario usuario, DateTime? data = null)
        {
            Auditoria auditoria = new Auditoria();
            if (data == null)
            {
                data = DateTime.Now;
            }
            // Data and Hora both receive the same timestamp.
            auditoria.Data = data.Value;
            auditoria.Hora = data.Value;
            auditoria.Tipo = tipo;
            auditoria.Tela = tela;
            auditoria.Entidade = entidade;
            auditoria.Rota = rota;
            auditoria.RegistroID = registroId;
            auditoria.Descricao = descricao;
            auditoria.EmpresaID = usuario.EmpresaID;
            auditoria.EstabelecimentoID = usuario.EstabelecimentoID;
            auditoria.UsuarioID = usuario.Id;
            auditoria.UsuarioNome = usuario.Email;
            LogRepository logRepository = new LogRepository(context);
            // The resolved LogID is written back onto the caller's usuario, so later calls with
            // the same object reuse it instead of querying the last login again.
            if (usuario.LogID == null)
            {
                Log log = logRepository.ObterUltimoLogin(usuario.Id, usuario.EmpresaID);
                if (log != null)
                {
                    usuario.LogID = log.ID;
                }
            }
            else if (logRepository.ObterPorId(usuario.LogID.Value) == null)
            {
                // A LogID that points to a log that no longer exists is cleared, so the entry is
                // saved with no log link instead of a dangling one.
                usuario.LogID = null;
            }
            if (usuario.LogID != null)
            {
                auditoria.LogID = usuario.LogID.Value;
            }
            return auditoria;
        }
        /// <summary>
        /// The point-of-sale variant always uses the current time and never sets LogID. The acting
        /// user can be replaced by one named in the settings, and the result is not saved.
        /// </summary>
        public Auditoria CriarAuditoriaPDV(byte tipo, string tela, string entidade, string rota, string registroId, string descricao, Usuario usuario, ConfiguracoesParametrosViewModel configuracoes)
        {
            Auditoria auditoria = new Auditoria();
            var data = DateTime.Now;
            auditoria.Data = data;
            auditoria.Hora = data;
            auditoria.Tipo = tipo;
            auditoria.Tela = tela;
            auditoria.Entidade = entidade;
            auditoria.Rota = rota;
            auditoria.RegistroID = registroId;
            auditoria.Descricao = descricao;
            auditoria.EmpresaID = usuario.EmpresaID;
            auditoria.EstabelecimentoID = usuario.EstabelecimentoID;
            auditoria.UsuarioID = usuario.Id;
            auditoria.UsuarioNome = usuario.Email;

            if (!string.IsNullOrEmpty(configuracoes.UsuarioId))
            {
                var u = context.Users.FirstOrDefault(f => f.Id == configuracoes.UsuarioId);
                if (u != null)
                {
                    auditoria.UsuarioID = u.Id;
                    auditoria.UsuarioNome = u.Email;
                }
            }
            // This lookup runs after the UsuarioId lookup, so when both find a user, the one
            // matched by PessoaId wins.
            if (configuracoes.PessoaId > 0)
            {
                var u = context.Users.FirstOrDefault(f => f.PessoaID == configuracoes.PessoaId);
                if (u != null)
                {
                    auditoria.UsuarioID = u.Id;
                    auditoria.UsuarioNome = u.Email;
                }
            }

            // DispositivoID is copied as given. CaixaID is set only when it is nonzero, so a zero
            // leaves the entity's default.
            auditoria.DispositivoID = configuracoes.DispositivoId;
            if (configuracoes.CaixaId != 0)
            {
                auditoria.CaixaID = configuracoes.CaixaId;
            }
            return auditoria;
        }
        /// <summary>
        /// Builds a point-of-sale entry and saves it through the shared context. Any exception is
        /// discarded, so the caller gets no signal that the entry was not written.
        /// </summary>
        public void CriarAuditoriaPDVSalvar(byte tipo, string tela, string entidade, string rota, string registroId, string descricao, Usuario usuario, ConfiguracoesParametrosViewModel configuracoes)
        {
            try
            {
                Auditoria auditoria = CriarAuditoriaPDV(tipo, tela, entidade, rota, registroId, descricao, usuario, configuracoes);
                context.Auditoria.Add(auditoria);
                context.SaveChangesBasic();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Produces one single-quoted field object. Null values become empty, and single quotes are
        /// stripped from both values but not from campo. For example, ("Caixa", "Caixa 'A'", null)
        /// gives {'campo': 'Caixa', 'anterior': 'Caixa A', 'atual': ''}.
        /// </summary>
        public string CriarCampoJson(string campo, string valorAnterior, string valorAtual)
        {
            if (valorAtual == null)
                valorAtual = "";
            if (valorAnterior == null)
                valorAnterior = "";
            return string.Format("{{'campo': '{0}', 'anterior': '{1}', 'atual': '{2}'}}", campo, valorAnterior != null ? valorAnterior.Replace("'", "") : "", valorAtual != null ? valorAtual.Replace("'", "") : "");
        }
        /// <summary>
        /// Wraps one field object in an opening bracket, a closing bracket, or both. Callers can
        /// use this to build a list piece by piece, ending with CriarFimJson.
        /// </summary>
        public string CriarCampoJsonInicioOuFim(bool inicio, bool fim, string campo, string valorAnterior, string valorAtual)
        {
            if (valorAtual == null)
                valorAtual = "";
            if (valorAnterior == null)
                valorAnterior = "";
            string retorno = "";
            if (inicio)
                retorno += "[";
            retorno += CriarCampoJson(campo, valorAnterior != null ? valorAnterior.Replace("'", "") : "", valorAtual != null ? valorAtual.Replace("'", "") : "");
            if (fim)
                retorno += "]";
            return retorno;
        }
        /// <summary>
        /// Describes every public property of T that carries a DisplayAttribute and has a non-null,
        /// non-empty value, using the attribute's Description as the field name. When adicionado is
        /// true, each value goes into 'atual' for a record that was added; when it is false, it
        /// goes into 'anterior' for a record that was removed.
        /// </summary>
        public string ValidarPropriedadesCriarCampoJson<T>(T objeto, string identificador = null, bool adicionado = true, bool completo = false)
        {
            StringBuilder retorno = new StringBuilder();
            ushort i = 0;
            Type type = typeof(T);
            PropertyInfo[] propertyarray = type.GetProperties();
            foreach (PropertyInfo propertyinfoitem in propertyarray)
            {
                var display = propertyinfoitem.GetCustomAttribute<DisplayAttribute>();
                // The tracking metadata from GetTrackingProperty selects how the value is
                // formatted. Properties without it fall through to plain ToString.
                var tracking = type.GetTrackingProperty(propertyinfoitem.Name);
                object valor = propertyinfoitem.GetValue(objeto);
                if (valor != null && valor.ToString() != string.Empty && display != null)
                {
                    var campo = display.Description;
                    string ident = "";
                    if (identificador != null)
                    {
                        // The identifier is appended to every field name. For example, campo
                        // "Preço" with identificador "item 3" becomes "Preço (item 3)".
                        ident = " (" + identificador + ")";
                    }
                    // The opening bracket is written only before the first qualifying property,
                    // and only in complete mode.
                    if (completo && retorno.Length == 0)
                    {
                        retorno.Append("[");
                    }
                    if (tracking != null && tracking.CampoTipo == AuditoriaCampoTipo.Booleano)
                    {
                        valor = valor ?? false;
                        if (adicionado)
                        {
                            retorno.Append(CriarCampoJson(campo + ident, string.Empty, (bool)valor ? "Sim" : "Não"));
                        }
                        else
                        {
                            retorno.Append(CriarCampoJson(campo + ident, (bool)valor ? "Sim" : "Não", string.Empty));
                        }
                    }
                    else if (tracking != null && tracking.CampoTipo == AuditoriaCampoTipo.Enumerador)
                    {
                        if (adicionado)
                        {
                            retorno.Append(CriarCampoJson(campo + ident, string.Empty, GenericEnum.GetEnumDescription(tracking.Enumerador, Convert.ToInt32(valor))));
                        }
                        else
                        {
                            retorno.Append(CriarCampoJson(campo + ident, GenericEnum.GetEnumDescription(tracking.Enumerador, Convert.ToInt32(valor)), string.Empty));
                        }
                    }
                    else if (tracking != null && tracking.CampoTipo == AuditoriaCampoTipo.Decimal)
                    {
                        if (adicionado)
                        {
                            // The cast unboxes, so the property must actually hold a decimal; any
                            // other numeric type throws InvalidCastException here. Values are
                            // formatted with the "N" format of the current culture.
                            retorno.Append(CriarCampoJson(campo + ident, string.Empty, ((decimal)valor).ToString("N")));
                        }
                        else
                        {
                            retorno.Append(CriarCampoJson(campo + ident, ((decimal)valor).ToString("N"), string.Empty));
                        }
                    }
                    else if (tracking != null && tracking.CampoTipo == AuditoriaCampoTipo.Hora)
                    {
                        if (adicionado)
                        {
                            // The property must hold a TimeSpan, which is written as hours and
                            // minutes, for example 08:05.
                            retorno.Append(CriarCampoJson(campo + ident, string.Empty, ((TimeSpan)valor).ToString(@"hh\:mm")));
                        }
                        else
                        {
                            retorno.Append(CriarCampoJson(campo + ident, ((TimeSpan)valor).ToString(@"hh\:mm"), string.Empty));
                        }
                    }
                    else
                    {
                        if (adicionado)
                        {
                            retorno.Append(CriarCampoJson(campo + ident, string.Empty, valor.ToString()));
                        }
                        else
                        {
                            retorno.Append(CriarCampoJson(campo + ident, valor.ToString(), string.Empty));
                        }
                    }
                    // Inside the loop, i is always below the array length, so every entry is
                    // followed by a comma. In complete mode, the final comma is the character that
                    // gets cut before the closing bracket. Without complete mode, the caller
                    // receives the trailing comma.
                    if (i < propertyarray.Length)
                    {
                        retorno.Append(",");
                    }
                }
                i++;
            }
            if (completo && retorno.Length > 0)
            {
                retorno.Length--;
                retorno.Append("]");
            }
            return retorno.ToString();
        }
        /// <summary>
        /// Writes one field object per Display-annotated property whose current value is non-null
        /// and not Equals to the previous value. A property changed to null produces no entry, and
        /// neither does one left unchanged.
        /// </summary>
        public string ComparaPropriedadesCriarCampoJson<T>(T objetoAnterior, T objetoAtual, string identificador = null, bool completo = false)
        {
            StringBuilder retorno = new StringBuilder();
            ushort i = 0;
            Type type = typeof(T);
            PropertyInfo[] propertyarray = type.GetProperties();
            foreach (PropertyInfo propertyinfoitem in propertyarray)
            {
                var display = propertyinfoitem.GetCustomAttribute<DisplayAttribute>();
                var tracking = type.GetTrackingProperty(propertyinfoitem.Name);
                object valorAnterior = propertyinfoitem.GetValue(objetoAnterior);
                object valorAtual = propertyinfoitem.GetValue(objetoAtual);
                // Equals is called on the boxed values, so a property that is a reference type
                // without value equality is reported as changed whenever the two instances differ.
                if (valorAtual != null && !valorAtual.Equals(valorAnterior) && display != null)
                {
                    var campo = display.Description;
                    string ident = "";
                    if (identificador != null)
                    {
                        ident = " (" + identificador + ")";
                    }
                    if (completo && retorno.Length == 0)
                    {
                        retorno.Append("[");
                    }
                    if (tracking != null && tracking.CampoTipo == AuditoriaCampoTipo.Booleano)
                    {
                        valorAnterior = valorAnterior ?? false;
                        valorAtual = valorAtual ?? false;
                        // A missing previous boolean is written as Não, for example {'campo':
                        // 'Ativo', 'anterior': 'Não', 'atual': 'Sim'}.
                        retorno.Append(CriarCampoJson(campo + ident, (bool)valorAnterior ? "Sim" : "Não", (bool)valorAtual ? "Sim" : "Não"));
                    }
                    else if (tracking != null && tracking.CampoTipo == AuditoriaCampoTipo.Enumerador)
                    {
                        if (valorAnterior != null)
                        {
                            // Both sides are converted to int and translated into the enum's
                            // description text by GenericEnum for the type named in the tracking
                            // metadata.
                            retorno.Append(CriarCampoJson(campo + ident, GenericEnum.GetEnumDescription(tracking.Enumerador, Convert.ToInt32(valorAnterior)), GenericEnum.GetEnumDescription(tracking.Enumerador, Convert.ToInt32(valorAtual))));
                        }
                        else
                        {
                            retorno.Append(CriarCampoJson(campo + ident, string.Empty, GenericEnum.GetEnumDescription(tracking.Enumerador, Convert.ToInt32(valorAtual))));
                        }

                    }
                    else if (tracking != null && tracking.CampoTipo == AuditoriaCampoTipo.Decimal)
                    {
                        // A null previous value counts as 0. Convert.ToDecimal accepts any
                        // convertible numeric type, so this path does not need a boxed decimal,
                        // unlike the decimal branch of ValidarPropriedadesCriarCampoJson.
                        valorAnterior = valorAnterior ?? 0;
                        valorAtual = valorAtual ?? 0;
                        retorno.Append(CriarCampoJson(campo + ident, Convert.ToDecimal(valorAnterior).ToString("N"), Convert.ToDecimal(valorAtual).ToString("N")));
                    }
                    else if (tracking != null && tracking.CampoTipo == AuditoriaCampoTipo.Hora)
                    {
                        // Time fields are written whenever the new side has a value. A missing
                        // previous value is written as empty.
                        if (valorAtual != null)
                        {
                            retorno.Append(CriarCampoJson(campo + ident, valorAnterior != null ? ((TimeSpan)valorAnterior).ToString(@"hh\:mm") : string.Empty, ((TimeSpan)valorAtual).ToString(@"hh\:mm")));
                        }
                    }
                    else
                    {
                        if(valorAnterior != null)
                        {
                            retorno.Append(CriarCampoJson(campo + ident, valorAnterior.ToString(), valorAtual.ToString()));
                        }
                        else
                        {
                            retorno.Append(CriarCampoJson(campo + ident, string.Empty, valorAtual.ToString()));
                        }
                    }
                    // The same trailing-comma rule applies as in
                    // ValidarPropriedadesCriarCampoJson: each entry gets a comma, and complete
                    // mode cuts the last one.
                    if (i < propertyarray.Length)
                    {
                        retorno.Append(",");
                    }
                }
                i++;
            }
            if (completo && retorno.Length > 0)
            {
                retorno.Length--;
                retorno.Append("]");
            }
            return retorno.ToString();
        }
        /// <summary>
        /// Supplies the closing bracket for a list that was opened with CriarCampoJsonInicioOuFim
        /// or written without complete mode.
        /// </summary>
        public string CriarFimJson()
        {
            return string.Format("]");
        }

        /// <summary>
        /// Saves an entry into a separate audit database instead of the shared context. Success is
        /// set only after SaveChanges returns; otherwise Message carries the error text and Success
        /// keeps its default.
        /// </summary>
        public Infra.Resource.GenericSimpleResult Salvar(Auditoria auditoria, Usuario usuario)
        {
            // The audit connection is derived from the EntitiesContext connection string and the
            // name "Auditoria" through GetConexao.
            string conexao = Infra.Information.Configuracao.GetConexao(ConfigurationManager.ConnectionStrings["EntitiesContext"].ConnectionString, "Auditoria");
            var result = new Infra.Resource.GenericSimpleResult();
            try
            {
                // The user's company, establishment and person are loaded untracked when missing,
                // because DePara maps the entry together with the user.
                if (usuario.Empresa == null)
                {
                    usuario.Empresa = context.Empresa.AsNoTracking().FirstOrDefault(x => x.ID == usuario.EmpresaID);
                }
                if (usuario.Estabelecimento == null)
                {
                    usuario.Estabelecimento = context.Estabelecimento.AsNoTracking().FirstOrDefault(x => x.ID == usuario.EstabelecimentoID);
                }
                if (usuario.Pessoa == null)
                {
                    usuario.Pessoa = context.Pessoa.AsNoTracking().FirstOrDefault(x => x.ID == usuario.PessoaID.Value);
                }
                var contextoAuditoria = new EntitiesAuditoriaContext(conexao);
                contextoAuditoria.Auditoria.Add(contextoAuditoria.DePara(auditoria, usuario));
                contextoAuditoria.SaveChanges();
                result.Success = true;
            }
            catch (Exception e)
            {
                result.Message = "Erro ao salvar auditoria: " + Infra.Resource.InnerException.Exception(e);
            }


            return result;
        }
        public Infra.Resource.GenericSimpleResult AtivarDesativarUsuario(bool ativar, Usuario usuarioAlterado, Usuario usuario)
        {
            Infra.Resource.GenericSimpleResult result = new Infra.Resource.GenericSimpleResult();
            try
            {
                byte tipo = ativar ? (byte)Enumerador.Seguranca.AuditoriaTipo.Ativar : (byte)Enumerador.Seguranca.AuditoriaTipo.Desativar;
                // The description lists the affected user's name and email as new values, with
                // RegistroID fixed at "0". usuarioAlterado.Pessoa must be loaded, or the exception
                // ends up in Message.
                Auditoria auditoria = CriarAuditoria(tipo, "Usuário", "/Seguranca/Usuario", "/Seguranca/Usuario", "0", "[{ 'campo': 'Nome', 'anterior': '', 'atual': '" + usuarioAlterado.Pessoa.Nome + "'},{'campo': 'Email', 'anterior': '', 'atual': '" + usuarioAlterado.Email + "'}]", usuario);
                return Salvar(auditoria, usuario);
            }
            catch (Exception e)
            {
                result.Message = Infra.Resource.InnerException.Exception(e);
            }
            return result;
        }


        /// <summary>
        /// Writes a point-of-sale entry for a movement, with fixed Emissão, Total and Modalidade
        /// fields, then any extra fields, then Participante last. Failures are discarded silently.
        /// </summary>
        public void CriarAuditoriaMovimento(byte tipo, Movimento movimento, Usuario usuario, ConfiguracoesParametrosViewModel configuracoes, List<string> jsonOutros = null)
        {
            try
            {
                string jsonC = "";
                if (jsonOutros != null)
                {
                    // The extra fragments are joined with commas, and one more comma is added when
                    // anything was joined. For example, ["{x}", "{y}"] becomes "{x},{y},", which
                    // fits between the Modalidade and Participante objects.
                    foreach (var par in jsonOutros)
                    {
                        if (!string.IsNullOrEmpty(jsonC))
                        {
                            jsonC += ",";
                        }
                        jsonC += par;
                    }
                    if (!string.IsNullOrEmpty(jsonC))
                    {
                        jsonC += ",";
                    }
                }
                // movimento.Pessoa must be loaded for the Participante field. Emissão is written
                // as day/month/year with 24-hour time.
                Auditoria auditoria = CriarAuditoriaPDV(tipo, "Movimento", "Movimentacao/Movimento", "Movimentacao/Movimento", movimento.ID.ToString(), "[{'campo': 'Emissão', 'anterior': '', 'atual': '" + movimento.Emissao.ToString("dd/MM/yyyy HH:mm:ss") + "'},{'campo': 'Total', 'anterior': '', 'atual': '" + movimento.Total.ToString("N") + "'},{'campo': 'Modalidade', 'anterior': '', 'atual': '" + movimento.ModalidadeNome + "'}," + jsonC + "{'campo': 'Participante', 'anterior': '', 'atual': '" + movimento.Pessoa.Nome + "'}]", usuario, configuracoes);
                context.Auditoria.Add(auditoria);
                context.SaveChangesBasic();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Works like the list overload, but takes the extra fields as one preformatted string and
        /// can relabel the entry from the movement's order.
        /// </summary>
        public void CriarAuditoriaMovimento(byte tipo, Movimento movimento, Usuario usuario, ConfiguracoesParametrosViewModel configuracoes, string jsonOutros = null)
        {
            try
            {
                if (!string.IsNullOrEmpty(jsonOutros))
                {
                    jsonOutros += ",";
                }
                string entidade = "Movimento";
                // A movement linked to an existing order takes the order's service type name as
                // its label and gets one more field carrying the service code under that name.
                if(movimento.PedidoID != null)
                {
                    if(movimento.PedidoID.Value != 0)
                    {
                        var p = context.Pedido.FirstOrDefault(f => f.ID == movimento.PedidoID.Value);
                        if (p != null)
                        {
                            entidade = p.Atendimento.AtendimentoTipo.TipoNome;
                            jsonOutros += CriarCampoJson(p.Atendimento.AtendimentoTipo.TipoNome, "", p.Atendimento.Codigo) + ",";
                        }
                    }
                }
                // The label computed above is passed in the tela position, while the entity and
                // the route both stay "Movimentacao/Movimento".
                Auditoria auditoria = CriarAuditoriaPDV(tipo, entidade, "Movimentacao/Movimento", "Movimentacao/Movimento", movimento.ID.ToString(), "[{'campo': 'Emissão', 'anterior': '', 'atual': '" + movimento.Emissao.ToString("dd/MM/yyyy HH:mm:ss") + "'},{'campo': 'Total', 'anterior': '', 'atual': '" + movimento.Total.ToString("N") + "'},{'campo': 'Modalidade', 'anterior': '', 'atual': '" + movimento.ModalidadeNome + "'}," + jsonOutros + "{'campo': 'Participante', 'anterior': '', 'atual': '" + movimento.Pessoa.Nome + "'}]", usuario, configuracoes);
                context.Auditoria.Add(auditoria);
                context.SaveChangesBasic();
            }
            catch
            {

            }
        }
    }
}
