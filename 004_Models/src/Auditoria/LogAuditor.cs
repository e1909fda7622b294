using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Enumerador;
using Enumerador.Seguranca;
using Models.Seguranca;

namespace Models.Auditoria
{
    /// <summary>
    /// Builds the audit row of one tracked entry. Only classes marked [TrackChanges] are audited;
    /// a property marked [SkipTracking(false)] and the row stamps (ID, GUID, Inclusao, Edicao,
    /// EmpresaID) are left out. Descricao lists the fields as
    /// [{'campo': ..., 'anterior': ..., 'atual': ...}, ...]: every filled field of an inclusion
    /// or exclusion, and only the changed ones of an edit.
    /// </summary>
    public class LogAuditor : IDisposable
    {
        private static readonly string[] Carimbos = { "ID", "GUID", "Inclusao", "Edicao", "EmpresaID" };

        private readonly DbEntityEntry entry;

        /// <summary>For an audit whose text the user already carries (CriarAuditoriaSimples).</summary>
        public LogAuditor()
        {
        }

        public LogAuditor(DbEntityEntry entry)
        {
            this.entry = entry;
        }

        /// <summary>
        /// Null when the entity isn't tracked; an empty Descricao when no audited field has a
        /// value (or, on an edit, none changed). Added entries must already be saved, so their
        /// key is known.
        /// </summary>
        public Seguranca.Auditoria CriarAuditoria(Usuario usuario, AuditoriaTipo tipo, EntitiesContext context)
        {
            if (entry == null) return null;
            var tipoEntidade = ObjectContext.GetObjectType(entry.Entity.GetType());
            var rastreio = tipoEntidade.GetCustomAttribute<TrackChangesAttribute>(false);
            if (rastreio == null || !rastreio.Enabled) return null;

            var inclusao = tipo == AuditoriaTipo.Inclusao;
            var exclusao = tipo == AuditoriaTipo.Exclusao;
            var atuais = exclusao ? null : entry.CurrentValues;
            var originais = inclusao ? null : entry.OriginalValues;
            var nomes = (atuais ?? originais).PropertyNames;

            var campos = new List<string>();
            foreach (var nome in nomes)
            {
                if (Carimbos.Contains(nome)) continue;
                var propriedade = tipoEntidade.GetProperty(nome);
                if (propriedade == null) continue;
                var pular = propriedade.GetCustomAttribute<SkipTrackingAttribute>();
                if (pular != null && !pular.Enabled) continue;

                var anterior = originais == null ? "" : Formatar(originais[nome], pular);
                var atual = atuais == null ? "" : Formatar(atuais[nome], pular);
                if (anterior == atual) continue;

                var display = propriedade.GetCustomAttribute<DisplayAttribute>();
                var campo = display == null ? nome : display.Description ?? display.Name ?? nome;
                campos.Add(CriarCampoJson(campo, anterior, atual));
            }

            var auditoria = Nova(usuario, tipo);
            auditoria.Descricao = campos.Any() ? "[" + string.Join(",", campos) + "]" : string.Empty;
            auditoria.Tela = rastreio.Description;
            auditoria.Rota = rastreio.Route;
            auditoria.Entidade = tipoEntidade.Name;
            auditoria.RegistroID = Chave(context, tipoEntidade);
            return auditoria;
        }

        /// <summary>
        /// An audit of a change the caller described itself: the text comes from
        /// usuario.Auditoria, the screen, route, entity and record from the user's fields of the
        /// same names. Null when there is no text.
        /// </summary>
        public Seguranca.Auditoria CriarAuditoriaSimples(Usuario usuario, AuditoriaTipo tipo)
        {
            if (usuario == null || string.IsNullOrEmpty(usuario.Auditoria)) return null;
            var auditoria = Nova(usuario, tipo);
            auditoria.Descricao = usuario.Auditoria;
            auditoria.Tela = usuario.Tela;
            auditoria.Rota = usuario.Rota;
            auditoria.Entidade = usuario.Entidade;
            auditoria.RegistroID = usuario.RegistroID;
            return auditoria;
        }

        private static Seguranca.Auditoria Nova(Usuario usuario, AuditoriaTipo tipo)
        {
            var agora = DateTime.Now;
            var auditoria = new Seguranca.Auditoria { Tipo = (byte)tipo, Data = agora, Hora = agora };
            if (usuario != null)
            {
                auditoria.EmpresaID = usuario.EmpresaID;
                auditoria.EstabelecimentoID = usuario.EstabelecimentoID;
                auditoria.UsuarioID = usuario.Id;
                auditoria.UsuarioNome = usuario.Email;
                auditoria.LogID = usuario.LogID;
            }
            return auditoria;
        }

        /// <summary>The key values of the entry joined by ",".</summary>
        private string Chave(EntitiesContext context, Type tipoEntidade)
        {
            var objetos = ((IObjectContextAdapter)context).ObjectContext;
            ObjectStateEntry estado;
            if (objetos.ObjectStateManager.TryGetObjectStateEntry(entry.Entity, out estado) && estado.EntityKey != null && estado.EntityKey.EntityKeyValues != null)
                return string.Join(",", estado.EntityKey.EntityKeyValues.Select(k => Convert.ToString(k.Value, CultureInfo.InvariantCulture)));
            var id = tipoEntidade.GetProperty("ID") ?? tipoEntidade.GetProperty("Id");
            return id == null ? null : Convert.ToString(id.GetValue(entry.Entity), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The value as the audit screen shows it: an enum's description when the property names
        /// its enum, Sim/Não, dates as dd/MM/yyyy (with the time when there is one), hours as
        /// hh:mm, money with two decimals.
        /// </summary>
        private static string Formatar(object valor, SkipTrackingAttribute pular)
        {
            if (valor == null || valor is DbPropertyValues) return "";
            if (pular != null && pular.Enumerador != null && pular.Enumerador.IsEnum)
                return GenericEnum.GetEnumDescription(pular.Enumerador, Convert.ToInt32(valor));
            if (valor is bool) return (bool)valor ? "Sim" : "Não";
            if (valor is DateTime)
            {
                var data = (DateTime)valor;
                return data.TimeOfDay == TimeSpan.Zero ? data.ToString("dd/MM/yyyy") : data.ToString("dd/MM/yyyy HH:mm:ss");
            }
            if (valor is TimeSpan) return ((TimeSpan)valor).ToString(@"hh\:mm");
            if (valor is decimal) return ((decimal)valor).ToString("N2");
            return valor.ToString();
        }

        /// <summary>Apostrophes are dropped from the values so they can't close a quoted value.</summary>
        private static string CriarCampoJson(string campo, string anterior, string atual)
        {
            return string.Format("{{'campo': '{0}', 'anterior': '{1}', 'atual': '{2}'}}", campo, anterior.Replace("'", ""), atual.Replace("'", ""));
        }

        public void Dispose()
        {
        }
    }
}
