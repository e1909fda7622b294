/*
 * Establishment repository. It reads an establishment's current tax regime and lists
 * establishments for a whole company or only those the user's permission group may access. It also
 * supports the messaging flow that flags which establishments need publishing, and advances the
 * numbering of a fiscal configuration. The permission-filtered methods share one pattern: load the
 * group, take the establishment IDs with Acesso true, then query establishments of the user's
 * company whose ID is in that set. Both saving methods report failure through GenericSimpleResult
 * instead of throwing.
 */
using Infra;
using Infra.Resource;
using Models;
using Models.dbo;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using ViewModels.Cadastro;
using ViewModels.Componente;
using ViewModels.dbo;

namespace Repository.dbo
{
    public class EstabelecimentoRepository : GenericRepository<Estabelecimento>
    {
        public EstabelecimentoRepository(EntitiesContext context)
       : base(context)
        {


        }

        public EstabelecimentoHistoricoAtualViewModel RegimeAtual(Estabelecimento estabelecimento)
        {
            // The view model starts from the establishment's own Regime with all three contributor
            // flags false; these values stand when there is no history or no open entry.
            var viewModel = new EstabelecimentoHistoricoAtualViewModel()
            {
                Regime = estabelecimento.Regime,
                ContribuinteICMS = false,
                ContribuinteIPI = false,
                ContribuinteISS = false
            };
            // Reading the history collection probes whether it is available; if that throws, the
            // establishment is reloaded untracked with its history included and attached as
            // Unchanged.
            try
            {

                var json = estabelecimento.EstabelecimentoHistorico;
            }
            catch (Exception)
            {
                try
                {
                    estabelecimento = context.Estabelecimento.AsNoTracking().Include(i => i.EstabelecimentoHistorico).Where(w => w.ID == estabelecimento.ID).FirstOrDefault();
                    context.Entry(estabelecimento).State = System.Data.Entity.EntityState.Unchanged;
                }
                catch (Exception)
                {
                    estabelecimento = context.Estabelecimento.AsNoTracking().Include(i => i.EstabelecimentoHistorico).Where(w => w.ID == estabelecimento.ID).FirstOrDefault();
                    context.Entry(estabelecimento).State = System.Data.Entity.EntityState.Unchanged;
                }
            }

            if (estabelecimento.EstabelecimentoHistorico.Any())
            {
                // The current entry is the first one whose Conclusao is null; for example, with
                // one closed and one open entry, the open entry's regime and ICMS, IPI and ISS
                // flags are returned.
                var historicoAtual = estabelecimento.EstabelecimentoHistorico.Where(x => x.Conclusao == null).FirstOrDefault();

                if (historicoAtual != null)
                {
                    viewModel.Regime = historicoAtual.Regime;
                    viewModel.ContribuinteICMS = historicoAtual.ContribuinteICMS;
                    viewModel.ContribuinteIPI = historicoAtual.ContribuinteIPI;
                    viewModel.ContribuinteISS = historicoAtual.ContribuinteISS;
                }
            }

            return viewModel;
        }

        public List<ComboBoxGrandeID> GetEstabelecimentosComboBoxPorPermissao(Usuario usuario)
        {
            var grupoPermissao = context.GrupoPermissao.AsNoTracking().FirstOrDefault(f => f.Id == usuario.GrupoPermissaoID);

            // The allowed IDs come from the group's GrupoPermissaoEstabelecimento rows with Acesso
            // true; Entity Framework turns Contains over this local list into an IN condition in
            // the query below.
            IEnumerable<long> idsEstabelecimentos = grupoPermissao.GrupoPermissaoEstabelecimento.Where(w => w.Acesso == true).Select(s => s.EstabelecimentoID);

            // The company filter is kept as well, so a permission row naming another company's
            // establishment adds nothing to the result.
            var query = from s in context.Estabelecimento.AsNoTracking()
                        where s.EmpresaID == usuario.EmpresaID && idsEstabelecimentos.Contains(s.ID)
                        orderby s.Nome
                        select new ComboBoxGrandeID()
                        {
                            id = s.ID,
                            nome = s.Nome
                        };

            return query.ToList();
        }

        public List<ComboBoxGrandeID> ObterTodosComboBox(int empresaId)
        {
            // Unlike the permission-filtered variant, this lists every establishment of the
            // company, regardless of the user.
            var query = from s in context.Estabelecimento.AsNoTracking()
                        where s.EmpresaID == empresaId
                        orderby s.Nome
                        select new ComboBoxGrandeID()
                        {
                            id = s.ID,
                            nome = s.Nome
                        };

            return query.ToList();
        }

        public List<long> GetEstabelecimentosIdsPorPermissao(Usuario usuario)
        {
            var grupoPermissao = context.GrupoPermissao.AsNoTracking().FirstOrDefault(f => f.Id == usuario.GrupoPermissaoID);

            IEnumerable<long> idsEstabelecimentos = grupoPermissao.GrupoPermissaoEstabelecimento.Where(w => w.Acesso == true).Select(s => s.EstabelecimentoID);

            // Uses the same permission filter as the combo box, projected to IDs only.
            var query = context.Estabelecimento.AsNoTracking()
                .Where(w => w.EmpresaID == usuario.EmpresaID && idsEstabelecimentos.Contains(w.ID)).Select(s => s.ID);

            return query.ToList();
        }

        public List<Estabelecimento> GetEstabelecimentosPorEmpresa(Usuario usuario)
        {
            var grupoPermissao = context.GrupoPermissao.AsNoTracking().FirstOrDefault(f => f.Id == usuario.GrupoPermissaoID);

            IEnumerable<long> idsEstabelecimentos = grupoPermissao.GrupoPermissaoEstabelecimento.Where(w => w.Acesso == true).Select(s => s.EstabelecimentoID);

            // Returns full entities loaded with AsNoTracking, so changes made to them are not
            // picked up by SaveChanges unless they are attached.
            var query = context.Estabelecimento.AsNoTracking()
                .Where(w => w.EmpresaID == usuario.EmpresaID && idsEstabelecimentos.Contains(w.ID));

            return query.ToList();
        }

        /// <summary>
        /// Mensageria - Finaliza atualização de cadastro de estabelecimento.
        /// </summary>
        public GenericSimpleResult SalvarEstabelecimentoRabbit(List<EstabelecimentoRabbitViewModel> dados, int empresaId)
        {
            var result = new GenericSimpleResult();
            try
            {
                // Establishments are tracked here so the flag changes can be saved; entries in
                // dados whose Id matches no establishment of the company are ignored, and
                // establishments absent from dados keep their flag.
                var estabelecimentos = context.Estabelecimento.Where(w => w.EmpresaID == empresaId);

                foreach (var item in estabelecimentos)
                {
                    var model = dados.FirstOrDefault(f => f.Id == item.ID);
                    if (model != null)
                    {
                        item.SincronizarRabbit = model.Rabbit;
                    }
                }
                context.SaveChangesBasic();
                result.Success = true;
            }
            catch (Exception e)
            {
                // Success is not set on failure; the message from InnerException.Exception is
                // returned instead of throwing.
                result.Message = InnerException.Exception(e);
            }
            return result;
        }

        /// <summary>
        /// Mensageria - Pega a lista de estabelecimentos que precisa publicar alteração no cadastro.        
        /// </summary>
        public List<ViewModels.Configuracao.RabbitPorViewModel> ObterTodosEstabelecimentoRabbitParaMensageiro(int empresaId)
        {
            // Only establishments still flagged SincronizarRabbit are listed, each reduced to its
            // GUID and name for the messaging side.
            var query = from s in context.Estabelecimento.AsNoTracking()
                        where s.EmpresaID == empresaId && s.SincronizarRabbit == true
                        select new ViewModels.Configuracao.RabbitPorViewModel()
                        {
                            GUID = s.GUID,
                            Nome = s.Nome
                        };

            return query.ToList();
        }

        /// <summary>
        /// Para mensageria atualizar cadastro da filial.
        /// </summary>
        public Estabelecimento ObterPorId(long estabelecimentoId, int empresaId)
        {
            return context.Estabelecimento
                .FirstOrDefault(x => x.EmpresaID == empresaId && x.ID == estabelecimentoId);
        }

        public GenericSimpleResult SalvarEstabelecimentoConfiguracao(int empresaId, long estabelecimentoId, string serie, string modelo, byte ambiente)
        {
            GenericSimpleResult result = new GenericSimpleResult();

            try
            {
                // The configuration is matched on environment, series and model within the
                // establishment that has this ID in the given company.
                var estabelecimento = context.Estabelecimento.FirstOrDefault
                    (w => w.EmpresaID == empresaId && w.ID == estabelecimentoId).EstabelecimentoConfiguracao.FirstOrDefault
                        (c => c.Ambiente == (byte)ambiente && c.Serie == serie.ToString() && c.Modelo == modelo);

                if (estabelecimento == null)
                {
                    result.Message = "Configuracao de numeracao nao encontrada.";
                    return result;
                }

                // The edit time, the Sincronizar flag and the new number are all saved together by
                // the single SaveChangesBasic call.
                estabelecimento.Edicao = DateTime.Now;

                estabelecimento.Sincronizar = true;
                // Numero is stored as text, so it is parsed to a long, incremented and written
                // back: "41" becomes "42", and a non-numeric value throws and ends up in
                // result.Message.
                long proximaNumeracao = Convert.ToInt64(estabelecimento.Numero) + 1;
                estabelecimento.Numero = proximaNumeracao.ToString();
                context.SaveChangesBasic();
                result.Success = true;
            }
            catch (Exception e)
            {
                result.Message = InnerException.Exception(e);
            }

            return result;
        }
    }
}
