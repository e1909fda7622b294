/*
 * Stores and reads POS equipment records scoped to the caller's EmpresaID. Salvar first requires
 * non-zero establishment and administrator IDs. It then either creates the record after a
 * "/Fiscal/EquipamentoPOS/Novo" check, or loads the existing row by ID and company after an
 * "Editar" check. For an existing row it confirms that the chosen establishment belongs to the
 * same company and copies the editable fields. All of this happens inside one database
 * transaction. GetJson flattens the entities, including related GUIDs, for serialization.
 */
using Models;
using Models.Fiscal;
using Models.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Repository.Seguranca;

namespace Repository.Fiscal
{
    public class EquipamentoPOSRepository : GenericRepository<EquipamentoPOS>
    {
        public EquipamentoPOSRepository(EntitiesContext context) : base(context) { }

        public EquipamentoPOS ObterPorIdDetachado(long id, int empresaId)
        {
            return context.EquipamentoPOS.AsNoTracking().Where(x => x.ID == id && x.EmpresaID == empresaId).FirstOrDefault();
        }

        /// <summary>
        /// Only equipment flagged Principal is considered, so an establishment whose devices are
        /// all non-principal yields null.
        /// </summary>
        public EquipamentoPOS ObterPorEstabelecimento(long estabelecimentoId, Usuario usuario)
        {
            return context.EquipamentoPOS.Where(x => x.EmpresaID == usuario.EmpresaID && x.EstabelecimentoID == estabelecimentoId && x.Principal).FirstOrDefault();
        }

        public void Salvar(EquipamentoPOS equipamento, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    // Validation happens before the permission check, so a user without permission
                    // who sends zeros sees the field message first.
                    if (equipamento.EstabelecimentoID == 0)
                    {
                        throw new Exception("Campo Estabelecimento Obrigatório");
                    }
                    if (equipamento.AdministradoraID == 0)
                    {
                        throw new Exception("Campo Administradora Obrigatório");
                    }

                    AutorizacaoRepository autorizacaoRepo = new AutorizacaoRepository(context);
                    if (equipamento.ID == 0)
                    {
                        if (!autorizacaoRepo.Autorizar(usuario.GrupoPermissaoID, "/Fiscal/EquipamentoPOS/Novo"))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }

                        equipamento.EmpresaID = usuario.EmpresaID;
                        // On creation, the establishment sent by the caller is replaced with the
                        // user's own EstabelecimentoID. A caller-sent value of 5 for a user whose
                        // EstabelecimentoID is 2 is stored as 2.
                        equipamento.EstabelecimentoID = usuario.EstabelecimentoID;
                        Novo(equipamento, usuario);
                    }
                    else
                    {
                        if (!autorizacaoRepo.Autorizar(usuario.GrupoPermissaoID, "/Fiscal/EquipamentoPOS/Editar"))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }

                        EquipamentoPOS bd = context.EquipamentoPOS.Where(x => x.ID == equipamento.ID && x.EmpresaID == usuario.EmpresaID).FirstOrDefault();
                        if (bd == null)
                        {
                            throw new Exception("Registro não encontrado");
                        }
                        // On edit the caller's establishment is kept, so it must exist under the
                        // same company. Otherwise the edit is refused.
                        if (!context.Estabelecimento.Any(e => e.ID == equipamento.EstabelecimentoID && e.EmpresaID == usuario.EmpresaID))
                        {
                            throw new Exception("Estabelecimento não encontrado");
                        }
                        // SerialPOS and EmpresaID are not copied, so edits leave those stored
                        // values unchanged.
                        bd.AdministradoraID = equipamento.AdministradoraID;
                        bd.ChaveRequisicao = equipamento.ChaveRequisicao;
                        bd.Nome = equipamento.Nome;
                        bd.Principal = equipamento.Principal;
                        bd.Estabelecimento = equipamento.Estabelecimento;
                        bd.EstabelecimentoID = equipamento.EstabelecimentoID;
                        context.SaveChanges(usuario);
                    }

                    transaction.Commit();
                }
                catch (Exception e)
                {
                    // Because Commit is skipped, disposal rolls back. The caller receives a new
                    // Exception carrying the message built by InnerException.Exception.
                    throw new Exception(Infra.Resource.InnerException.Exception(e));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        public object GetJson(List<EquipamentoPOS> objetos)
        {
            // Administradora and EmpresaEstabelecimento must be loaded and non-null, because their
            // GUIDs are read. Estabelecimento is emitted as the whole related object rather than
            // as a GUID.
            return objetos.Select(i => new
            {
                i.ID,
                i.InclusaoFormatado,
                i.EdicaoFormatado,
                i.GUID,
                i.EmpresaID,
                i.EstabelecimentoID,
                i.AdministradoraID,
                Administradora = i.Administradora.GUID,
                i.Nome,
                i.ChaveRequisicao,
                i.Estabelecimento,
                i.SerialPOS,
                i.Principal,
                EmpresaEstabelecimento = i.EmpresaEstabelecimento.GUID.ToString()
            });
        }
    }
}
