/*
 * Reads and saves AtendimentoAeb records for a company and establishment. LINQ queries handle
 * listing, lookup by code and duplicate checks. Raw SQL queries join each record to its type and
 * to orders whose Situacao is outside 1 to 5, and build AtendimentoViewModel rows from the result.
 * Salvar is the write path: it checks the required IDs and asks AutorizacaoRepository for the
 * route permission. It then inserts one record, inserts a numeric range in lot mode, or updates a
 * stored one, calling ExisteCodigoCadastrado before a code is used.
 */
using Library;
using Models;
using Models.Aeb;
using Models.Seguranca;
using Repository.Seguranca;
using ViewModels.Componente;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using ViewModels.Aeb;

namespace Repository.Aeb
{
    public class AtendimentoAebRepository : GenericRepository<AtendimentoAeb>
    {
        public AtendimentoAebRepository(EntitiesContext context) : base(context)
        {
        }

        public List<AtendimentoAeb> ObterTodosPorEstabelecimento(int empresaId, long estabelecimentoId)
        {
            return context.AtendimentoAeb
                .Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId)
                .ToList();
        }

        /// <summary>
        /// Filters by type value and active flag in the database, then sorts in memory with codes
        /// left-padded to three characters, so "7" ("007") comes before "12" ("012").
        /// </summary>
        public List<AtendimentoAeb> ObterTodosPorEstabelecimentoTipo(int empresaId, long estabelecimentoId, byte tipo)
        {
            return
                context.AtendimentoAeb.
                Where(w => w.EmpresaID == empresaId && w.EstabelecimentoID == estabelecimentoId && w.AtendimentoTipo.Tipo == tipo && w.Ativo)
                .ToList().OrderBy(o => o.Codigo.PadLeft(3, '0')).ToList();
        }

        public IList<AtendimentoAeb> ObterTodosPorEstabelecimentos(int empresaID, IEnumerable<long> estabelecimentosId)
        {
            return context.AtendimentoAeb
                .Where(x => x.EmpresaID == empresaID
                    && estabelecimentosId.Contains(x.EstabelecimentoID))
                .ToList();
        }

        /// <summary>
        /// Returns the first active record with this code whose type value is 1, or null.
        /// ObterPorCodigoMesa below does the same with type value 0.
        /// </summary>
        public AtendimentoAeb ObterPorCodigoComanda(int empresaId, long estabelecimentoId, string codigo)
        {
            return context.AtendimentoAeb
                .FirstOrDefault(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId && x.AtendimentoTipo.Tipo == 1 && x.Ativo && x.Codigo == codigo);
        }

        public AtendimentoAeb ObterPorCodigoMesa(int empresaId, long estabelecimentoId, string codigo)
        {
            return context.AtendimentoAeb
                .FirstOrDefault(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId && x.AtendimentoTipo.Tipo == 0 && x.Ativo && x.Codigo == codigo);
        }

        /// <summary>
        /// Returns a query that runs only when enumerated, and its entities are not tracked, so
        /// edits to them are not saved by SaveChanges on this context.
        /// </summary>
        public IEnumerable<AtendimentoAeb> ObterListDetachado(List<long> ids, int empresaId)
        {
            return context.AtendimentoAeb
                .AsNoTracking()
                .Where(w => ids.Contains(w.ID) && w.EmpresaID == empresaId);
        }

        /// <summary>
        /// The row whose ID equals id is left out, so an edit can keep its own code, while new
        /// records pass 0. Duplicates count within the same company, establishment and type,
        /// inactive rows included.
        /// </summary>
        public bool ExisteCodigoCadastrado(int empresaId, long estabelecimentoId, long id, string codigo, int atendimentoTipoId)
        {
            return context.AtendimentoAeb
               .AsNoTracking()
               .Any(a => a.EmpresaID == empresaId && a.EstabelecimentoID == estabelecimentoId && a.ID != id && a.Codigo == codigo && a.AtendimentoTipoID == atendimentoTipoId);
        }

        /// <summary>
        /// Lists every record of the company, active or not and across establishments, labelled and
        /// sorted by code as text.
        /// </summary>
        public IEnumerable<ComboBoxGrandeID> ObterComboBox(int empresaId)
        {
            return context.AtendimentoAeb
               .Where(w => w.EmpresaID == empresaId)
               .Select(s => new ComboBoxGrandeID
               {
                   id = s.ID,
                   nome = s.Codigo
               }).OrderBy(o => o.nome);
        }

        /// <summary>
        /// Returns the entities created or updated. In lot mode the list holds only codes that were
        /// free, so it is empty when the whole range already exists.
        /// </summary>
        public List<AtendimentoAeb> Salvar(AtendimentoAeb atendimento, Usuario usuario)
        {
            try
            {
                if (atendimento.EstabelecimentoID == 0)
                    throw new Exception("Campo Estabelecimento Obrigatório");

                if (atendimento.AmbienteID == 0)
                    throw new Exception("Campo Ambiente Obrigatório");

                if (atendimento.AtendimentoTipoID == 0)
                    throw new Exception("Campo Tipo de Atendimento Obrigatório");

                List<AtendimentoAeb> atendimentos = new List<AtendimentoAeb>();

                AutorizacaoRepository _autorizacaoRepository = new AutorizacaoRepository(context);

                if (atendimento.ID == 0)
                {
                    if (!_autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Aeb/AtendimentoAeb/Novo", ""))
                        throw new Exception("Atenção: Você não tem autorização para esta ação");

                    // Lot mode ignores atendimento.Codigo and creates one record per integer from
                    // De to Ate inclusive, skipping codes in use. For example, De 1 and Ate 3 with
                    // "2" present adds "1" and "3", all in one SaveChanges.
                    if (atendimento.Lote)
                    {
                        if (atendimento.Ate < atendimento.De)
                            throw new Exception("Campo De não pode ser maior que o campo Até");

                        for (int code = atendimento.De; code <= atendimento.Ate; code++)
                        {
                            // EmpresaID for both the check and the new record comes from the user,
                            // not from the incoming entity.
                            bool jaexiste = ExisteCodigoCadastrado(usuario.EmpresaID, atendimento.EstabelecimentoID, 0, code.ToString(), atendimento.AtendimentoTipoID);

                            if (!jaexiste)
                            {
                                AtendimentoAeb a = new AtendimentoAeb();
                                a.EmpresaID = usuario.EmpresaID;
                                a.EstabelecimentoID = atendimento.EstabelecimentoID; ;
                                a.AmbienteID = atendimento.AmbienteID;
                                a.AtendimentoTipoID = atendimento.AtendimentoTipoID;
                                a.Ativo = true;
                                a.Codigo = code.ToString();

                                context.AtendimentoAeb.Add(a);

                                atendimentos.Add(a);
                            }
                        }
                        context.SaveChanges(usuario);
                    }
                    else
                    {
                        // Outside lot mode, a duplicate throws instead of being skipped, and the
                        // insert goes through the base Novo.
                        if (ExisteCodigoCadastrado(usuario.EmpresaID, atendimento.EstabelecimentoID, 0, atendimento.Codigo, atendimento.AtendimentoTipoID))
                            throw new Exception("Já existe esse código cadastrado");


                        Novo(atendimento, usuario);
                        atendimentos.Add(atendimento);
                    }
                }
                else
                {
                    if (!_autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Aeb/AtendimentoAeb/Editar", ""))
                        throw new Exception("Atenção: Você não tem autorização para esta ação");

                    AtendimentoAeb ap = ObterPorId(atendimento.ID);

                    // A missing record and one from another company raise the same message, so
                    // neither can be edited.
                    if (ap == null || ap.EmpresaID != usuario.EmpresaID)
                        throw new Exception("Atenção: Você não tem autorização para esta ação");

                    // The duplicate check runs only when the code or establishment changes,
                    // passing ap.ID so the record does not clash with itself.
                    if (ap.Codigo != atendimento.Codigo || ap.EstabelecimentoID != atendimento.EstabelecimentoID)
                        if (ExisteCodigoCadastrado(usuario.EmpresaID, atendimento.EstabelecimentoID, ap.ID, atendimento.Codigo, atendimento.AtendimentoTipoID))
                            throw new Exception("Já existe esse código cadastrado");

                    // Only these fields are copied onto the tracked entity, so EmpresaID and every
                    // other stored field keep their loaded values.
                    ap.EstabelecimentoID = atendimento.EstabelecimentoID;
                    ap.AmbienteID = atendimento.AmbienteID;
                    ap.AtendimentoTipoID = atendimento.AtendimentoTipoID;
                    ap.Ativo = atendimento.Ativo;
                    ap.Codigo = atendimento.Codigo;

                    atendimentos.Add(ap);

                    context.SaveChanges(usuario);
                }

                return atendimentos;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Loads the stored record, requires it to belong to the user's company and copies only
        /// Senha. Any failure is rethrown as a plain Exception whose message comes from
        /// Infra.Resource.InnerException.Exception, so the original exception type does not reach
        /// the caller.
        /// </summary>
        public void SalvarSenha(AtendimentoAeb atendimento, Usuario usuario)
        {
            try
            {
                AtendimentoAeb ap = ObterPorId(atendimento.ID);

                if (ap == null || ap.EmpresaID != usuario.EmpresaID)
                    throw new Exception("Atenção: Você não tem autorização para esta ação");

                ap.Senha = atendimento.Senha;

                context.SaveChanges(usuario);
            }
            catch (Exception e)
            {
                throw new Exception(Infra.Resource.InnerException.Exception(e));
            }
        }

        public List<AtendimentoViewModel> GetComandaMesa(int empresaId, long estabelecimentoId, int ambienteId)
        {
            string sql = @"SELECT
   a.Codigo,
   pe.Abertura,
   pe.Fechamento,
   pe.DataUltimoPedido,
   a.ID AtendimentoID,
   pe.ID PedidoID,
   a.AmbienteID,
   at.Tipo,
   pe.Total, 
   pe.Situacao
FROM
   Aeb.Atendimento a
   INNER JOIN Aeb.AtendimentoTipo at ON a.AtendimentoTipoID = at.ID
   LEFT JOIN Aeb.Pedido pe ON a.ID = pe.AtendimentoID AND pe.Situacao not in (1, 2, 3, 4, 5)
WHERE
    a.Ativo = 1 AND a.EmpresaID = @p1 AND a.EstabelecimentoID = @p2 AND 
    (pe.Situacao IS NULL OR pe.Situacao = 0 OR pe.Situacao = 6) AND
    (@p0 = 0 OR a.AmbienteID = @p0)
ORDER BY cast(a.Codigo as INT) ";

            return context.Database.SqlQuery<AtendimentoViewModel>(sql, ambienteId, empresaId, estabelecimentoId).ToList();
        }

        public List<AtendimentoViewModel> GetComandaMesa(int empresaId, long estabelecimentoId, byte tipo, int ambienteId)
        {
            string sql = @"SELECT
   a.Codigo,
   pe.Abertura,
   pe.Fechamento, 
   a.ID AtendimentoID,
   pe.ID PedidoID,
   pe.Total
FROM
   Aeb.Atendimento a
   INNER JOIN Aeb.AtendimentoTipo at ON a.AtendimentoTipoID = at.ID
   LEFT JOIN Aeb.Pedido pe ON a.ID = pe.AtendimentoID AND pe.Situacao not in (1, 2, 3, 4, 5)
WHERE
    a.Ativo = 1 AND a.EmpresaID = @p2 AND a.EstabelecimentoID = @p3 AND 
    (pe.Situacao IS NULL OR pe.Situacao = 0) AND
    at.Tipo = @p0 AND (@p1 = 0 OR a.AmbienteID = @p1)
ORDER BY cast(a.Codigo as INT) ";

            return context.Database.SqlQuery<AtendimentoViewModel>(sql, tipo, ambienteId, empresaId, estabelecimentoId).ToList();
        }

        /// <summary>
        /// pe.ID IS NOT NULL keeps only records joined to an order whose Situacao is outside 1 to
        /// 5, giving one row per such order. This query does not filter on Ativo.
        /// </summary>
        public List<AtendimentoViewModel> GetComandaMesaOcupadas(int empresaId, long estabelecimentoId, int ambienteId)
        {
            string sql = @"SELECT
   a.Codigo,
   pe.Abertura,
   pe.Fechamento, 
   pe.Situacao,
   a.ID AtendimentoID,
   pe.ID PedidoID,
   pe.Total, 
   at.Tipo,  
   pe.Posicoes ,
   pe.NumeroPosicoes
FROM
   Aeb.Atendimento a
   INNER JOIN Aeb.AtendimentoTipo at ON a.AtendimentoTipoID = at.ID
   LEFT JOIN Aeb.Pedido pe ON a.ID = pe.AtendimentoID AND pe.Situacao not in (1, 2, 3, 4, 5)
WHERE
    a.EmpresaID = @p1 AND a.EstabelecimentoID = @p2 AND pe.ID IS NOT NULL AND
    (@p0 = 0 OR a.AmbienteID = @p0)
ORDER BY cast(a.Codigo as INT) ";

            return context.Database.SqlQuery<AtendimentoViewModel>(sql, ambienteId, empresaId, estabelecimentoId).ToList();
        }

        /// <summary>
        /// pe.ID IS NULL keeps active records that have no order with Situacao outside 1 to 5. A
        /// tipo of 10 disables the type filter and an ambienteId of 0 the environment filter, so
        /// tipo 10 with ambienteId 0 lists every such record of the establishment.
        /// </summary>
        public List<AtendimentoViewModel> GetComandaMesaLivres(int empresaId, long estabelecimentoId, byte tipo, int ambienteId)
        {
            string sql = @"SELECT
   a.Codigo,
   pe.Abertura,
   pe.Fechamento, 
   a.ID AtendimentoID,
   pe.ID PedidoID,
   pe.Total, 
   at.Tipo
FROM
   Aeb.Atendimento a
   INNER JOIN Aeb.AtendimentoTipo at ON a.AtendimentoTipoID = at.ID
   LEFT JOIN Aeb.Pedido pe ON a.ID = pe.AtendimentoID AND pe.Situacao not in (1, 2, 3, 4, 5)
WHERE
    a.Ativo = 1 AND a.EmpresaID = @p2 AND a.EstabelecimentoID = @p3 AND 
    pe.ID IS NULL AND (pe.Situacao IS NULL OR pe.Situacao = 0) AND
    (@p0 = 10 OR at.Tipo = @p0) AND (@p1 = 0 OR a.AmbienteID = @p1)
ORDER BY cast(a.Codigo as INT) ";

            return context.Database.SqlQuery<AtendimentoViewModel>(sql, tipo, ambienteId, empresaId, estabelecimentoId).ToList();
        }

        /// <summary>
        /// The projection runs when the caller enumerates or serializes it. Each item then needs
        /// Estabelecimento, AtendimentoTipo and Ambiente available to read their GUIDs.
        /// </summary>
        public object GetJson(List<AtendimentoAeb> objetos)
        {
            return from i in objetos
                   select new
                   {
                       i.ID,
                       i.GUID,
                       i.Ativo,
                       i.Codigo,
                       i.EstabelecimentoID,
                       EstabelecimentoGUID = i.Estabelecimento.GUID,
                       i.AtendimentoTipoID,
                       AtendimentoTipoGUID = i.AtendimentoTipo.GUID,
                       i.AmbienteID,
                       AmbienteGUID = i.Ambiente.GUID
                   };
        }
    }
}
