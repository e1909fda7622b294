/*
 * Reads and saves a company's vehicles, together with their driver and establishment links. The
 * read methods filter by EmpresaID without change tracking. Salvar validates the name, assigns a
 * numeric code when none is given and checks permissions and code uniqueness. It then inserts or
 * updates inside one transaction and reports failure through a GenericSimpleResult message instead
 * of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using Models.Frota;
using Models;
using Models.Seguranca;
using ViewModels.Componente;
using Infra.Resource;
using Repository.Seguranca;

namespace Repository.Frota
{
    public class VeiculoRepository : GenericRepository<Models.Frota.Veiculo>
    {
        public VeiculoRepository(EntitiesContext context)
            : base(context)
        {
        }

        /// <summary>
        /// Returns every vehicle of the company, whatever its Ativo value, as untracked entities
        /// whose changes SaveChanges will not save.
        /// </summary>
        public List<Models.Frota.Veiculo> ObterTodosAtivo(int empresaId)
        {
            return context.Veiculo.AsNoTracking()
                .Where(x => x.EmpresaID == empresaId)
                .ToList();
        }

        /// <summary>
        /// Returns an unexecuted query of id and name pairs sorted by name. It runs only when
        /// enumerated, so the context must still be alive then.
        /// </summary>
        public IEnumerable<ComboBoxGrandeID> ObterTodosComboBox(int empresaId)
        {
            return this.context.Veiculo.AsNoTracking()
                .Where(x => x.EmpresaID == empresaId)
                .Select(s => new ComboBoxGrandeID()
                {
                    id = s.ID,
                    nome = s.Nome
                })
                .OrderBy(o => o.nome);
        }

        /// <summary>
        /// Codigo is text, so each code is parsed and non-numeric codes count as 0. The result is
        /// the highest number plus 1, or 1 when the company has no vehicles; for example, codes
        /// "3", "A7" and "10" give 11. All the company's vehicles are loaded into memory to do
        /// this.
        /// </summary>
        public int ObterProximoCodigo(int empresaId)
        {
            return Convert.ToInt32(ObterTodos().Any(x => x.EmpresaID == empresaId)
                            ? (ObterTodos().Where(x => x.EmpresaID == empresaId).ToList().Max(x => { int n; return int.TryParse(x.Codigo, out n) ? n : 0; })) : 0) + 1;
        }

        /// <summary>
        /// Every early return leaves the transaction uncommitted and Success unset. Success becomes
        /// true only after Commit, and exceptions are turned into Message.
        /// </summary>
        public GenericSimpleResult Salvar(Models.Frota.Veiculo veiculo, Usuario usuario)
        {
            GenericSimpleResult retorno = new GenericSimpleResult();

            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    if (string.IsNullOrEmpty(veiculo.Nome))
                    {
                        retorno.Message = "Atenção: Campo Nome Obrigatório"; return retorno;
                    }

                    if (veiculo.Nome.Length > 80)
                    {
                        retorno.Message = "Limite do campo Nome é 80 caracteres"; return retorno;
                    }

                    // A missing code is filled in before the new/edit branch, so an edited vehicle
                    // without a code also receives the next number.
                    if (String.IsNullOrEmpty(veiculo.Codigo))
                        veiculo.Codigo = this.ObterProximoCodigo(usuario.EmpresaID).ToString();

                    var autorizacaoRepo = new AutorizacaoRepository(context);
                    if (veiculo.ID == 0)
                    {
                        if (!autorizacaoRepo.Autorizar(usuario.GrupoPermissaoID, "/Fiscal/Veiculo/Novo")) { retorno.Message = "Atenção: Você não tem autorização para esta ação"; return retorno; }

                        // ExisteCodigo receives the GUID along with the code and company, and a
                        // true result stops the insert.
                        if (ExisteCodigo(veiculo.Codigo, veiculo.GUID, usuario.EmpresaID))
                        {
                            retorno.Message = "Já existe código cadastrado"; return retorno;
                        }

                        this.Novo(veiculo, usuario);
                    }
                    else
                    {
                        if (!autorizacaoRepo.Autorizar(usuario.GrupoPermissaoID, "/Fiscal/Veiculo/Editar")) { retorno.Message = "Atenção: Você não tem autorização para esta ação"; return retorno; }

                        var veiculoBanco = this.ObterPorId(veiculo.ID);

                        // A vehicle of another company is reported as not found.
                        if (veiculoBanco == null || veiculoBanco.EmpresaID != usuario.EmpresaID)
                        {
                            retorno.Message = "Registro não encontrado"; return retorno;
                        }

                        veiculoBanco.Nome = veiculo.Nome;
                        veiculoBanco.Ativo = veiculo.Ativo;

                        // The uniqueness check runs only when the code changes.
                        if (veiculoBanco.Codigo != veiculo.Codigo && ExisteCodigo(veiculo.Codigo, veiculo.GUID, usuario.EmpresaID))
                        {
                            retorno.Message = "Já existe código cadastrado"; return retorno;
                        }

                        veiculoBanco.Codigo = veiculo.Codigo;
                        veiculoBanco.Tracao = veiculo.Tracao;

                        // With Tracao set, the transport fields are copied from the input; without
                        // it, they are all cleared on the stored vehicle.
                        if (veiculo.Tracao)
                        {
                            veiculoBanco.CapacidadeKG = veiculo.CapacidadeKG ?? null;
                            veiculoBanco.CapacidadeM3 = veiculo.CapacidadeM3 ?? null;
                            veiculoBanco.Placa = veiculo.Placa;
                            veiculoBanco.ProprietarioID = veiculo.ProprietarioID ?? null;
                            veiculoBanco.RENAVAM = veiculo.RENAVAM;
                            veiculoBanco.RNTRC = veiculo.RNTRC;
                            veiculoBanco.Tara = veiculo.Tara ?? null;
                            veiculoBanco.TipoCarroceria = veiculo.TipoCarroceria ?? null;
                            veiculoBanco.TipoRodado = veiculo.TipoRodado ?? null;
                            veiculoBanco.UFID = veiculo.UFID ?? null;
                        }
                        else
                        {
                            veiculoBanco.CapacidadeKG = null;
                            veiculoBanco.CapacidadeM3 = null;
                            veiculoBanco.Placa = null;
                            veiculoBanco.ProprietarioID = null;
                            veiculoBanco.RENAVAM = null;
                            veiculoBanco.RNTRC = null;
                            veiculoBanco.Tara = null;
                            veiculoBanco.TipoCarroceria = null;
                            veiculoBanco.TipoRodado = null;
                            veiculoBanco.UFID = null;
                        }

                        //atualiza condutores
                        for (var i = veiculoBanco.VeiculoCondutor.Count() - 1; i >= 0; i--)
                        {
                            // Stored drivers whose ID is absent from the input are deleted. The
                            // loop runs backward so the indexes passed to ElementAt stay valid if
                            // a removal shortens the collection.
                            if (veiculo.VeiculoCondutor.All(x => x.ID != veiculoBanco.VeiculoCondutor.ElementAt(i).ID))
                            {
                                context.VeiculoCondutor.Remove(veiculoBanco.VeiculoCondutor.ElementAt(i));
                            }
                        }

                        foreach (var item in veiculo.VeiculoCondutor)
                        {
                            //verifica se registro já existe, senão insere novo
                            var veiculoCondutor = item.ID == 0 ? new VeiculoCondutor() : veiculoBanco.VeiculoCondutor.FirstOrDefault(x => x.ID == item.ID);

                            // An input ID of 0 creates a new link. A nonzero ID that matches no
                            // stored link yields null and is skipped, so only links already on
                            // this vehicle can be updated.
                            if (veiculoCondutor != null)
                            {
                                veiculoCondutor.VeiculoID = veiculoBanco.ID;
                                veiculoCondutor.CondutorID = item.CondutorID;

                                if (item.ID == 0)
                                {
                                    //insere novo	
                                    veiculoBanco.VeiculoCondutor.Add(veiculoCondutor);
                                }
                            }
                        }

                        //atualiza estabelecimentos
                        for (var i = veiculoBanco.VeiculoEstabelecimento.Count() - 1; i >= 0; i--)
                        {
                            // Establishments follow the same rule as drivers: stored links missing
                            // from the input are deleted, walking backward.
                            if (veiculo.VeiculoEstabelecimento.All(x => x.ID != veiculoBanco.VeiculoEstabelecimento.ElementAt(i).ID))
                            {
                                context.VeiculoEstabelecimento.Remove(veiculoBanco.VeiculoEstabelecimento.ElementAt(i));
                            }
                        }

                        foreach (var item in veiculo.VeiculoEstabelecimento)
                        {
                            //verifica se registro já existe, senão insere novo
                            var veiculoEstabelecimento = item.ID == 0 ? new VeiculoEstabelecimento() : veiculoBanco.VeiculoEstabelecimento.FirstOrDefault(x => x.ID == item.ID);

                            // This is the same merge as for drivers: ID 0 adds a link, an existing
                            // ID updates EstabelecimentoID, and an unknown ID is ignored.
                            if (veiculoEstabelecimento != null)
                            {
                                veiculoEstabelecimento.VeiculoID = veiculoBanco.ID;
                                veiculoEstabelecimento.EstabelecimentoID = item.EstabelecimentoID;

                                if (item.ID == 0)
                                {
                                    //insere novo	
                                    veiculoBanco.VeiculoEstabelecimento.Add(veiculoEstabelecimento);
                                }
                            }
                        }

                        // Saves the field changes, deletions and new links together, before the
                        // transaction is committed.
                        context.SaveChanges(usuario);
                    }

                    transaction.Commit();

                    retorno.Success = true;
                }
                catch (Exception ex)
                {
                    // The transaction is not committed, and the caller reads the error from
                    // Message.
                    retorno.Message = InnerException.Exception(ex, false);
                }
                finally
                {
                    transaction.Dispose();
                }

                return retorno;
            }
        }
    }
}
