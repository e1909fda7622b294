/*
 * Reads and saves Observacao records of a company. An observation with a null EstabelecimentoID
 * belongs to no establishment, and the establishment queries return it alongside those of the
 * given establishments. Salvar checks the route permission, rejects codes already used in the
 * company and fills a blank code from ObterProximoCodigo. On edit it copies establishment, code
 * and description onto the stored record.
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

namespace Repository.Aeb {
    public class ObservacaoRepository : GenericRepository<Observacao> {
        public ObservacaoRepository(EntitiesContext context) : base(context)
        {
        }

        /// <summary>
        /// Matches on company and code only, with no establishment filter. ObterPorCodigoComanda
        /// below uses the same filter.
        /// </summary>
        public Observacao ObterPorCodigo(int empresaId, string codigo)
        {
            return context.Observacao
                .FirstOrDefault(f => f.EmpresaID == empresaId && f.Codigo == codigo);
        }

        public List<Observacao> ObterTodosPorEmpresaDetachado(int empresaId) {
            return context.Observacao.AsNoTracking().Where(x => x.EmpresaID == empresaId).ToList();
        }

        public List<Observacao> ObterTodosPorEstabelecimentoOuSem(int empresaId, long estabelecimentoId)
        {
            return context.Observacao.AsNoTracking().Where(x => x.EmpresaID == empresaId && (x.EstabelecimentoID == null || x.EstabelecimentoID == estabelecimentoId)).ToList();
        }

        public Observacao ObterPorCodigoComanda(int empresaId, string codigo)
        {
            return context.Observacao
                .FirstOrDefault(x => x.EmpresaID == empresaId && x.Codigo == codigo);
        }

        /// <summary>
        /// Contains becomes an IN list over the given IDs, and observations of the company without
        /// an establishment are always included.
        /// </summary>
        public List<Observacao> ObterTodosPorEmpresaEstabelecimentos(int empresaId, IEnumerable<long> estabelecimentosId)
        {
            return context.Observacao.AsNoTracking()
                .Where(x => x.EmpresaID == empresaId
                    && (x.EstabelecimentoID == null || estabelecimentosId.Contains(x.EstabelecimentoID.Value)))
                .ToList();
        }

        /// <summary>
        /// Codes are unique per company, not per establishment. The row with ID id is excluded so
        /// an edit can keep its own code.
        /// </summary>
        public bool ExisteCodigoCadastrado(int empresaId, long id, string codigo) {
            return context.Observacao
               .AsNoTracking()
               .Any(a => a.EmpresaID == empresaId && a.ID != id && a.Codigo == codigo);
        }

        /// <summary>
        /// Takes the largest code of the company as an integer and adds one, or returns 1 when the
        /// company has none, so codes "3" and "10" give 11. Every code must parse as an integer,
        /// and the maximum is computed in memory after ToList.
        /// </summary>
        public int ObterProximoCodigo(int empresaId) {
            return Convert.ToInt32(ObterTodos().Any(x => x.EmpresaID == empresaId) ? ObterTodos().Where(x => x.EmpresaID == empresaId).ToList().Max(x => Convert.ToInt32(x.Codigo)) : 0) + 1;
        }

        public IEnumerable<ComboBoxGrandeID> ObterComboBox(int empresaId) {
            return context.Observacao
               .Where(w => w.EmpresaID == empresaId)
               .Select(s => new ComboBoxGrandeID {
                   id = s.ID,
                   nome = s.Descricao
               }).OrderBy(o => o.nome);
        }
        public void Salvar(Observacao observacao, Usuario usuario)
        {
            try
            {
                AutorizacaoRepository _autorizacaoRepository = new AutorizacaoRepository(context);

                if (observacao.ID == 0)
                {
                    if (!_autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Aeb/Observacao/Novo", ""))
                        throw new Exception("Atenção: Você não tem autorização para esta ação");

                    // The duplicate check uses the code as received, before a blank code is
                    // replaced. Novo then runs whether or not a code was generated.
                    if (ExisteCodigoCadastrado(usuario.EmpresaID, 0, observacao.Codigo))
                        throw new Exception("Já existe esse código cadastrado");

                    if (string.IsNullOrEmpty(observacao.Codigo))
                        observacao.Codigo = ObterProximoCodigo(usuario.EmpresaID).ToString();

                        Novo(observacao, usuario);
                }
                else
                {
                    if (!_autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Aeb/Observacao/Editar", ""))
                        throw new Exception("Atenção: Você não tem autorização para esta ação");

                    var retorno = ObterPorId(observacao.ID);

                    // A missing record and one from another company raise the same authorization
                    // message.
                    if (retorno == null || retorno.EmpresaID != usuario.EmpresaID)
                        throw new Exception("Atenção: Você não tem autorização para esta ação");
                    
                    if (retorno.Codigo != observacao.Codigo && ExisteCodigoCadastrado(usuario.EmpresaID, retorno.ID, observacao.Codigo))
                        throw new Exception("Já existe esse código cadastrado");

                    if (string.IsNullOrEmpty(observacao.Codigo))
                        observacao.Codigo = ObterProximoCodigo(usuario.EmpresaID).ToString();

                    // An EstabelecimentoID of 0 is stored as null, so the observation belongs to
                    // no establishment and the queries above list it for every establishment.
                    retorno.EstabelecimentoID = observacao.EstabelecimentoID == null || observacao.EstabelecimentoID == 0 ? null : (long?)observacao.EstabelecimentoID.Value;

                    retorno.Codigo = observacao.Codigo;
                    retorno.Descricao = observacao.Descricao;

                    context.SaveChanges(usuario);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Observations without an establishment get an empty string for EstabelecimentoGUID, and
        /// the others get the GUID as text. The projection runs when enumerated.
        /// </summary>
        public object GetJson(List<Observacao> objetos)
        {
            return from i in objetos
                   select new
                   {
                       i.ID,
                       i.GUID,
                       i.Codigo,
                       i.Descricao,
                       i.EstabelecimentoID,
                       EstabelecimentoGUID = (i.Estabelecimento != null ? i.Estabelecimento.GUID.ToString() : "")
                   };
        }
    }
}
