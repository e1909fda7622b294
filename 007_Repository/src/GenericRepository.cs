/*
 * Provides Entity Framework 6 data access for any entity class T over an EntitiesContext supplied
 * by the caller. It covers lookups, filtered and company-scoped queries, and insert, update and
 * delete calls that save at once. It also has helpers that compute or check a per-entity Codigo.
 * Filters on named fields such as EmpresaID, Tipo, Codigo and GUID are built as expression trees
 * at run time, so they work only for entities that have those properties. Inserts and Editar pass
 * the entity through the overridable ValidarEntidade hook before touching the context, then hand
 * Entity Framework exceptions to handler methods on the context. A second group of methods opens
 * its own context on the "Gerenciador" database to keep a work-load table and a fiscal-document
 * queue, whose flags let only one document be processed at a time.
 */
using Models;
using Infra.Resource;
using System.Data.Entity;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using System.Linq.Expressions;
using System;
using System.Collections.Generic;
using Models.Bancos.Gerenciador;
using System.Reflection;
using System.Linq;
using System.Configuration;

namespace Repository
{
    public class GenericRepository<T> : IDisposable where T : class
    {
        /// <summary>
        /// Owned by the caller and possibly shared with other repositories. Settings changed here,
        /// such as the command timeout or lazy loading, apply to every user of the same context.
        /// </summary>
        protected readonly EntitiesContext context;
        /// <summary>
        /// Filled on first use by the Entities property and then reused, so every call on one
        /// repository works against the same set instance.
        /// </summary>
        private IDbSet<T> entities;
        private string errorMessage = string.Empty;

        /// <summary>
        /// Sets a 60-second command timeout on the shared context. Excluir later raises it to 360
        /// and leaves it there for the rest of the context's life.
        /// </summary>
        public GenericRepository(EntitiesContext context)
        {
            this.context = context;
            this.context.Database.CommandTimeout = 60;
        }

        /// <summary>
        /// Changes lazy loading for the whole context, not only for T, and returns the value read
        /// back from the configuration.
        /// </summary>
        public bool EnableDisableLazyLoading(bool value)
        {
            context.Configuration.LazyLoadingEnabled = value;
            return context.Configuration.LazyLoadingEnabled;
        }

        /// <summary>
        /// Returns the string of the context's own connection object. GetADOConnectionString
        /// returns the inner store string instead.
        /// </summary>
        public string GetConexao()
        {
            return context.Database.Connection.ConnectionString;
        }

        /// <summary>
        /// Asks the context for the set on every access, while Entities caches it. Both resolve to
        /// the set the context keeps for T.
        /// </summary>
        protected DbSet<T> DbSet
        {
            get
            {
                return context.Set<T>();
            }
        }

        /// <summary>
        /// Find checks entities already tracked by the context before querying the database, and
        /// returns null when no row has that key.
        /// </summary>
        public T ObterPorId(object id)
        {
            return context.Set<T>().Find(id);
        }

        public T ObterPorIdDetachado(object id)
        {
            return context.Set<T>().Find(id);
        }

        /// <summary>
        /// The predicate is passed straight to Queryable.FirstOrDefault, so calling with the
        /// default null throws ArgumentNullException. The entity it returns is not tracked by the
        /// context.
        /// </summary>
        public T ObterPorIdDetachado(Expression<Func<T, bool>> where = null)
        {
            return context.Set<T>().AsNoTracking().FirstOrDefault(where);
        }

        /// <summary>
        /// Loads the first matching row (or the first row of the table when where is null) with
        /// every navigation property of T eagerly included, one level deep.
        /// </summary>
        public T ObterPorIdComIncludes(Expression<Func<T, bool>> where = null)
        {
            var query = where != null ? context.Set<T>().Where(where) : context.Set<T>();
            // Reads the object-space metadata to find the EF entity type mapped to T, so the
            // navigation property names come from the model rather than from reflection.
            var metadata = ((IObjectContextAdapter)context).ObjectContext.MetadataWorkspace;
            var itemCollection = (ObjectItemCollection)metadata.GetItemCollection(DataSpace.OSpace);
            var entityType = itemCollection.OfType<EntityType>()
                .FirstOrDefault(e => itemCollection.GetClrType(e) == typeof(T));
            // If no mapped type matches T, the query runs without any includes instead of failing.
            if (entityType != null)
            {
                foreach (var includeProperty in entityType.NavigationProperties)
                {
                    query = query.Include(includeProperty.Name);
                }
            }

            return query.FirstOrDefault();
        }

        /// <summary>
        /// Runs the validation hook first, then attaches a detached entity as Added and saves
        /// through the overload of SaveChanges that takes the user. An entity the context already
        /// tracks keeps its current state and is only saved.
        /// </summary>
        public void Novo(T entity, Models.Seguranca.Usuario usuario)
        {
            try
            {
                // The hook runs before the null check below, so an override of ValidarEntidade can
                // receive a null entity.
                ValidarEntidade(entity);
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex)
            {
                // Only validation exceptions thrown by the hook are wrapped here; other exceptions
                // from the hook propagate unchanged.
                throw new Exception(errorMessage, ex);
            }

            try
            {
                if (entity == null)
                {
                    throw new ArgumentNullException("entity");
                }

                // Checking Detached keeps an entity the context already tracks from being added
                // twice.
                if (context.Entry(entity).State == EntityState.Detached)
                {
                    Entities.Add(entity);
                }

                context.SaveChanges(usuario);
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex)
            {
                // Exceptions raised while saving are not rethrown here; what happens to them is
                // decided by these handler methods on the context.
                context.DbEntityValidationException(ex);
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateException ex)
            {
                context.DbUpdateException(ex);
            }
        }

        /// <summary>
        /// Same flow as the overload above, but saves with the parameterless SaveChanges, so no
        /// user is passed to the context.
        /// </summary>
        public void Novo(T entity)
        {
            try
            {
                ValidarEntidade(entity);
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex)
            {
                throw new Exception(errorMessage, ex);
            }

            try
            {
                if (entity == null)
                {
                    throw new ArgumentNullException("entity");
                }

                if (context.Entry(entity).State == EntityState.Detached)
                {
                    Entities.Add(entity);
                }

                context.SaveChanges();
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex)
            {
                context.DbEntityValidationException(ex);
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateException ex)
            {
                context.DbUpdateException(ex);
            }
        }

        /// <summary>
        /// Same flow again, but saves through the context's SaveChangesBasic instead of
        /// SaveChanges.
        /// </summary>
        public void NovoBasic(T entity)
        {
            try
            {
                ValidarEntidade(entity);
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex)
            {
                throw new Exception(errorMessage, ex);
            }

            try
            {
                if (entity == null)
                {
                    throw new ArgumentNullException("entity");
                }

                if (context.Entry(entity).State == EntityState.Detached)
                {
                    Entities.Add(entity);
                }

                context.SaveChangesBasic();
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex)
            {
                context.DbEntityValidationException(ex);
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateException ex)
            {
                context.DbUpdateException(ex);
            }
        }

        /// <summary>
        /// Marks the whole entity as Modified, which attaches it if it is detached, so on save
        /// every mapped column is written, not only the ones that changed.
        /// </summary>
        public virtual void Editar(T entity, Models.Seguranca.Usuario usuario)
        {
            try
            {
                ValidarEntidade(entity);
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex)
            {
                throw new Exception(errorMessage, ex);
            }

            try
            {
                if (entity == null)
                {
                    throw new ArgumentNullException("entity");
                }

                // If the context already tracks another instance with the same key, setting the
                // state here throws InvalidOperationException, and that exception is not caught by
                // the handlers below.
                context.Entry(entity).State = EntityState.Modified;

                context.SaveChanges(usuario);
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex)
            {
                context.DbEntityValidationException(ex);
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateException ex)
            {
                context.DbUpdateException(ex);
            }
        }

        /// <summary>
        /// Deletes without calling ValidarEntidade. Remove expects an entity the context is already
        /// tracking.
        /// </summary>
        public virtual void Excluir(T entity, Models.Seguranca.Usuario usuario)
        {
            try
            {
                if (entity == null)
                {
                    throw new ArgumentNullException("entity");
                }

                Entities.Remove(entity);
                // The longer timeout is set after Remove and just before the save. It is not
                // restored afterwards, so later commands on this context also get 360 seconds.
                context.Database.CommandTimeout = 360;
                context.SaveChanges(usuario);
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex)
            {
                context.DbEntityValidationException(ex);
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateException ex)
            {
                context.DbUpdateException(ex);
            }
            catch (Exception ex)
            {
                // Any other failure, including the ArgumentNullException above, is replaced by a
                // new Exception whose message comes from Infra.Resource.InnerException.Exception.
                throw new Exception(Infra.Resource.InnerException.Exception(ex, false));
            }
        }

        /// <summary>
        /// Returns the cached set as a query that has not run yet; filters the caller adds still
        /// run in the database.
        /// </summary>
        public virtual IQueryable<T> ObterTodos()
        {
            return Entities;
        }

        /// <summary>
        /// Filters on a property named EmpresaID. The compared constant is an int, so the property
        /// has to be an int for Expression.Equal to build.
        /// </summary>
        public virtual IQueryable<T> ObterTodos(int empresaID, bool noChangeTracking = false)
        {
            var expr = GetConditionLambdaExpression("EmpresaID", empresaID);
            // With noChangeTracking the rows come back untracked, so changing them has no effect
            // on a later SaveChanges.
            if (noChangeTracking == true)
            {
                return Entities.AsNoTracking().Where(expr);
            }
            return Entities.Where(expr);
        }

        /// <summary>
        /// The company and establishment filters are chained Where calls, which means both must
        /// hold. EstabelecimentoID must be a long, because the constant is a long.
        /// </summary>
        public virtual IQueryable<T> ObterTodos(int empresaID, long estabelecimentoId)
        {
            var expr = GetConditionLambdaExpression("EmpresaID", empresaID);
            var expr2 = GetConditionLambdaExpression("EstabelecimentoID", estabelecimentoId);
            return Entities.Where(expr).Where(expr2);
        }

        /// <summary>
        /// Unlike the other ObterTodos overloads, this one runs the query and returns a
        /// materialized list.
        /// </summary>
        public virtual IList<T> ObterTodos(
            Expression<Func<T, bool>> filter = null,
            Func<IQueryable<T>, IOrderedQueryable<T>> orderBy = null,
            string includeProperties = ""
        )
        {
            IQueryable<T> query = DbSet;
            if (filter != null)
            {
                query = query.Where(filter);
            }
            // The include list is split on commas, empty entries are dropped, and names are not
            // trimmed. For example, "Cliente,,Itens" includes Cliente and then Itens.
            query = includeProperties.Split(
                new char[] { ',' },
                StringSplitOptions.RemoveEmptyEntries
            )
                .Aggregate(
                    query,
                    (IQueryable<T> current, string includeProperty) =>
                        current.Include(includeProperty)
                );
            if (orderBy != null)
            {
                // orderBy is applied after the filter and includes, so its sort is part of the
                // same database query.
                return orderBy.Invoke(query).ToList();
            }
            return query.ToList();
        }

        private IDbSet<T> Entities
        {
            get
            {
                if (entities == null)
                {
                    entities = context.Set<T>();
                }
                return entities;
            }
        }

        /// <summary>
        /// Empty by default. Subclasses override it to check an entity before Novo, NovoBasic or
        /// Editar write anything.
        /// </summary>
        public virtual void ValidarEntidade(T entity) { }

        #region IDisposable Members

        /// <summary>
        /// The body is empty, so disposing the repository leaves the context open for whoever
        /// created it.
        /// </summary>
        public void Dispose()
        {

        }

        #endregion

        /// <summary>
        /// Builds x =&gt; x.field == value. Expression.Property throws ArgumentException if T has
        /// no such property. The constant keeps the runtime type of value, so an int value needs an
        /// int property.
        /// </summary>
        protected Expression<Func<T, bool>> GetConditionLambdaExpression(string field, object value)
        {
            ParameterExpression parameter = Expression.Parameter(typeof(T), "x");
            return
                Expression
                    .Lambda<Func<T, bool>>(
                        Expression.Equal(
                            Expression.Property(parameter, field),
                            Expression.Constant(value)
                        ), parameter
                    );
        }

        /// <summary>
        /// Computes the next code over the whole table, with no company filter.
        /// </summary>
        public virtual long GetProximoCodigo()
        {
            return ProximoCodigo(ObterTodos());
        }

        public virtual long GetProximoCodigo(int empresaID)
        {
            // Used as an existence check: GetPropertyInfo throws if T has no EmpresaID, and the
            // name returned is the same one passed in.
            string propEmpresaID = GetPropertyInfo("EmpresaID").Name;

            var conditionLambdaExpression = GetConditionLambdaExpression(propEmpresaID, empresaID);

            // With no rows for the company the result is 1.
            return ProximoCodigo(ObterTodos().Where(conditionLambdaExpression));
        }

        public virtual long GetProximoCodigo(int empresaID, byte tipo)
        {
            string propEmpresaID = GetPropertyInfo("EmpresaID").Name;
            string propTipo = GetPropertyInfo("Tipo").Name;

            var conditionLambdaExpression = GetConditionLambdaExpression(propEmpresaID, empresaID);
            var conditionTipoExpression = GetConditionLambdaExpression(propTipo, tipo);

            // The top code among rows of this company and Tipo, plus one. With no such rows it
            // returns 1.
            return ProximoCodigo(ObterTodos().Where(conditionLambdaExpression).Where(conditionTipoExpression));
        }

        /// <summary>
        /// The top Codigo of the rows plus one. Codigo is read as a string, so codes are ordered by
        /// length and then by value: with codes "9" and "10" it picks "10" and returns 11. No rows
        /// give null, Convert.ToInt64(null) is 0, and the result is 1. A non-numeric code throws
        /// FormatException.
        /// </summary>
        private long ProximoCodigo(IQueryable<T> linhas)
        {
            // Codigo has to be a string property, because both lambdas below are typed on string
            // and read its Length.
            PropertyInfo info = GetPropertyInfo("Codigo");

            var parameter = System.Linq.Expressions.Expression.Parameter(typeof(T), "x");
            Expression<Func<T, string>> lambda = System.Linq.Expressions.Expression.Lambda<Func<T, string>>(System.Linq.Expressions.Expression.Property(parameter, info.Name), parameter);
            Expression<Func<T, int>> tamanho = System.Linq.Expressions.Expression.Lambda<Func<T, int>>(System.Linq.Expressions.Expression.Property(System.Linq.Expressions.Expression.Property(parameter, info.Name), "Length"), parameter);

            // Sorting by length first and then by text makes numeric strings order by value. For
            // example, "10" comes before "9" because it is longer.
            string ret = linhas.OrderByDescending(tamanho).ThenByDescending(lambda).Select(lambda).FirstOrDefault();

            return (Convert.ToInt64(ret) + 1);
        }

        /// <summary>
        /// Matches the exact, case-sensitive name among T's public properties. When nothing
        /// matches, it throws a plain Exception whose message names the missing field.
        /// </summary>
        protected PropertyInfo GetPropertyInfo(string name)
        {
            string propertyName = typeof(T)
                .GetProperties()
                .Where(x => x.Name == name)
                .Select(x => x.Name)
                .FirstOrDefault();

            if (propertyName == null)
                throw new Exception(string.Format("Esta entidade não possui o campo '{0}'", name));

            return typeof(T).GetProperty(propertyName);
        }

        /// <summary>
        /// True when any row has Codigo equal to codigo. The runtime type of codigo has to match
        /// the Codigo property type for the comparison to build.
        /// </summary>
        public virtual bool ExisteCodigo(object codigo)
        {
            var lstAux = ObterTodos();

            string propertyInfo = GetPropertyInfo("Codigo").Name;

            var x = System.Linq.Expressions.Expression.Parameter(typeof(T), "x");
            var conditionLambdaExpression = GetConditionLambdaExpression(propertyInfo, codigo);

            return lstAux.Where(conditionLambdaExpression).FirstOrDefault() != null;
        }

        /// <summary>
        /// Leaves out the row whose GUID equals guid before checking the code. Passing an edited
        /// row's own GUID therefore keeps that row from counting as a duplicate of itself.
        /// </summary>
        public virtual bool ExisteCodigo(object codigo, Guid guid)
        {
            var lstAux = ObterTodos();

            string propertyInfo = GetPropertyInfo("Codigo").Name;

            var parameter = System.Linq.Expressions.Expression.Parameter(typeof(T), "x");
            // GUID is read directly rather than through GetPropertyInfo, so a missing property
            // surfaces as an ArgumentException from Expression.Property.
            Expression<Func<T, bool>> lambda = System.Linq.Expressions.Expression.Lambda<Func<T, bool>>(System.Linq.Expressions.Expression.NotEqual(System.Linq.Expressions.Expression.Property(parameter, "GUID"), System.Linq.Expressions.Expression.Constant(guid)), parameter);
            lstAux = lstAux.Where(lambda);

            var conditionLambdaExpression = GetConditionLambdaExpression(propertyInfo, codigo);

            return lstAux.Where(conditionLambdaExpression).FirstOrDefault() != null;
        }

        /// <summary>
        /// Same check as above, limited to one company: another company's row with the same code
        /// does not count.
        /// </summary>
        public virtual bool ExisteCodigo(object codigo, Guid guid, int empresaID)
        {
            var lstAux = ObterTodos();

            string propertyInfo = GetPropertyInfo("Codigo").Name;
            string propertyEmpresaID = GetPropertyInfo("EmpresaID").Name;

            var parameter = System.Linq.Expressions.Expression.Parameter(typeof(T), "x");
            Expression<Func<T, bool>> lambda = System.Linq.Expressions.Expression.Lambda<Func<T, bool>>(System.Linq.Expressions.Expression.NotEqual(System.Linq.Expressions.Expression.Property(parameter, "GUID"), System.Linq.Expressions.Expression.Constant(guid)), parameter);
            lstAux = lstAux.Where(lambda);

            var conditionLambdaExpression = GetConditionLambdaExpression(propertyInfo, codigo);
            var conditionEmpresaIDLambdaExpression = GetConditionLambdaExpression(propertyEmpresaID, empresaID);

            return lstAux.Where(conditionLambdaExpression).Where(conditionEmpresaIDLambdaExpression).FirstOrDefault() != null;
        }

        /// <summary>
        /// Adds a Tipo filter. The constant is a byte, so Tipo must be a byte property.
        /// </summary>
        public virtual bool ExisteCodigo(object codigo, Guid guid, int empresaID, byte tipo)
        {
            var lstAux = ObterTodos();

            string propertyInfo = GetPropertyInfo("Codigo").Name;
            string propertyEmpresaID = GetPropertyInfo("EmpresaID").Name;
            string propertyTipo = GetPropertyInfo("Tipo").Name;

            var parameter = System.Linq.Expressions.Expression.Parameter(typeof(T), "x");
            Expression<Func<T, bool>> lambda = System.Linq.Expressions.Expression.Lambda<Func<T, bool>>(System.Linq.Expressions.Expression.NotEqual(System.Linq.Expressions.Expression.Property(parameter, "GUID"), System.Linq.Expressions.Expression.Constant(guid)), parameter);
            lstAux = lstAux.Where(lambda);

            var conditionLambdaExpression = GetConditionLambdaExpression(propertyInfo, codigo);
            var conditionEmpresaIDLambdaExpression = GetConditionLambdaExpression(propertyEmpresaID, empresaID);
            var conditionTipoLambdaExpression = GetConditionLambdaExpression(propertyTipo, tipo);

            return lstAux.Where(conditionLambdaExpression).Where(conditionEmpresaIDLambdaExpression).Where(conditionTipoLambdaExpression).FirstOrDefault() != null;
        }

        /// <summary>
        /// Builds the connection string for another database. When conexao has no "Server=", it is
        /// treated as a database name and put in place of connectStringBancoAtual. For example,
        /// "Server=A;Database=X;" with conexao "Y" and connectStringBancoAtual "Database=X" becomes
        /// "Server=A;Database=Y;".
        /// </summary>
        public string ConfiguracaoConexao(string connectionString, string conexao, string connectStringBancoAtual)
        {
            if (!conexao.Contains("Server="))
            {
                connectionString = connectionString.Replace(connectStringBancoAtual, "Database=" + conexao);
            }

            // When both strings name a server, only their first "key=value" pair is compared, so
            // this assumes Server comes first. If the servers differ, conexao replaces the whole
            // string.
            if (connectionString.Contains("Server=") && conexao.Contains("Server="))
            {
                string strServerConnection = connectionString.Split(';')[0];
                string strServerToConnect = conexao.Split(';')[0];

                if (strServerConnection.Split('=')[1] != strServerToConnect.Split('=')[1])
                {
                    connectionString = conexao;
                }
            }

            // Both forms of each flag are removed: the form with a trailing semicolon and the bare
            // form that can end the string.
            connectionString = connectionString.Replace("MultipleActiveResultSets=True;", "");
            connectionString = connectionString.Replace("Asynchronous Processing=True;", "");
            connectionString = connectionString.Replace("MultipleActiveResultSets=True", "");
            connectionString = connectionString.Replace("Asynchronous Processing=True", "");
            // Appended directly, with no separator added, so the string is expected to end in a
            // semicolon at this point.
            connectionString += "Connection Timeout=120;";

            return connectionString;
        }

        /// <summary>
        /// Queues a work-load entry for the company, operation GUID and Tipo. A new entry starts as
        /// Pendente with the given attempt limit. An existing one is reset to Pendente with zero
        /// attempts, and its own attempt limit is kept.
        /// </summary>
        public GenericSimpleResult SalvaCargaTrabalho(Guid empresaguid, Guid guidOperacao, byte tipo, byte MAX_TENTATIVAS = 10)
        {
            GenericSimpleResult ret = new GenericSimpleResult();
            try
            {
                // Opens a separate context on the Gerenciador database, whose connection string is
                // derived from the configured "EntitiesContext" string. Its changes are saved
                // independently of the repository's context.
                EntitiesGerenciadorContext entGerenciador = new EntitiesGerenciadorContext(Infra.Information.Configuracao.GetConexao(ConfigurationManager.ConnectionStrings["EntitiesContext"].ConnectionString, "Gerenciador"));
                Models.Bancos.Gerenciador.CargaTrabalho cargaTrabalho = entGerenciador.CargaTrabalho.Where(p => p.EmpresaGUID == empresaguid && p.GUID == guidOperacao && p.Tipo == tipo).FirstOrDefault();
                if (cargaTrabalho == null)
                {
                    Models.Bancos.Gerenciador.CargaTrabalho newCT = new Models.Bancos.Gerenciador.CargaTrabalho();
                    newCT.EmpresaGUID = empresaguid;
                    newCT.GUID = guidOperacao;
                    newCT.Tipo = tipo;
                    newCT.Inclusao = DateTime.Now;
                    newCT.Edicao = DateTime.Now;
                    newCT.Situacao = (byte)Enumerador.Gerenciador.CargaTrabalhoSituacao.Pendente;
                    newCT.MaximoTentativas = MAX_TENTATIVAS;

                    entGerenciador.CargaTrabalho.Add(newCT);
                }
                else
                {
                    cargaTrabalho.Edicao = DateTime.Now;
                    cargaTrabalho.Tentativas = 0;
                    cargaTrabalho.Situacao = (byte)Enumerador.Gerenciador.CargaTrabalhoSituacao.Pendente;
                }

                // Success is set only after this save returns. Any exception is caught and only
                // its message goes back to the caller.
                entGerenciador.SaveChanges();
                ret.Success = true;
            }
            catch (Exception ex)
            {
                ret.Message = ex.Message;
            }
            return ret;
        }

        /// <summary>
        /// processando true marks the start of work on a document and false marks the end. Modelo
        /// 11 uses the ProcessandoDistribuicaoDFe flag and every other modelo uses Processando, so
        /// the two kinds of work are tracked independently.
        /// </summary>
        public GenericSimpleResult SalvarDocumentoFiscalFila(Guid empresaguid, Guid estabelecimentoguid, byte modelo, byte tipo, byte situacao, string observacao, bool processando, Guid documentoguid)
        {
            GenericSimpleResult ret = new GenericSimpleResult();
            try
            {
                EntitiesGerenciadorContext entGerenciador = new EntitiesGerenciadorContext(Infra.Information.Configuracao.GetConexao(ConfigurationManager.ConnectionStrings["EntitiesContext"].ConnectionString, "Gerenciador"));
                DocumentoFiscalFila docFila = entGerenciador.DocumentoFiscalFila.Where(p => p.EmpresaGUID == empresaguid && p.DocumentoGUID == documentoguid).FirstOrDefault();
                // On a finishing call with no row for the document, it falls back to any row whose
                // flag is still set, from any company. That row is then released below.
                if (docFila == null && !processando)
                {
                    if (modelo == 11)
                    {
                        docFila = entGerenciador.DocumentoFiscalFila.Where(p => p.ProcessandoDistribuicaoDFe == true).FirstOrDefault();
                    }
                    else
                    {
                        docFila = entGerenciador.DocumentoFiscalFila.Where(p => p.Processando == true).FirstOrDefault();
                    }
                }

                // Still null here means either a start call for a new document, or a finishing
                // call with nothing to release. Only a start call inserts a new row with its
                // processing flag set; a finishing call with no row left changes nothing.
                if (docFila == null && processando)
                {
                    DocumentoFiscalFila newDocFila = new DocumentoFiscalFila();
                    newDocFila.EmpresaGUID = empresaguid;
                    newDocFila.EstabelecimentoGUID = estabelecimentoguid;
                    newDocFila.GUID = Guid.NewGuid();
                    newDocFila.DocumentoGUID = documentoguid;
                    newDocFila.Modelo = modelo;
                    newDocFila.Tipo = tipo;
                    newDocFila.Inclusao = DateTime.Now;
                    newDocFila.Edicao = DateTime.Now;
                    newDocFila.Situacao = (byte)Enumerador.Gerenciador.DocumentoFiscalFilaSituacao.Pendente;
                    newDocFila.Observacao = observacao;
                    if (modelo == 11)
                    {
                        newDocFila.Processando = false;
                        newDocFila.ProcessandoDistribuicaoDFe = true;
                    }
                    else
                    {
                        newDocFila.Processando = true;
                        newDocFila.ProcessandoDistribuicaoDFe = false;
                    }

                    entGerenciador.DocumentoFiscalFila.Add(newDocFila);
                }
                else if (docFila != null)
                {
                    // Reached whenever a row was found, including a start call whose document
                    // already has a row. In each case the flag for this modelo is cleared and the
                    // row is marked Finalizado instead of being started again.
                    docFila.Edicao = DateTime.Now;
                    if (modelo == 11)
                    {
                        docFila.ProcessandoDistribuicaoDFe = false;
                    }
                    else
                    {
                        docFila.Processando = false;
                    }
                    docFila.Observacao = observacao;
                    docFila.Situacao = (byte)Enumerador.Gerenciador.DocumentoFiscalFilaSituacao.Finalizado;
                }

                entGerenciador.SaveChanges();
                ret.Success = true;
            }
            catch (Exception ex)
            {
                ret.Message = ex.Message;
            }
            return ret;
        }

        /// <summary>
        /// Checks whether the queue is free for this modelo. The query filters only on the flag, so
        /// an in-progress row from any company or establishment causes the failure message.
        /// </summary>
        public GenericSimpleResult BuscarDocumentoFiscalFila(Guid empresaguid, Guid estabelecimentoguid, byte modelo)
        {
            GenericSimpleResult ret = new GenericSimpleResult();
            try
            {
                EntitiesGerenciadorContext entGerenciador = new EntitiesGerenciadorContext(Infra.Information.Configuracao.GetConexao(ConfigurationManager.ConnectionStrings["EntitiesContext"].ConnectionString, "Gerenciador"));
                DocumentoFiscalFila docFila = new DocumentoFiscalFila();
                if (modelo == 11)
                {
                    docFila = entGerenciador.DocumentoFiscalFila.Where(p => p.ProcessandoDistribuicaoDFe == true).FirstOrDefault();
                }
                else
                {
                    docFila = entGerenciador.DocumentoFiscalFila.Where(p => p.Processando == true).FirstOrDefault();
                }

                if (docFila != null)
                {
                    // Success stays unset and the caller gets a message asking it to try again
                    // later.
                    ret.Message = "Requisição em andamento, por favor tente novamente.";
                    return ret;
                }

                ret.Success = true;
            }
            catch (Exception ex)
            {
                ret.Message = ex.Message;
            }
            return ret;
        }

        /// <summary>
        /// Concatenates, with no separators, one header per failing entity followed by one line per
        /// property error.
        /// </summary>
        public string ExceptionDbEntityValidation(System.Data.Entity.Validation.DbEntityValidationException ex)
        {
            string msgError = "";
            foreach (var eve in ex.EntityValidationErrors)
            {
                msgError += string.Format("Entity of type \"{0}\" in state \"{1}\" has the following validation errors:",
                    eve.Entry.Entity.GetType().Name, eve.Entry.State);
                foreach (var ve in eve.ValidationErrors)
                {
                    msgError += string.Format("- Property: \"{0}\", Error: \"{1}\"",
                        ve.PropertyName, ve.ErrorMessage);
                }
            }

            // If the exception has inner exceptions, the built text is discarded. The message of
            // the innermost exception, looking at most two levels down, is returned instead.
            if (ex.InnerException != null)
            {
                msgError = ex.InnerException.Message;
            }
            if (ex.InnerException != null && ex.InnerException.InnerException != null)
            {
                msgError = ex.InnerException.InnerException.Message;
            }

            return msgError;
        }

        /// <summary>
        /// Casts the context's connection to EntityConnection, which throws InvalidCastException
        /// when the context uses a plain store connection, and returns the store connection string
        /// inside it.
        /// </summary>
        public string GetADOConnectionString(EntitiesContext ctx)
        {
            return ((System.Data.Entity.Core.EntityClient.EntityConnection)ctx.Database.Connection).StoreConnection.ConnectionString;
        }
    }
}
