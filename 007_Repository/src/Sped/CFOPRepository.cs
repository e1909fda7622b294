namespace Repository.Sped
{
    using Infra.Resource;
    using Models;
    using Models.Seguranca;
    using Models.Sped;
    using Repository.dbo;
    using Repository.Fiscal;
    using ViewModels.Componente;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;

    public class CFOPRepository : GenericRepository<CFOP>
    {
        public CFOPRepository(EntitiesContext context) : base(context)
        {
        }

        public IEnumerable<ComboBoxMedioID> ObterTodosComboBox()
        {
            // Label reads "code - name", e.g. "5102 - Venda"; sorting is by that label, so it
            // orders by code text.
            return context.CFOP.Select(s => new ComboBoxMedioID { id = s.ID, nome = s.Codigo + " - " + s.Nome }).OrderBy(o => o.nome);
        }

        /// <summary>
        /// Picks the CFOPs valid for an operation by comparing the establishment's state with the
        /// partner's address state.
        /// </summary>
        public GenericResult<IList<CFOP>> ObterTodosPorDestinatario(long pessoaId, int operacaoId, Usuario usuario)
        {
            var retorno = new GenericResult<IList<CFOP>>();
            retorno.Result = new List<CFOP>();

            /*
              Obter estado dono da empresa
              Obter estado do cadastro do destinatario
                
              
              A. Entradas dentro do estado  (CFOP com inicio de 1)
              B. Entradas fora do estado    (CFOP com inicio de 2)
              C. Entradas de fora do páis   (CFOP com inicio de 3)

              D. Saídas dentro do estado    (CFOP com inicio de 5)
              E. Saídas fora do estado      (CFOP com inicio de 6)
              F. Saídas de fora do páis     (CFOP com inicio de 7)

             */
            PessoaRepository pessoaRepository = new PessoaRepository(context);
            OperacaoRepository operacaoRepository = new OperacaoRepository(context);
            // Without any address the state cannot be compared, so an empty list is returned with
            // Success left false.
            var endereco = pessoaRepository.ObterEnderecoPrincipalOuOutro(pessoaId);
            if (endereco == null)
            {
                retorno.Message = "Participante sem nenhum endereço";
                return retorno;
            }

            // A partner registered as foreign takes the CFOPs from outside the country (3 and 7),
            // whatever state its address is in.
            bool estrangeiro = endereco.Pessoa.Origem == (byte)Enumerador.dbo.PessoaOrigem.Estrangeira;

            // Operation type 2 means an exit; any other type is treated as an entry. A missing
            // operation id throws here.
            if (operacaoRepository.ObterPorId(operacaoId).Tipo == 2)
            {
                //Saída
                if (!estrangeiro && usuario.Estabelecimento.Municipio.UFID == endereco.Municipio.UFID)
                {
                    //D. Saída dentro do estado
                    retorno.Result = context.CFOP.Where(x => x.Codigo.Substring(0, 1) == "5").ToList();
                }
                else if (!estrangeiro && usuario.Estabelecimento.Municipio.UFID != endereco.Municipio.UFID)
                {
                    //E. Saída fora do estado
                    retorno.Result = context.CFOP.Where(x => x.Codigo.Substring(0, 1) == "6").ToList();
                }
                else
                {
                    //F. Saída de fora do páis(CFOP com inicio de 7)
                    retorno.Result = context.CFOP.Where(x => x.Codigo.Substring(0, 1) == "7").ToList();
                }
            }
            else
            {
                //Entrada
                if (!estrangeiro && usuario.Estabelecimento.Municipio.UFID == endereco.Municipio.UFID)
                {
                    //A. Entrada dentro do estado
                    retorno.Result = context.CFOP.Where(x => x.Codigo.Substring(0, 1) == "1").ToList();
                }
                else if (!estrangeiro && usuario.Estabelecimento.Municipio.UFID != endereco.Municipio.UFID)
                {
                    //B. Entrada fora do estado
                    retorno.Result = context.CFOP.Where(x => x.Codigo.Substring(0, 1) == "2").ToList();
                }
                else
                {
                    //C. Entrada de fora do páis(CFOP com inicio de 3)
                    retorno.Result = context.CFOP.Where(x => x.Codigo.Substring(0, 1) == "3").ToList();
                }
            }

            // Success is set only after a CFOP range was chosen.
            retorno.Success = true;
            return retorno;
        }

        public CFOP ObterPorCodigo(string codigo)
        {
            return context.CFOP.FirstOrDefault(x => x.Codigo == codigo);
        }
    }
}
