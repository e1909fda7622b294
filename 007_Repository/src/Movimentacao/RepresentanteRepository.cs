/*
 * Saves sales representative records and lists them for combo boxes. Salvar checks the permission
 * on the view route and the required fields. It then creates through Novo, or updates the stored
 * representative and brings its linked databases in line with the list sent in, all inside one
 * transaction. Failures are rethrown as a plain Exception carrying the formatted message, so
 * callers must catch it rather than read a result.
 */
using Infra;
using Models;
using Models.Gerencia;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity.Validation;
using System.Linq;
using ViewModels.Componente;

namespace Repository.Movimentacao
{
    public class RepresentanteRepository : GenericRepository<Representante>
    {
        public RepresentanteRepository(EntitiesContext context)
            : base(context)
        {
        }

        public IEnumerable<ComboBoxGrandeID> ObterComboBox()
        {
            var query =
                from s in context.Representante
                select new ComboBoxGrandeID { id = s.ID, nome = s.Nome };
            // Returned unexecuted; the sorting and the database call happen on enumeration.
            return query.OrderBy(o => o.nome);
        }

        public void Salvar(Representante representante, Usuario usuario, bool contrato = false)
        {
            using (var transacao = context.Database.BeginTransaction())
            {
                try
                {
                    AutorizacaoRepository autorizacaoRepository = new AutorizacaoRepository(context);

                    if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Gerencia/Representantes/Visualizar", ""))
                    {
                        throw new Exception("Atenção: Você não tem autorização para esta ação");
                    }
                    // These checks throw, so they land in the catch below and reach the caller
                    // wrapped in a new Exception.
                    if (String.IsNullOrEmpty(representante.Nome))
                    {
                        throw new Exception("Campo Nome Obrigatório");
                    }
                    if (representante.PessoaID == null)
                    {
                        throw new Exception("Campo Participante Obrigatório");
                    }
                    if (representante.ID == 0)
                    {
                        Novo(representante, usuario);
                    }
                    else
                    {
                        Representante representanteBD = ObterPorId(representante.ID);
                        // Only the name, the linked person and the Cadastrar flags are copied from
                        // the input; the database links are handled separately below.
                        representanteBD.Nome = representante.Nome;
                        representanteBD.PessoaID = representante.PessoaID.Value;
                        representanteBD.CadastrarCEP = representante.CadastrarCEP;
                        representanteBD.CadastrarCEST = representante.CadastrarCEST;
                        representanteBD.CadastrarCFOP = representante.CadastrarCFOP;
                        representanteBD.CadastrarEmpresa = representante.CadastrarEmpresa;
                        representanteBD.CadastrarEmpresaAtivar = representante.CadastrarEmpresaAtivar;
                        representanteBD.CadastrarIBPT = representante.CadastrarIBPT;
                        representanteBD.CadastrarModulo = representante.CadastrarModulo;
                        representanteBD.CadastrarMunicipio = representante.CadastrarMunicipio;
                        representanteBD.CadastrarNBS = representante.CadastrarNBS;
                        representanteBD.CadastrarNCM = representante.CadastrarNCM;
                        // The first pass removes each stored link whose ID is not in the incoming
                        // list; it runs from the last index down so any removal only shifts
                        // positions already visited.
                        for (int i = representanteBD.RepresentanteBaseDados.Count - 1; i >= 0; i--)
                        {
                            if (!representante.RepresentanteBaseDados.Any(x => x.ID == representanteBD.RepresentanteBaseDados.ElementAt(i).ID))
                            {
                                context.RepresentanteBaseDados.Remove(representanteBD.RepresentanteBaseDados.ElementAt(i));
                            }
                        }
                        // The second pass turns each incoming link with ID 0 into a new row added
                        // to the collection, and uses a non-zero ID to update the stored link with
                        // that ID.
                        foreach (var itemBD in representante.RepresentanteBaseDados)
                        {
                            RepresentanteBaseDados representanteBaseDados = itemBD.ID == 0 ? new RepresentanteBaseDados() : representanteBD.RepresentanteBaseDados.FirstOrDefault(x => x.ID == itemBD.ID);
                            // A non-zero ID that matches no stored link gives null and is skipped
                            // rather than created.
                            if (representanteBaseDados != null)
                            {
                                representanteBaseDados.RepresentanteID = representanteBD.ID;
                                representanteBaseDados.BaseDadosID = itemBD.BaseDadosID;
                                if (itemBD.ID == 0)
                                {
                                    representanteBD.RepresentanteBaseDados.Add(representanteBaseDados);
                                }
                            }
                        }
                        // Removals, updates and additions are saved together in this one call.
                        context.SaveChanges(usuario);
                    }
                    // Both the create and edit paths reach this Commit, so Novo's work in the
                    // create path happens inside the same transaction.
                    transacao.Commit();
                }
                catch (Exception err)
                {
                    // The transaction is disposed before the rethrow, so the uncommitted work is
                    // rolled back.
                    transacao.Dispose();
                    throw new Exception((Infra.Resource.InnerException.Exception(err, false)));
                }
            }
        }
    }
}
