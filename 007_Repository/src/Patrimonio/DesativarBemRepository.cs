/*
 * Deactivates one of a company's asset items. It validates the request and checks the user's
 * permission. It then stamps the item with the deactivation date and a status chosen from the
 * motive, adds the deactivation row and queues an audit entry describing where the item was. All
 * steps share the repository's context, and SaveChangesBasic runs last. Any exception is caught
 * and handed back as the result message instead of being thrown.
 */
using Business.Patrimonio;
using Infra.Resource;
using Models;
using Models.Patrimonio;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Linq;

namespace Repository.Patrimonio
{
    public class DesativarBemRepository : GenericRepository<DesativarBem>
    {
        public DesativarBemRepository(EntitiesContext context) : base(context)
        {
        }

        public GenericSimpleResult Salvar(DesativarBem model, Usuario usuario)
        {
            GenericSimpleResult result = new GenericSimpleResult();
            try
            {
                // Business validation runs before the permission check, so an invalid model gets
                // its validation result even when the user lacks permission.
                GenericSimpleResult validar = DesativarBemBusiness.ValidaCampos(model);
                if (!validar.Success)
                    return validar;

                AutorizacaoRepository aRep = new AutorizacaoRepository(context);
                if (!aRep.Autorizar(usuario.GrupoPermissaoID, "/Patrimonio/DesativarBem/Novo", ""))
                {
                    result.Message = "Atenção: Você não tem autorização para esta ação";
                    return result;
                }

                model.EmpresaID = usuario.EmpresaID;
                // The lookup is limited to the user's company, so an ItemID belonging to another
                // company finds nothing.
                var bem = context.Item.FirstOrDefault(f => f.ID == model.ItemID && f.EmpresaID == usuario.EmpresaID);
                var rgAntiga = "";
                // Location codes 0, 1 and 2 name the ambiente, cliente and colaborador; any other
                // code leaves rgAntiga empty in the audit text.
                if (bem.Localizacao == 0)
                {
                    rgAntiga = " do ambiente " + bem.BemAmbiente.Nome;
                }
                else if (bem.Localizacao == 1)
                {
                    rgAntiga = " do cliente " + bem.BemPessoa.Nome;
                }
                else if (bem.Localizacao == 2)
                {
                    rgAntiga = " do colaborador " + bem.BemPessoa.Nome;
                }

                var campotexto = "Alterado localização " + rgAntiga + " para ";

                // The date part of Data and the Hora text are joined and parsed, so Hora "14:30"
                // yields that same day at 14:30; the record and the item both get the combined
                // value.
                var data = Convert.ToDateTime(model.Data.ToShortDateString() + " " + model.Hora);
                model.Data = data;
                bem.BemData = data;

                // Motivo 0 sets status 54, and every other motive sets 53.
                if (model.Motivo == 0)
                    bem.Status = 54;
                else
                    bem.Status = 53;

                campotexto += model.MotivoNome;

                context.DesativarBem.Add(model);

                AuditoriaRepository auditoriaRep = new AuditoriaRepository(context);
                var caminhoOrigem = "/Movimentacao/Produto";
                var auditoria = auditoriaRep.CriarAuditoria((byte)3, "Produtos", caminhoOrigem, caminhoOrigem, bem.ID.ToString(),
                    "[{'campo': 'Nome', 'anterior': '', 'atual': '" + campotexto + "'}]", usuario);

                auditoriaRep.Salvar(auditoria, usuario);

                context.SaveChangesBasic();

                result.Success = true;
            }
            catch (Exception e)
            {
                result.Message = InnerException.Exception(e, false);
            }
            return result;
        }

    }
}
