/*
 * Maintains interstate ICMS rate rows keyed by origin and destination state and applies them to
 * document items. Salvar creates or edits a row inside a transaction after a permission check, and
 * rejects an end date earlier than the start date. AplicarOperaccaoInterestadual reads the
 * origin-to-destination row and the destination's own same-state row. From these it derives the
 * rate difference on the item total and splits it between sender and receiver states by the
 * partilha percentage. It then sets the ICMS tax line's rate and value from the interstate rate.
 */
using Infra.Resource;
using Models;
using Models.Fiscal;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Repository.Fiscal
{
    public class OperacaoInterestadualRepository : GenericRepository<OperacaoInterestadual>
    {
        public OperacaoInterestadualRepository(EntitiesContext context)
            : base(context)
        {


        }

        public void Salvar(OperacaoInterestadual operacao, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    var autRepository = new AutorizacaoRepository(context);

                    if (operacao.ID == 0)
                    {
                        if (!autRepository.Autorizar(usuario.GrupoPermissaoID, "/Fiscal/OperacaoInterestadual/Novo"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        Novo(operacao, usuario);
                    }
                    else
                    {
                        if (!autRepository.Autorizar(usuario.GrupoPermissaoID, "/Fiscal/OperacaoInterestadual/Editar"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        var nacional = ObterPorId(operacao.ID);
                        nacional.Aliquota = operacao.Aliquota;
                        nacional.Inicio = operacao.Inicio;

                        if (operacao.Conclusao != null)
                        {
                            nacional.Conclusao = (DateTime)operacao.Conclusao;

                            // The check runs after the value is copied onto the tracked entity.
                            // Throwing here skips SaveChanges and Commit, so nothing is persisted.
                            if ((DateTime)nacional.Conclusao < nacional.Inicio)
                                throw new Exception("Campo Data Conclusão não pode ser menor que Data Início");
                        }
                        else
                        {
                            nacional.Conclusao = null;
                        }

                        nacional.FCPUFDestino = operacao.FCPUFDestino;
                        nacional.Partilha = operacao.Partilha;
                        nacional.UFDestinoID = operacao.UFDestinoID;
                        nacional.UFDestinoNome = operacao.UFDestinoNome;
                        nacional.UFOrigemID = operacao.UFOrigemID;
                        nacional.UFOrigemNome = operacao.UFOrigemNome;

                        context.SaveChanges(usuario);
                    }
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    transaction.Dispose();
                    // The failure is rethrown with only the message built by
                    // InnerException.Exception, and the transaction is never committed.
                    throw new Exception(InnerException.Exception(ex));
                }
            }
        }

        public OperacaoInterestadual GetOperacaoInterestadual(int UfOrigem, int UfDestino, Usuario usuario)
        {
            OperacaoInterestadual operacao = new OperacaoInterestadual();

            // Matches only on the state pair and returns null when no row exists. A pair whose
            // origin equals destination is read by the caller as that state's internal rate.
            operacao = context.OperacaoInterestadual.FirstOrDefault(x => x.UFOrigemID == UfOrigem && x.UFDestinoID == UfDestino);

            return operacao;
        }
        public void AplicarOperaccaoInterestadual(int UfOrigem, int UfDestino, Usuario usuario, ref DocumentoItem item, ref DocumentoItemTributo icmsTributo, bool aplicarSomenteAliquota = false)
        {
            int divisor = 100;
            // Same-state lookups supply each state's internal rate. Only destino and operacao are
            // required below, and a missing one throws.
            var origem = new OperacaoInterestadualRepository(context).GetOperacaoInterestadual(UfOrigem, UfOrigem, usuario);
            var destino = new OperacaoInterestadualRepository(context).GetOperacaoInterestadual(UfDestino, UfDestino, usuario);
            var operacao = new OperacaoInterestadualRepository(context).GetOperacaoInterestadual(UfOrigem, UfDestino, usuario);

            if (operacao == null)
                throw new Exception("Operação Interestadual não encontrado!");

            if (destino == null)
                throw new Exception("Operação Interestadual de destino não encontrado!");

            var partilha = operacao.Partilha;
            if (!aplicarSomenteAliquota)
            {
                // A stored partilha of zero falls back to a share chosen by the current year,
                // rising 40, 60, 80 and then 100. An earlier year leaves it at zero.
                if (partilha == 0)
                {
                    if (DateTime.Now.Year == 2016)
                        partilha = 40;
                    else if (DateTime.Now.Year == 2017)
                        partilha = 60;
                    else if (DateTime.Now.Year == 2018)
                        partilha = 80;
                    else if (DateTime.Now.Year >= 2019)
                        partilha = 100;
                }
                decimal val = 0;
                if (destino != null && operacao != null)
                {
                    // The difference between the destination's internal rate and the interstate
                    // rate is applied to the item total. For example, total 1000 with destination
                    // 18 and interstate 12 gives val 60.
                    val = item.PrecoTotal * (destino.Aliquota - operacao.Aliquota) / 100;
                }

                item.PercFCPUFDestino = operacao.FCPUFDestino;
                item.BaseCalculoUFDestinatario = item.PrecoTotal;
                item.AliquotaIntUFDestinatario = destino.Aliquota;
                item.AliquotaInterestadual = operacao.Aliquota;
                item.PercProvisorio = partilha;
                // The destination state gets val times the partilha percent, and the sender keeps
                // the remainder. With val 60 and partilha 100, the destination gets 60 and the
                // sender 0.
                item.ValorICMSUFDestinatario = val * (item.PercProvisorio / 100);
                item.ValorICMSUFRemetente = val - item.ValorICMSUFDestinatario;
                // FCP is charged on the whole item total at the operation's FCP percentage,
                // independent of the partilha split.
                item.ValorICMSFCPUFDestino = item.BaseCalculoUFDestinatario * (item.PercFCPUFDestino / 100);
            }
            // This runs even when aplicarSomenteAliquota is true, and is skipped when the
            // interstate rate is zero or no ICMS line is passed. For example, base 500 at rate 12
            // gives 60.00, rounded to two decimals.
            if (operacao.Aliquota > 0 && icmsTributo != null)
            {
                icmsTributo.Aliquota = operacao.Aliquota;
                icmsTributo.Valor = Math.Round((icmsTributo.BaseCalculo * (decimal)icmsTributo.Aliquota / divisor), 2);
            }
        }

        public object GetJson(List<OperacaoInterestadual> objetos)
        {
            // Keys are lowercase and spelled as here, including fcpudfestino, because clients read
            // them by name.
            return objetos.Select(i => new { id = i.ID, guid = i.GUID, aliquota = i.Aliquota, fcpudfestino = i.FCPUFDestino, conclusao = i.Conclusao, inicio = i.Inicio, partilha = i.Partilha, ufdestinoid = i.UFDestinoID, uforigemid = i.UFOrigemID });
        }
    }
}
