/*
 * Changes and resets a collaborator's password on the Pessoa record, which holds the password only
 * in the form returned by Cryptography.Codificar. AlterarSenha works inside a transaction and
 * throws on any failure. ResetarSenha checks permission and reports failure through a
 * GenericSimpleResult instead of throwing.
 */
using System;
using System.Linq.Expressions;
using Models.dbo;
using ViewModels.dbo;
using Infra.Security;
using Infra.Resource;

namespace Repository.dbo
{
    public partial class PessoaRepository : GenericRepository<Pessoa>
    {
        /// <summary>
        /// The collaborator must belong to the user's company, and the new password must match its
        /// repetition. A current password is demanded only when one is already stored, and it is
        /// checked by encoding the typed value and comparing the encoded forms. The commit runs
        /// only after the save succeeds, so an exception leaves the transaction uncommitted.
        /// </summary>
        public void AlterarSenha(ViewModels.Seguranca.SenhaViewModel senhaViewModel, Models.Seguranca.Usuario usuario)
        {
            using (var c = context.Database.BeginTransaction())
            {
                try
                {
                    var colaborador = this.ObterPorId(senhaViewModel.PessoaID);

                    if (colaborador.EmpresaID != usuario.EmpresaID)
                        throw new Exception("Colaborador não encontrado!");

                    if (senhaViewModel.NovaSenha != senhaViewModel.RepetirSenha)
                        throw new Exception("Nova senha não confere com repetir senha!");

                    if (!string.IsNullOrEmpty(colaborador.Senha))
                    {
                        if (string.IsNullOrEmpty(senhaViewModel.SenhaAtual))
                            throw new Exception("Senha atual inválido!");

                        var senhaAtual = Cryptography.Codificar(senhaViewModel.SenhaAtual);

                        if (colaborador.Senha != senhaAtual)
                            throw new Exception("Senha digitada inválido!");
                    }

                    colaborador.Senha = Cryptography.Codificar(senhaViewModel.NovaSenha);
                    context.SaveChanges(usuario);

                    c.Commit();
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    c.Dispose();
                }
            }
        }

        /// <summary>
        /// The company check runs before the permission check, and Success is set only after the
        /// save; any exception becomes the result's Message.
        /// </summary>
        public GenericSimpleResult ResetarSenha(long id, Models.Seguranca.Usuario usuario)
        {
            GenericSimpleResult returnValue = new GenericSimpleResult();
            try
            {
                var colaborador = this.ObterPorId(id);

                if (colaborador.EmpresaID != usuario.EmpresaID)
                {
                    returnValue.Message = "Colaborador não encontrado!";
                    return returnValue;
                }

                var _autorizacaoRepository = new Repository.Seguranca.AutorizacaoRepository(context);
                if (!_autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Cadastro/Colaborador/ResetarSenha", ""))
                {
                    returnValue.Message = "Atenção: Você não tem autorização para esta ação";
                    return returnValue;
                }

                // Uses the ColaboradorSenhaPadrao setting, falling back to a fixed literal when
                // the setting returns null, and stores only its encoded form.
                colaborador.Senha = Cryptography.Codificar(AppSettings.SettingString("ColaboradorSenhaPadrao") ?? "123456");

                context.SaveChangesBasic();

                returnValue.Success = true;
            }
            catch (Exception ex)
            {
                returnValue.Message = InnerException.Exception(ex, false);
            }

            return returnValue;
        }
    }
}
