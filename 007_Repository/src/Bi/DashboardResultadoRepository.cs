/*
 * Saves dashboard result definitions and copies them between databases. Each definition has a
 * title, SQL text and child lists of fields, filters, formulas and joins. Salvar checks an edited
 * definition and, when it already exists, merges each child list into the stored entity inside a
 * transaction on the shared context. Atualizar writes a stored definition into other databases,
 * opening one context per target connection and matching rows by GUID instead of ID. MontaModelo
 * reads a tab item from a chosen database and returns C# source text that rebuilds it, using
 * RetornoBoolean for boolean literals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using System.Transactions;

namespace Repository.Bi
{
    /// <summary>
    /// Repository over the DashboardResultado set. Most methods work through the context handed to
    /// the base class, while Atualizar and MontaModelo also build their own contexts from
    /// connection strings.
    /// </summary>
    public class DashboardResultadoRepository : GenericRepository<Models.Bi.DashboardResultado>
    {
        /// <summary>
        /// The given context becomes the base class context and is shared by every call on this
        /// instance, so entities tracked by one call stay tracked for later calls.
        /// </summary>
        public DashboardResultadoRepository(Models.EntitiesContext context) : base(context) { }

        /// <summary>
        /// Loads every row without change tracking, so edits to the returned objects are not
        /// written by a later SaveChanges on this context. An empty table gives an empty list.
        /// </summary>
        public List<Models.Bi.DashboardResultado> GetTodos()
        {
            return context.DashboardResultado.AsNoTracking().ToList();
        }

        /// <summary>
        /// Unlike GetTodos, these results are tracked by the shared context, so changes made to
        /// them can be saved through it.
        /// </summary>
        public List<Models.Bi.DashboardResultado> GetPorModulo(short moduloId)
        {
            return context.DashboardResultado.Where(x => x.ModuloID == moduloId).ToList();
        }

        /// <summary>
        /// Checks the definition, then either creates it through Novo or merges it into the stored
        /// copy. It only commits if no exception was thrown on the way.
        /// </summary>
        public void Salvar(Models.Bi.DashboardResultado dashboard, Models.Seguranca.Usuario usuario)
        {
            using (var cxt = context.Database.BeginTransaction())
            {
                try
                {
                    // These checks throw inside the try, so their messages reach the caller
                    // through the same wrapping in the catch as database errors.
                    if (string.IsNullOrEmpty(dashboard.Titulo))
                        throw new Exception("Campo Título Obrigatório");
                    if (string.IsNullOrEmpty(dashboard.SQL))
                        throw new Exception("Campo SQL Obrigatório");
                    // SQLDetalhe is required only when MostrarDetalhes is set. With details turned
                    // off, an empty detail query is accepted.
                    if(dashboard.MostrarDetalhes)
                        if (string.IsNullOrEmpty(dashboard.SQLDetalhe))
                            throw new Exception("Campo SQL Detalhe Obrigatório");
                    // At least one field is required, while empty filter, formula and join lists
                    // pass.
                    if (!dashboard.DashboardResultadoCampo.Any())
                        throw new Exception("Não existe nenhum campo selecionado");


                    // ID 0 marks a new definition. Any other value is taken as an update of the
                    // row with that ID, and its child lists are then merged below.
                    if (dashboard.ID == 0)
                        Novo(dashboard, usuario);
                    else
                    {
                        // The stored entity is loaded so that only the scalar properties listed
                        // below and the children are overwritten. Properties not copied here, such
                        // as GUID and Inclusao, keep their stored values.
                        var newObject = ObterPorId(dashboard.ID);

                        newObject.Titulo = dashboard.Titulo;
                        newObject.Tipo = dashboard.Tipo;
                        newObject.Descricao = dashboard.Descricao;
                        newObject.ModuloID = dashboard.ModuloID;
                        newObject.MostrarDetalhes = dashboard.MostrarDetalhes;
                        newObject.SQL = dashboard.SQL;
                        newObject.SQLDetalhe = dashboard.SQLDetalhe;
                        newObject.RetornoDetalhe = dashboard.RetornoDetalhe;
                        newObject.Retorno = dashboard.Retorno;

                        // Deletes each stored field whose ID is missing from the incoming list.
                        // Walking from the last index down keeps the indexes not yet visited valid
                        // if removal also takes the entity out of the collection.
                        for (int i = newObject.DashboardResultadoCampo.Count - 1; i >= 0; i--)
                            if (dashboard.DashboardResultadoCampo.All(x => x.ID != newObject.DashboardResultadoCampo.ElementAt(i).ID))
                                context.DashboardResultadoCampo.Remove(newObject.DashboardResultadoCampo.ElementAt(i));

                        foreach (var item in dashboard.DashboardResultadoCampo)
                        {
                            // Insert-or-update by ID: ID 0 gives a new field, a matching ID gives
                            // the stored one, and a nonzero ID with no match gives null and is
                            // skipped. Example: stored {5, 7} and incoming {5, 0, 9} delete 7,
                            // update 5, add one new field and ignore 9.
                            var CampoBanco = item.ID == 0 ? new Models.Bi.DashboardResultadoCampo() : newObject.DashboardResultadoCampo.FirstOrDefault(x => x.ID == item.ID);
                            if (CampoBanco != null)
                            {
                                CampoBanco.DashboardResultadoID = newObject.ID;
                                CampoBanco.Nome = item.Nome;
                                CampoBanco.NomeExibir = item.NomeExibir;
                                CampoBanco.Tipo = item.Tipo;
                                CampoBanco.Modelo = item.Modelo;
                                CampoBanco.Exibir = item.Exibir;
                                CampoBanco.Nulo = item.Nulo;
                                CampoBanco.NomeParametro = item.NomeParametro;
                                CampoBanco.EstaNoSelect = item.EstaNoSelect;

                                // Only new objects need attaching, by adding them to the parent's
                                // collection. Matched children are already tracked through
                                // newObject.
                                if (item.ID == 0)
                                    newObject.DashboardResultadoCampo.Add(CampoBanco);
                            }
                        }

                        // Filters get the same delete-then-merge pass as fields. JoinBanco here
                        // holds a filter, not a join.
                        for (int i = newObject.DashboardResultadoFiltro.Count - 1; i >= 0; i--)
                            if (dashboard.DashboardResultadoFiltro.All(x => x.ID != newObject.DashboardResultadoFiltro.ElementAt(i).ID))
                                context.DashboardResultadoFiltro.Remove(newObject.DashboardResultadoFiltro.ElementAt(i));

                        foreach (var item in dashboard.DashboardResultadoFiltro)
                        {
                            var JoinBanco = item.ID == 0 ? new Models.Bi.DashboardResultadoFiltro() : newObject.DashboardResultadoFiltro.FirstOrDefault(x => x.ID == item.ID);
                            if (JoinBanco != null)
                            {
                                JoinBanco.DashboardResultadoID = newObject.ID;
                                JoinBanco.Nome = item.Nome;
                                JoinBanco.NomeExibir = item.NomeExibir;
                                JoinBanco.Tipo = item.Tipo;
                                JoinBanco.SQL = item.SQL;
                                JoinBanco.Obrigatorio = item.Obrigatorio;
                                JoinBanco.TipoNumerico = item.TipoNumerico;
                                JoinBanco.Dependencia = item.Dependencia;
                                JoinBanco.DependenciaCampo = item.DependenciaCampo;

                                if (item.ID == 0)
                                    newObject.DashboardResultadoFiltro.Add(JoinBanco);
                            }
                        }

                        // Formulas follow the same pattern and copy only Nome and Formula.
                        for (int i = newObject.DashboardResultadoFormula.Count - 1; i >= 0; i--)
                            if (dashboard.DashboardResultadoFormula.All(x => x.ID != newObject.DashboardResultadoFormula.ElementAt(i).ID))
                                context.DashboardResultadoFormula.Remove(newObject.DashboardResultadoFormula.ElementAt(i));

                        foreach (var item in dashboard.DashboardResultadoFormula)
                        {
                            var JoinBanco = item.ID == 0 ? new Models.Bi.DashboardResultadoFormula() : newObject.DashboardResultadoFormula.FirstOrDefault(x => x.ID == item.ID);
                            if (JoinBanco != null)
                            {
                                JoinBanco.DashboardResultadoID = newObject.ID;
                                JoinBanco.Nome = item.Nome;
                                JoinBanco.Formula = item.Formula;

                                if (item.ID == 0)
                                    newObject.DashboardResultadoFormula.Add(JoinBanco);
                            }
                        }


                        // Joins are merged last under the same rules. Matching is by ID, so a join
                        // edited by the caller must keep its stored ID to be updated instead of
                        // being deleted and added again.
                        for (int i = newObject.DashboardResultadoJoin.Count - 1; i >= 0; i--)
                            if (dashboard.DashboardResultadoJoin.All(x => x.ID != newObject.DashboardResultadoJoin.ElementAt(i).ID))
                                context.DashboardResultadoJoin.Remove(newObject.DashboardResultadoJoin.ElementAt(i));

                        foreach (var item in dashboard.DashboardResultadoJoin)
                        {
                            var JoinBanco = item.ID == 0 ? new Models.Bi.DashboardResultadoJoin() : newObject.DashboardResultadoJoin.FirstOrDefault(x => x.ID == item.ID);
                            if (JoinBanco != null)
                            {
                                JoinBanco.DashboardResultadoID = newObject.ID;
                                JoinBanco.Chave = item.Chave;
                                JoinBanco.ChaveDependente = item.ChaveDependente;
                                JoinBanco.SQL = item.SQL;

                                if (item.ID == 0)
                                    newObject.DashboardResultadoJoin.Add(JoinBanco);
                            }
                        }

                        // One SaveChanges writes the scalar edits, deletions and additions
                        // together, inside the transaction opened above, passing the user to the
                        // context's overload.
                        context.SaveChanges(usuario);
                    }

                    // Reached for both branches. If any earlier step throws, control skips this
                    // line and the transaction is not committed.
                    cxt.Commit();
                }
                catch (Exception e)
                {
                    // Disposing an uncommitted transaction rolls back what it had written before
                    // the error is rethrown.
                    cxt.Dispose();
                    // The original exception is replaced by a plain Exception whose message comes
                    // from Infra.Resource.InnerException.Exception. Callers see only Exception and
                    // read its Message.
                    throw new Exception(Infra.Resource.InnerException.Exception(e));
                }
            }
        }

        public void SalvarCargas()
        {
            using (var cxt = context.Database.BeginTransaction())
            {

            }


        }

        /// <summary>
        /// Copies the stored definition with ID dashboard.ID into each database listed in
        /// dashboard.Itens. It creates the copy where its GUID is absent and overwrites it
        /// otherwise, and merges joins, fields and filters by GUID.
        /// </summary>
        public void Atualizar(ViewModels.Gerencia.ResultadoAtualizaBaseDadosViewModel dashboard, Models.Seguranca.Usuario usuario, string conexao)
        {
            // No transaction spans the loop. Each target is saved on its own, so if a later item
            // fails, targets already processed keep their changes.
            try
            {
                // Read through the shared context. Its child collections are the source for every
                // target.
                var resultado = ObterPorId(dashboard.ID);
                if (resultado == null)
                    throw new Exception("Resultado não encontrado");

                foreach (var item in dashboard.Itens)
                {
                    // Each item ID picks a BaseDados row from the shared context. An unknown ID
                    // stops the whole loop with an exception.
                    var bd = context.BaseDados.FirstOrDefault(x => x.ID == item.ID);
                    if (bd == null)
                        throw new Exception("Base de Dados não encontrado");

                    // The row's Conexao value goes through Infra.Security.Cryptography.Decodificar
                    // and replaces every occurrence of "Empresa" in the conexao template. This
                    // gives a new context bound to that target database.
                    var cxt = new Models.EntitiesContext(conexao.Replace("Empresa", Infra.Security.Cryptography.Decodificar(bd.Conexao)));

                    // The copy is found by GUID, not ID, because it lives in a different database
                    // with its own keys.
                    var newObject = cxt.DashboardResultado.FirstOrDefault(x => x.GUID == resultado.GUID);

                    // A missing copy starts as a new entity carrying the source GUID and a
                    // creation time. It is added to the target context only after its children are
                    // filled in.
                    if (newObject == null)
                    {
                        newObject = new Models.Bi.DashboardResultado();
                        newObject.GUID = resultado.GUID;
                        newObject.Inclusao = DateTime.Now;
                    }

                    // Edicao is set on every run, so each copy is stamped as edited even when no
                    // value changed.
                    newObject.Edicao = DateTime.Now;
                    newObject.Titulo = resultado.Titulo;
                    newObject.Tipo = resultado.Tipo;
                    newObject.Descricao = resultado.Descricao;
                    newObject.ModuloID = resultado.ModuloID;
                    newObject.MostrarDetalhes = resultado.MostrarDetalhes;
                    newObject.SQL = resultado.SQL;
                    newObject.SQLDetalhe = resultado.SQLDetalhe;
                    newObject.RetornoDetalhe = resultado.RetornoDetalhe;
                    newObject.Retorno = resultado.Retorno;

                    // Deletes target joins whose GUID no longer appears in the source. Going
                    // backwards keeps the remaining indexes valid if removal shortens the
                    // collection.
                    for (int i = newObject.DashboardResultadoJoin.Count - 1; i >= 0; i--)
                        if (resultado.DashboardResultadoJoin.All(x => x.GUID != newObject.DashboardResultadoJoin.ElementAt(i).GUID))
                            cxt.DashboardResultadoJoin.Remove(newObject.DashboardResultadoJoin.ElementAt(i));

                    // Insert-or-update by GUID: a source join with no match becomes a new child
                    // with the same GUID, so a second run finds and updates it instead of adding a
                    // duplicate.
                    foreach (var join in resultado.DashboardResultadoJoin)
                    {
                        var JoinBanco = newObject.DashboardResultadoJoin.FirstOrDefault(x => x.GUID == join.GUID);
                        if (JoinBanco == null)
                        {
                            JoinBanco = new Models.Bi.DashboardResultadoJoin();
                            JoinBanco.GUID = join.GUID;
                            JoinBanco.Inclusao = DateTime.Now;
                        }

                        JoinBanco.Edicao = DateTime.Now;

                        // For a new copy, newObject.ID is still 0 at this point. The link then
                        // comes from adding the child to newObject's collection.
                        JoinBanco.DashboardResultadoID = newObject.ID;
                        JoinBanco.SQL = join.SQL;
                        JoinBanco.Chave = join.Chave;
                        JoinBanco.ChaveDependente = join.ChaveDependente;

                        // ID 0 means the child was created in this pass. Existing ones are already
                        // in the collection.
                        if (JoinBanco.ID == 0)
                            newObject.DashboardResultadoJoin.Add(JoinBanco);
                    }

                    // Fields get the same GUID-based delete and merge as joins, copying all their
                    // display and parameter properties.
                    for (int i = newObject.DashboardResultadoCampo.Count - 1; i >= 0; i--)
                        if (resultado.DashboardResultadoCampo.All(x => x.GUID != newObject.DashboardResultadoCampo.ElementAt(i).GUID))
                            cxt.DashboardResultadoCampo.Remove(newObject.DashboardResultadoCampo.ElementAt(i));

                    foreach (var join in resultado.DashboardResultadoCampo)
                    {
                        var JoinBanco = newObject.DashboardResultadoCampo.FirstOrDefault(x => x.GUID == join.GUID);
                        if (JoinBanco == null)
                        {
                            JoinBanco = new Models.Bi.DashboardResultadoCampo();
                            JoinBanco.GUID = join.GUID;
                            JoinBanco.Inclusao = DateTime.Now;
                        }

                        JoinBanco.Edicao = DateTime.Now;

                        JoinBanco.DashboardResultadoID = newObject.ID;

                        JoinBanco.Nome = join.Nome;
                        JoinBanco.NomeExibir = join.NomeExibir;
                        JoinBanco.Tipo = join.Tipo;
                        JoinBanco.Modelo = join.Modelo;
                        JoinBanco.Exibir = join.Exibir;
                        JoinBanco.NomeParametro = join.NomeParametro;
                        JoinBanco.EstaNoSelect = join.EstaNoSelect;
                        JoinBanco.Nulo = join.Nulo;

                        if (JoinBanco.ID == 0)
                            newObject.DashboardResultadoCampo.Add(JoinBanco);
                    }

                    // Filters follow the same GUID pass, including their dependency settings.
                    for (int i = newObject.DashboardResultadoFiltro.Count - 1; i >= 0; i--)
                        if (resultado.DashboardResultadoFiltro.All(x => x.GUID != newObject.DashboardResultadoFiltro.ElementAt(i).GUID))
                            cxt.DashboardResultadoFiltro.Remove(newObject.DashboardResultadoFiltro.ElementAt(i));

                    foreach (var join in resultado.DashboardResultadoFiltro)
                    {
                        var JoinBanco = newObject.DashboardResultadoFiltro.FirstOrDefault(x => x.GUID == join.GUID);
                        if (JoinBanco == null)
                        {
                            JoinBanco = new Models.Bi.DashboardResultadoFiltro();
                            JoinBanco.GUID = join.GUID;
                            JoinBanco.Inclusao = DateTime.Now;
                        }

                        JoinBanco.Edicao = DateTime.Now;

                        JoinBanco.DashboardResultadoID = newObject.ID;
                        JoinBanco.Nome = join.Nome;
                        JoinBanco.NomeExibir = join.NomeExibir;
                        JoinBanco.Tipo = join.Tipo;
                        JoinBanco.TipoNumerico = join.TipoNumerico;
                        JoinBanco.SQL = join.SQL;
                        JoinBanco.Obrigatorio = join.Obrigatorio;
                        JoinBanco.Dependencia = join.Dependencia;
                        JoinBanco.DependenciaCampo = join.DependenciaCampo;

                        if (JoinBanco.ID == 0)
                            newObject.DashboardResultadoFiltro.Add(JoinBanco);
                    }

                    // The root is added last, so its new children are added together with it
                    // through its collections.
                    if (newObject.ID == 0)
                        cxt.DashboardResultado.Add(newObject);

                    // Saves this target before moving on. Each iteration uses its own context, so
                    // nothing tracked carries over to the next item.
                    cxt.SaveChanges();
                }               
            }
            catch (Exception e)
            {
                // Same wrapping as in Salvar: the caller receives a plain Exception with the
                // message built by Infra.Resource.InnerException.Exception.
                throw new Exception(Infra.Resource.InnerException.Exception(e));
            }
        }

        /// <summary>
        /// Returns C# statements that rebuild the tab item whose ID is resultadoId as a
        /// DashboardTabItem named modelo, together with its fields, calculations, alerts, filters,
        /// models, pivot entries and widgets. Links to dashboard result entities are written as
        /// GUID strings, not database IDs.
        /// </summary>
        public string MontaModelo(long resultadoId, string connection, string conexao)
        {
            var retorno = new System.Text.StringBuilder();

            try
            {
                // connection is a template whose "Empresa" token is replaced by conexao exactly as
                // given, with no decoding step. The looked-up row is a tab item.
                var cxt = new Models.EntitiesContext(connection.Replace("Empresa", conexao)).DashboardTabItem.FirstOrDefault(x => x.ID == resultadoId);

                if (cxt == null)
                    throw new Exception("Não encontrado");

                retorno.AppendLine("var modelo = new DashboardTabItem();");
                // The generated item gets a fresh GUID on every call, so two runs on the same item
                // give different identifiers. Only its link to the result keeps the source GUID.
                retorno.AppendLine("modelo.GUID = Guid.Parse(\"" + Guid.NewGuid().ToString() + "\");");
                retorno.AppendLine("modelo.DashboardResultadoGUID = \"" + cxt.DashboardResultado.GUID.ToString() + "\";");
                retorno.AppendLine("modelo.Titulo = \"" + cxt.Titulo + "\";");
                retorno.AppendLine("modelo.Top = " + cxt.Top.ToString() + ";");
                retorno.AppendLine("modelo.Left = " + cxt.Left.ToString() + ";");
                retorno.AppendLine("modelo.LarguraMinimo = " + cxt.LarguraMinimo.ToString() + ";");
                retorno.AppendLine("modelo.AlturaMinimo = " + cxt.AlturaMinimo.ToString() + ";");
                retorno.AppendLine("modelo.Tipo = " + cxt.Tipo.ToString() + ";");
                retorno.AppendLine("modelo.Modelo = " + cxt.Modelo.ToString() + ";");
                retorno.AppendLine("modelo.Cor = \"" + cxt.Cor + "\";");
                retorno.AppendLine("modelo.Altura = " + cxt.Altura.ToString() + ";");
                retorno.AppendLine("modelo.AlturaMinimo = " + cxt.AlturaMinimo.ToString() + ";");
                retorno.AppendLine("modelo.CampoOrdenacao = \"" + cxt.CampoOrdenacao + "\";");
                // Boolean values go through RetornoBoolean so the output holds lowercase C#
                // literals.
                retorno.AppendLine("modelo.ColocarSequencia = " + RetornoBoolean(cxt.ColocarSequencia) + ";");
                retorno.AppendLine("modelo.Colunas = " + cxt.Colunas.ToString() + ";");
                // ColunasLargura is written without quotes, so its stored text becomes a bare
                // expression in the generated code.
                retorno.AppendLine("modelo.ColunasLargura = " + cxt.ColunasLargura + ";");
                retorno.AppendLine("modelo.DashboardGraficoTipo = " + cxt.DashboardGraficoTipo.ToString() + ";");
                retorno.AppendLine("modelo.Imagem = \"" + cxt.Imagem + "\";");
                retorno.AppendLine("modelo.Largura = " + cxt.Largura.ToString() + ";");
                retorno.AppendLine("modelo.LarguraMinimo = " + cxt.LarguraMinimo.ToString() + ";");
                retorno.AppendLine("modelo.LimitarRegistros = " + RetornoBoolean(cxt.LimitarRegistros) + ";");
                retorno.AppendLine("modelo.LimitarRegistrosQuantidade = " + cxt.LimitarRegistrosQuantidade.ToString() + ";");
                retorno.AppendLine("modelo.Linhas = " + cxt.Linhas.ToString() + ";");
                retorno.AppendLine("modelo.MostrarPercentual = " + RetornoBoolean(cxt.MostrarPercentual) + ";");
                retorno.AppendLine("modelo.OrdernacaoDecrescente = " + RetornoBoolean(cxt.OrdernacaoDecrescente) + ";");
                retorno.AppendLine("modelo.Paisagem = " + RetornoBoolean(cxt.Paisagem) + ";");
                retorno.AppendLine("modelo.PivotAgregacao = \"" + cxt.PivotAgregacao + "\";");
                retorno.AppendLine("modelo.Sequencia = " + cxt.Sequencia.ToString() + ";");
                retorno.AppendLine("modelo.TextoAlinhamento = " + cxt.TextoAlinhamento.ToString() + ";");
                retorno.AppendLine("modelo.TextoFonte = \"" + cxt.TextoFonte + "\";");
                // Nullable flags are written only when they have a value. Otherwise the generated
                // property keeps its default.
                if (cxt.TextoHiperLink.HasValue)
                    retorno.AppendLine("modelo.TextoHiperLink = " + RetornoBoolean(cxt.TextoHiperLink.Value) + ";");
                retorno.AppendLine("modelo.TextoHiperLinkUrl = \"" + cxt.TextoHiperLinkUrl + "\";");
                if (cxt.TextoItalico.HasValue)
                    retorno.AppendLine("modelo.TextoItalico = " + RetornoBoolean(cxt.TextoItalico.Value) + ";");
                if (cxt.TextoNegrito.HasValue)
                    retorno.AppendLine("modelo.TextoNegrito = " + RetornoBoolean(cxt.TextoNegrito.Value) + ";");
                retorno.AppendLine("modelo.TextoTamanho = " + cxt.TextoTamanho.ToString() + ";");
                if (cxt.TextoUnderline.HasValue)
                    retorno.AppendLine("modelo.TextoUnderline = " + RetornoBoolean(cxt.TextoUnderline.Value) + ";");
                retorno.AppendLine("modelo.Tipo = " + cxt.Tipo.ToString() + ";");

                // X1 numbers fields and is reset to 1 before each later collection, which is safe
                // because every collection uses its own variable prefix. Example: two fields, the
                // first with two calculations and the second with one, give modelCampo1,
                // modelCampo2 and modelCalculo1, modelCalculo2, modelCalculo3.
                short X1 = 1;
                short XC = 1;
                short XA = 1;
                //salva os campos
                foreach (var campo in cxt.DashboardTabItemCampo)
                {
                    retorno.AppendLine("");
                    retorno.AppendLine(string.Format("var modelCampo{0} = new DashboardTabItemCampo();", X1));
                    retorno.AppendLine(string.Format("modelCampo{0}.Agrupamento = " + campo.Agrupamento.ToString() + ";", X1));
                    retorno.AppendLine(string.Format("modelCampo{0}.Agrupar = " + RetornoBoolean(campo.Agrupar) + ";", X1));
                    retorno.AppendLine(string.Format("modelCampo{0}.AgruparTipo = " + campo.AgruparTipo.ToString() + ";", X1));
                    // The field refers to its result field by GUID string, so the generated code
                    // does not depend on IDs in the source database.
                    retorno.AppendLine(string.Format("modelCampo{0}.DashboardResultadoCampoGUID = \"" + campo.DashboardResultadoCampo.GUID.ToString() + "\";", X1));
                    retorno.AppendLine(string.Format("modelCampo{0}.Formato = " + campo.Formato.ToString() + ";", X1));
                    retorno.AppendLine(string.Format("modelCampo{0}.NaoMostrarResumo = " + RetornoBoolean(campo.NaoMostrarResumo) + ";", X1));
                    retorno.AppendLine(string.Format("modelCampo{0}.NomeExibir = \"" + campo.NomeExibir + "\";", X1));
                    retorno.AppendLine(string.Format("modelCampo{0}.Sequencia = " + campo.Sequencia.ToString() + ";", X1));
                    retorno.AppendLine(string.Format("modelCampo{0}.Width = " + campo.Width.ToString() + ";", X1));

                    // XC and XA are declared before the field loop and keep counting across
                    // fields, so every calculation and alert variable gets its own name.
                    //salva os calculos
                    foreach (var calculo in campo.DashboardTabItemCalculo)
                    {
                        retorno.AppendLine("");
                        retorno.AppendLine(string.Format("var modelCalculo{0} = new DashboardTabItemCalculo();", XC));
                        retorno.AppendLine(string.Format("modelCalculo{0}.ModeloAgrupamento = " + calculo.ModeloAgrupamento.ToString() + ";", XC));
                        retorno.AppendLine(string.Format("modelCalculo{0}.Tipo = " + calculo.Tipo.ToString() + ";", XC));
                        retorno.AppendLine(string.Format("modelCalculo{0}.Valor = \"" + calculo.Valor + "\";", XC));
                        // The optional link to a result field is written only when the navigation
                        // is not null. Otherwise the generated property stays unset.
                        if (calculo.DashboardResultadoCampo != null)
                            retorno.AppendLine(string.Format("modelCalculo{0}.DashboardResultadoCampoGUID = \"" + calculo.DashboardResultadoCampo.GUID.ToString() + "\";", XC));
                        retorno.AppendLine(string.Format("modelCampo{0}.DashboardTabItemCalculo.Add(modelCalculo{1});", X1, XC));
                        XC++;
                    }

                    //salva os alertas
                    foreach (var alerta in campo.DashboardTabItemCampoAlerta)
                    {
                        retorno.AppendLine("");
                        retorno.AppendLine(string.Format("var modelAlerta{0} = new DashboardTabItemCampoAlerta();", XA));
                        retorno.AppendLine(string.Format("modelAlerta{0}.BarraMaximo = " + alerta.BarraMaximo.ToString() + ";", XA));
                        // Decimals are written as quoted text passed to Convert.ToDecimal, so the
                        // generated code parses a string that was formatted here with the current
                        // culture.
                        retorno.AppendLine(string.Format("modelAlerta{0}.BarraMaximoValor = Convert.ToDecimal(\"" + alerta.BarraMaximoValor.ToString() + "\");", XA));
                        retorno.AppendLine(string.Format("modelAlerta{0}.BarraMinima = " + alerta.BarraMinima.ToString() + ";", XA));
                        retorno.AppendLine(string.Format("modelAlerta{0}.BarraMinimaValor = Convert.ToDecimal(\"" + alerta.BarraMinimaValor.ToString() + "\");", XA));
                        retorno.AppendLine(string.Format("modelAlerta{0}.BarraMostrarSomente = " + RetornoBoolean(alerta.BarraMostrarSomente) + ";", XA));
                        retorno.AppendLine(string.Format("modelAlerta{0}.BarraNegativaCor = \"" + alerta.BarraNegativaCor + "\";", XA));
                        retorno.AppendLine(string.Format("modelAlerta{0}.BarraPositivaCor = \"" + alerta.BarraPositivaCor + "\";", XA));
                        retorno.AppendLine(string.Format("modelAlerta{0}.Cor = \"" + alerta.Cor + "\";", XA));
                        retorno.AppendLine(string.Format("modelAlerta{0}.Ordenacao = " + alerta.Ordenacao.ToString() + ";", XA));
                        retorno.AppendLine(string.Format("modelAlerta{0}.RegraFim = " + alerta.RegraFim.ToString() + ";", XA));
                        retorno.AppendLine(string.Format("modelAlerta{0}.RegraInicio = " + alerta.RegraInicio.ToString() + ";", XA));
                        retorno.AppendLine(string.Format("modelAlerta{0}.Tipo = " + alerta.Tipo.ToString() + ";", XA));
                        retorno.AppendLine(string.Format("modelAlerta{0}.ValorFim = \"" + alerta.ValorFim + "\";", XA));
                        retorno.AppendLine(string.Format("modelAlerta{0}.ValorInicio = \"" + alerta.ValorInicio + "\";", XA));
                        retorno.AppendLine(string.Format("modelCampo{0}.DashboardTabItemCampoAlerta.Add(modelAlerta{1});", X1, XA));
                        XA++;
                    }

                    retorno.AppendLine("");
                    // Each field is added to modelo only after its calculations and alerts, so the
                    // generated code fills every child before attaching it.
                    retorno.AppendLine(string.Format("modelo.DashboardTabItemCampo.Add(modelCampo{0});", X1));
                    X1++;
                }

                // Filters restart the counter and refer to their result filter by GUID.
                X1 = 1;
                //salva os filtros
                foreach (var filtro in cxt.DashboardTabItemFiltro)
                {
                    retorno.AppendLine("");
                    retorno.AppendLine(string.Format("var modelFiltro{0} = new DashboardTabItemFiltro();", X1));
                    retorno.AppendLine(string.Format("modelFiltro{0}.DashboardResultadoFiltroGUID = \"" + filtro.DashboardResultadoFiltro.GUID.ToString() + "\";", X1));
                    retorno.AppendLine(string.Format("modelFiltro{0}.DropDown = \"" + filtro.DropDown + "\";", X1));
                    retorno.AppendLine(string.Format("modelFiltro{0}.Filtro = \"" + filtro.Filtro + "\";", X1));
                    retorno.AppendLine(string.Format("modelFiltro{0}.Logico = " + RetornoBoolean(filtro.Logico) + ";", X1));
                    retorno.AppendLine(string.Format("modelFiltro{0}.Mes = " + filtro.Mes.ToString() + ";", X1));
                    retorno.AppendLine(string.Format("modelFiltro{0}.Moeda = Convert.ToDecimal(\"" + filtro.Moeda.ToString() + "\");", X1));
                    retorno.AppendLine(string.Format("modelFiltro{0}.Numero = " + filtro.Numero.ToString() + ";", X1));
                    retorno.AppendLine(string.Format("modelFiltro{0}.PeriodoEscolhido = " + filtro.PeriodoEscolhido.ToString() + ";", X1));
                    retorno.AppendLine(string.Format("modelFiltro{0}.PeriodoEscolhidoNome = \"" + filtro.PeriodoEscolhidoNome + "\";", X1));
                    // Dates use ToShortDateString, which drops the time of day and follows the
                    // current culture's short date format. Convert.ToDateTime reads it back when
                    // the generated code runs.
                    if(filtro.PeriodoFim.HasValue)
                        retorno.AppendLine(string.Format("modelFiltro{0}.PeriodoFim = Convert.ToDateTime(\"" + filtro.PeriodoFim.Value.ToShortDateString() + "\");", X1));
                    if (filtro.PeriodoInicio.HasValue)
                        retorno.AppendLine(string.Format("modelFiltro{0}.PeriodoInicio = Convert.ToDateTime(\"" + filtro.PeriodoInicio.Value.ToShortDateString() + "\");", X1));
                    retorno.AppendLine(string.Format("modelFiltro{0}.PeriodoTipo = " + filtro.PeriodoTipo.ToString() + ";", X1));
                    retorno.AppendLine(string.Format("modelFiltro{0}.PeriodoTipoNome = \"" + filtro.PeriodoTipoNome + "\";", X1));
                    retorno.AppendLine(string.Format("modelFiltro{0}.Sequencia = " + filtro.Sequencia.ToString() + ";", X1));
                    retorno.AppendLine(string.Format("modelFiltro{0}.Texto = \"" + filtro.Texto + "\";", X1));
                    retorno.AppendLine(string.Format("modelFiltro{0}.TipoCondicao = " + filtro.TipoCondicao.ToString() + ";", X1));
                    retorno.AppendLine(string.Format("modelFiltro{0}.TipoFiltro = " + filtro.TipoFiltro.ToString() + ";", X1));
                    retorno.AppendLine(string.Format("modelo.DashboardTabItemFiltro.Add(modelFiltro{0});", X1));
                    X1++;
                }

                // Models restart the counter. Each may refer to a result field by GUID, written
                // only when that link is present.
                X1 = 1;
                //salva os modelos
                foreach(var modelo in cxt.DashboardTabItemModelo)
                {
                    retorno.AppendLine("");
                    retorno.AppendLine(string.Format("var modelModelo{0} = new DashboardTabItemModelo();", X1));
                    retorno.AppendLine(string.Format("modelModelo{0}.Agrupamento = " + modelo.Agrupamento.ToString() + ";", X1));
                    retorno.AppendLine(string.Format("modelModelo{0}.Tipo = " + modelo.Tipo.ToString() + ";", X1));
                    retorno.AppendLine(string.Format("modelModelo{0}.ValorManual = " + modelo.ValorManual.ToString() + ";", X1));
                    if (modelo.DashboardResultadoCampo != null)
                        retorno.AppendLine(string.Format("modelModelo{0}.DashboardResultadoCampoGUID = \"" + modelo.DashboardResultadoCampo.GUID.ToString() + "\";", X1));
                    retorno.AppendLine(string.Format("modelo.DashboardTabItemModelo.Add(modelModelo{0});", X1));
                    X1++;
                }

                // Pivot entries carry only a name and a type.
                X1 = 1;
                //salva os pivot colunas e linhas
                foreach (var pivot in cxt.DashboardTabItemPivotColunasLinhas)
                {
                    retorno.AppendLine("");
                    retorno.AppendLine(string.Format("var modelPivot{0} = new DashboardTabItemPivotColunasLinhas();", X1));
                    retorno.AppendLine(string.Format("modelPivot{0}.Nome = \"" + pivot.Nome + "\";", X1));
                    retorno.AppendLine(string.Format("modelPivot{0}.Tipo = " + pivot.Tipo.ToString() + ";", X1));
                    retorno.AppendLine(string.Format("modelo.DashboardTabItemPivotColunasLinhas.Add(modelPivot{0});", X1));
                    X1++;
                }

                // Widgets have three title blocks of identical shape. Each block's field link is
                // optional and written only when present.
                X1 = 1;
                //salva os widgets
                foreach (var widget in cxt.DashboardTabItemWidget)
                {
                    retorno.AppendLine("");
                    retorno.AppendLine(string.Format("var modelWidget{0} = new DashboardTabItemWidget();", X1));
                    retorno.AppendLine(string.Format("modelWidget{0}.Titulo1 = \"" + widget.Titulo1 + "\";", X1));
                    retorno.AppendLine(string.Format("modelWidget{0}.Titulo1Agrupamento = " + widget.Titulo1Agrupamento.ToString() + ";", X1));                    
                    retorno.AppendLine(string.Format("modelWidget{0}.Titulo1CampoNome = \"" + widget.Titulo1CampoNome + "\";", X1));
                    retorno.AppendLine(string.Format("modelWidget{0}.Titulo1Cor = \"" + widget.Titulo1Cor + "\";", X1));
                    retorno.AppendLine(string.Format("modelWidget{0}.Titulo1Icon = \"" + widget.Titulo1Icon + "\";", X1));
                    retorno.AppendLine(string.Format("modelWidget{0}.Titulo1IconPosicao = " + widget.Titulo1IconPosicao.ToString() + ";", X1));
                    retorno.AppendLine(string.Format("modelWidget{0}.Titulo1Negrito = " + RetornoBoolean(widget.Titulo1Negrito) + ";", X1));
                    retorno.AppendLine(string.Format("modelWidget{0}.Titulo1Style = \"" + widget.Titulo1Style + "\";", X1));
                    retorno.AppendLine(string.Format("modelWidget{0}.Titulo1Tipo = " + widget.Titulo1Tipo.ToString() + ";", X1));
                    retorno.AppendLine(string.Format("modelWidget{0}.Titulo1Valor = " + widget.Titulo1Valor.ToString() + ";", X1));
                    if (widget.Titulo1Campo != null)
                        retorno.AppendLine(string.Format("modelWidget{0}.Titulo1CampoGUID = \"" + widget.Titulo1Campo.GUID.ToString() + "\";", X1));
                    retorno.AppendLine(string.Format("modelWidget{0}.Titulo2 = \"" + widget.Titulo2 + "\";", X1));
                    retorno.AppendLine(string.Format("modelWidget{0}.Titulo2Agrupamento = " + widget.Titulo2Agrupamento.ToString() + ";", X1));
                    retorno.AppendLine(string.Format("modelWidget{0}.Titulo2CampoNome = \"" + widget.Titulo2CampoNome + "\";", X1));
                    retorno.AppendLine(string.Format("modelWidget{0}.Titulo2Cor = \"" + widget.Titulo2Cor + "\";", X1));
                    retorno.AppendLine(string.Format("modelWidget{0}.Titulo2Icon = \"" + widget.Titulo2Icon + "\";", X1));
                    retorno.AppendLine(string.Format("modelWidget{0}.Titulo2IconPosicao = " + widget.Titulo2IconPosicao.ToString() + ";", X1));
                    retorno.AppendLine(string.Format("modelWidget{0}.Titulo2Negrito = " + RetornoBoolean(widget.Titulo2Negrito) + ";", X1));
                    retorno.AppendLine(string.Format("modelWidget{0}.Titulo2Style = \"" + widget.Titulo2Style + "\";", X1));
                    retorno.AppendLine(string.Format("modelWidget{0}.Titulo2Tipo = " + widget.Titulo2Tipo.ToString() + ";", X1));
                    retorno.AppendLine(string.Format("modelWidget{0}.Titulo2Valor = " + widget.Titulo2Valor.ToString() + ";", X1));
                    if (widget.Titulo2Campo != null)
                        retorno.AppendLine(string.Format("modelWidget{0}.Titulo2CampoGUID = \"" + widget.Titulo2Campo.GUID.ToString() + "\";", X1));
                    retorno.AppendLine(string.Format("modelWidget{0}.Titulo3 = \"" + widget.Titulo3 + "\";", X1));
                    retorno.AppendLine(string.Format("modelWidget{0}.Titulo3Agrupamento = " + widget.Titulo3Agrupamento.ToString() + ";", X1));
                    retorno.AppendLine(string.Format("modelWidget{0}.Titulo3CampoNome = \"" + widget.Titulo3CampoNome + "\";", X1));
                    retorno.AppendLine(string.Format("modelWidget{0}.Titulo3Cor = \"" + widget.Titulo3Cor + "\";", X1));
                    retorno.AppendLine(string.Format("modelWidget{0}.Titulo3Icon = \"" + widget.Titulo3Icon + "\";", X1));
                    retorno.AppendLine(string.Format("modelWidget{0}.Titulo3IconPosicao = " + widget.Titulo3IconPosicao.ToString() + ";", X1));
                    retorno.AppendLine(string.Format("modelWidget{0}.Titulo3Negrito = " + RetornoBoolean(widget.Titulo3Negrito) + ";", X1));
                    retorno.AppendLine(string.Format("modelWidget{0}.Titulo3Style = \"" + widget.Titulo3Style + "\";", X1));
                    retorno.AppendLine(string.Format("modelWidget{0}.Titulo3Tipo = " + widget.Titulo3Tipo.ToString() + ";", X1));
                    retorno.AppendLine(string.Format("modelWidget{0}.Titulo3Valor = " + widget.Titulo3Valor.ToString() + ";", X1));
                    if (widget.Titulo3Campo != null)
                        retorno.AppendLine(string.Format("modelWidget{0}.Titulo3CampoGUID = \"" + widget.Titulo3Campo.GUID.ToString() + "\";", X1));
                    retorno.AppendLine(string.Format("modelo.DashboardTabItemWidget.Add(modelWidget{0});", X1));
                    X1++;
                }
            }
            catch (Exception e)
            {
                // Same wrapping as the other methods. Any failure throws, so no partly built text
                // is returned.
                throw new Exception(Infra.Resource.InnerException.Exception(e));
            }

            // On success, returns all generated statements joined by line breaks.
            return retorno.ToString();
        }

        /// <summary>
        /// Returns "true" or "false". Boolean.ToString would give "True" or "False", which are not
        /// valid C# literals in the generated code.
        /// </summary>
        public string RetornoBoolean(Boolean parametro)
        {
            if (parametro)
                return "true";
            return "false";
        }
    }
}
