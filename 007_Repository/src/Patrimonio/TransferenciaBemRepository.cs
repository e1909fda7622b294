/*
 * Records the transfer of an asset item to a new location. For a new transfer it checks permission
 * and stamps company, timestamps and a GUID on the model. It validates the target IDs the chosen
 * location needs, relinks the item and sets its date. It then adds the transfer row, queues an
 * audit entry describing the old and new locations, and calls SaveChangesBasic. Transfers with an
 * existing ID only go through the edit permission check. Validation failures and exceptions come
 * back in the result message rather than being thrown.
 */
using Infra.Resource;
using Models;
using Models.Patrimonio;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Linq;

namespace Repository.Patrimonio
{
    public class TransferenciaBemRepository : GenericRepository<TransferenciaBem>
    {
        public TransferenciaBemRepository(EntitiesContext context) : base(context)
        {
        }

        public GenericSimpleResult Salvar(TransferenciaBem model, Usuario usuario)
        {
            GenericSimpleResult result = new GenericSimpleResult();
            try
            {
                AutorizacaoRepository aRep = new AutorizacaoRepository(context);
                // ID 0 is the create path; every other ID goes to the edit branch at the end.
                if (model.ID == 0)
                {
                    if (!aRep.Autorizar(usuario.GrupoPermissaoID, "/Patrimonio/TransferenciaBem/Novo", ""))
                    {
                        result.Message = "Atenção: Você não tem autorização para esta ação";
                        return result;
                    }

                    // Company, inclusion and edit timestamps and a fresh GUID are set on the
                    // server, replacing whatever the caller sent.
                    model.EmpresaID = usuario.EmpresaID;
                    model.Inclusao = DateTime.Now;
                    model.Edicao = DateTime.Now;
                    model.GUID = Guid.NewGuid();

                    // ItemID 0 is rejected before the item lookup.
                    if (model.ItemID == 0)
                    {
                        result.Message = "Selecione o Bem";
                        return result;
                    }
                    // The item lookup is scoped to the user's company.
                    var bem = context.Item.FirstOrDefault(f => f.ID == model.ItemID && f.EmpresaID == usuario.EmpresaID);
                    var rgAntiga = "";
                    // Besides codes 0 to 2, this repository knows code 3, where the item sits in
                    // an ambiente and with a colaborador at once, so the old-location text names
                    // both.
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
                    else if (bem.Localizacao == 3)
                    {
                        rgAntiga = " do ambiente " + bem.BemAmbiente.Nome + " e colaborador " + bem.BemPessoa.Nome;
                    }
                    var campotexto = "Alterado localização " + rgAntiga + " para ";
                    // Each target code first rejects a null or zero ID with a "Selecione" message,
                    // before any lookup or change to the item.
                    if (model.Localizacao == 0)
                    {
                        if (model.PatrimonioAmbienteID == null || model.PatrimonioAmbienteID == 0)
                        {
                            result.Message = "Selecione o Ambiente";
                            return result;
                        }
                        bem.BemPessoaID = null;
                        bem.BemAmbienteID = model.PatrimonioAmbienteID.Value;
                        bem.Localizacao = 0;
                        // The ambiente is looked up after the item is relinked; returning on a
                        // missing ambiente skips SaveChangesBasic, so this call saves none of
                        // those changes.
                        var ambiente = context.PatrimonioAmbiente.FirstOrDefault(f => f.ID == model.PatrimonioAmbienteID.Value && f.EmpresaID == usuario.EmpresaID);
                        if (ambiente == null)
                        {
                            result.Message = "Ambiente não encontrado";
                            return result;
                        }
                        campotexto += " o ambiente " + ambiente.Nome;
                    }
                    else if (model.Localizacao == 1)
                    {
                        // Codes 1 and 2 both resolve the person through Pessoa and differ only in
                        // the code stored and the message wording.
                        if (model.PessoaID == null || model.PessoaID == 0)
                        {
                            result.Message = "Selecione o Cliente";
                            return result;
                        }
                        bem.BemAmbienteID = null;
                        bem.BemPessoaID = model.PessoaID.Value;
                        bem.Localizacao = 1;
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
                        if (model.PessoaID == null || model.PessoaID == 0)
                        {
                            result.Message = "Selecione o Colaborador";
                            return result;
                        }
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
                    else if (model.Localizacao == 3)
                    {
                        // Code 3 needs both IDs. The colaborador is checked before the item is
                        // touched. The ambiente is checked only after both links are set, so when
                        // it is missing the tracked item is changed but not saved by this call.
                        if (model.PatrimonioAmbienteID == null || model.PatrimonioAmbienteID == 0)
                        {
                            result.Message = "Selecione o Ambiente";
                            return result;
                        }
                        if (model.PessoaID == null || model.PessoaID == 0)
                        {
                            result.Message = "Selecione o Colaborador";
                            return result;
                        }
                        var colaborador = context.Pessoa.FirstOrDefault(f => f.ID == model.PessoaID.Value && f.EmpresaID == usuario.EmpresaID);
                        if (colaborador == null)
                        {
                            result.Message = "Colaborador não encontrado";
                            return result;
                        }
                        bem.BemPessoaID = model.PessoaID.Value;
                        bem.BemAmbienteID = model.PatrimonioAmbienteID.Value;
                        bem.Localizacao = 3;
                        var ambiente = context.PatrimonioAmbiente.FirstOrDefault(f => f.ID == model.PatrimonioAmbienteID.Value && f.EmpresaID == usuario.EmpresaID);
                        if (ambiente == null)
                        {
                            result.Message = "Ambiente não encontrado";
                            return result;
                        }
                        campotexto += " o ambiente " + ambiente.Nome + " e colaborador " + colaborador.Nome;
                    }

                    // Joins the date part of Data with the Hora text, so Hora "17:00" gives that
                    // day at 17:00.
                    var data = Convert.ToDateTime(model.Data.ToShortDateString() + " " + model.Hora);
                    model.Data = data;
                    bem.BemData = data;
                    // Copying Localizacao again also covers codes outside 0 to 3. For such a code
                    // the item's links stay as they were, and the audit text ends with "para ".
                    bem.Localizacao = model.Localizacao;

                    context.TransferenciaBem.Add(model);

                    AuditoriaRepository auditoriaRep = new AuditoriaRepository(context);
                    var caminhoOrigem = "/Movimentacao/Produto";
                    // A move to code 3 produces audit text such as "Alterado localização  do
                    // cliente Loja B para  o ambiente Sala A e colaborador Equipe C".
                    var auditoria = auditoriaRep.CriarAuditoria((byte)11, "Produtos", caminhoOrigem, caminhoOrigem, bem.ID.ToString(),
                        "[{'campo': 'Nome', 'anterior': '', 'atual': '" + campotexto + "'}]", usuario);

                    auditoriaRep.Salvar(auditoria, usuario);

                    context.SaveChangesBasic();

                    result.Success = true;
                }
                else
                {
                    // Existing transfers are checked against the "Editar" permission.
                    if (!aRep.Autorizar(usuario.GrupoPermissaoID, "/Patrimonio/TransferenciaBem/Editar", ""))
                    {
                        result.Message = "Atenção: Você não tem autorização para esta ação";
                        return result;
                    }

                }

            }
            catch (Exception e)
            {
                // Exceptions, including parse errors from the combined date text, are turned into
                // the result message.
                result.Message = InnerException.Exception(e, false);
            }
            return result;
        }

    }
}
