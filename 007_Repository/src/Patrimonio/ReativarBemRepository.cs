/*
 * Reactivates an asset item and places it at a new location. After validation and a permission
 * check, it builds text describing the item's old location. It then links the item to the
 * requested ambiente, cliente or colaborador, sets its date and resets its status to 0. Finally it
 * adds the reactivation row, queues an audit entry and calls SaveChangesBasic. Exceptions are
 * caught and returned as the result message.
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
    public class ReativarBemRepository : GenericRepository<ReativarBem>
    {
        public ReativarBemRepository(EntitiesContext context) : base(context)
        {
        }

        public GenericSimpleResult Salvar(ReativarBem model, Usuario usuario)
        {
            GenericSimpleResult result = new GenericSimpleResult();
            try
            {
                // Validation runs before the permission check, so validation errors are reported
                // first.
                GenericSimpleResult validar = ReativarBemBusiness.ValidaCampos(model);
                if (!validar.Success)
                    return validar;

                AutorizacaoRepository aRep = new AutorizacaoRepository(context);
                if (!aRep.Autorizar(usuario.GrupoPermissaoID, "/Patrimonio/ReativarBem/Novo", ""))
                {
                    result.Message = "Atenção: Você não tem autorização para esta ação";
                    return result;
                }

                model.EmpresaID = usuario.EmpresaID;
                // The item is looked up within the user's company only.
                var bem = context.Item.FirstOrDefault(f => f.ID == model.ItemID && f.EmpresaID == usuario.EmpresaID);
                var rgAntiga = "";
                // Old-location codes are 0 for ambiente, 1 for cliente and 2 for colaborador; any
                // other code leaves the text empty.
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
                // Each branch clears the other link before setting the new one, so the item points
                // to an ambiente or to a pessoa, not both. Reading Value on a null ID throws, and
                // the catch below turns that into the message.
                if (model.Localizacao == 0)
                {
                    bem.BemPessoaID = null;
                    bem.BemAmbienteID = model.PatrimonioAmbienteID.Value;
                    bem.Localizacao = 0;
                    var ambiente = context.PatrimonioAmbiente.FirstOrDefault(f => f.ID == model.PatrimonioAmbienteID.Value && f.EmpresaID == usuario.EmpresaID);
                    // Returning here skips SaveChangesBasic, so the link changes already made to
                    // the tracked item are not saved by this call.
                    if (ambiente == null)
                    {
                        result.Message = "Ambiente não encontrado";
                        return result;
                    }
                    campotexto += " o ambiente " + ambiente.Nome;
                }
                else if (model.Localizacao == 1)
                {
                    bem.BemAmbienteID = null;
                    bem.BemPessoaID = model.PessoaID.Value;
                    bem.Localizacao = 1;
                    // Clientes and colaboradores both come from Pessoa; branches 1 and 2 differ
                    // only in the Localizacao code and the wording.
                    var cliente = context.Pessoa.FirstOrDefault(f => f.ID == model.PessoaID.Value && f.EmpresaID == usuario.EmpresaID);
                    if (cliente == null)
                    {
                        result.Message = "Cliente não encontrado";
                        return result;
                    }
                    campotexto += " o cliente " + cliente.Nome;
                }
                else if (model.Localizacao == 2)
                {
                    bem.BemAmbienteID = null;
                    bem.BemPessoaID = model.PessoaID.Value;
                    bem.Localizacao = 2;
                    var colaborador = context.Pessoa.FirstOrDefault(f => f.ID == model.PessoaID.Value && f.EmpresaID == usuario.EmpresaID);
                    if (colaborador == null)
                    {
                        result.Message = "Colaborador não encontrado";
                        return result;
                    }
                    campotexto += " o colaborador " + colaborador.Nome;
                }

                // The date part of Data is joined with the Hora text and parsed, so Hora "08:15"
                // gives that day at 08:15.
                var data = Convert.ToDateTime(model.Data.ToShortDateString() + " " + model.Hora);
                model.Data = data;
                bem.BemData = data;
                // Localizacao is copied again from the model, which also covers codes that no
                // branch handled. Every reactivation sets status 0, whatever the previous status
                // was.
                bem.Localizacao = model.Localizacao;
                bem.Status = 0;

                context.ReativarBem.Add(model);

                AuditoriaRepository auditoriaRep = new AuditoriaRepository(context);
                var caminhoOrigem = "/Movimentacao/Produto";
                // For an item moving from ambiente "Sala A" to cliente "Loja B", the audit text
                // reads "Alterado localização  do ambiente Sala A para  o cliente Loja B", with
                // doubled spaces from the joined fragments.
                var auditoria = auditoriaRep.CriarAuditoria((byte)1, "Produtos", caminhoOrigem, caminhoOrigem, bem.ID.ToString(),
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
