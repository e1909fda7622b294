/*
 * Shapes a task row for a dashboard. TarefaDashboardViewModel flattens task, person, workflow,
 * process and route fields into one object, and adds a list of ProcessoViewModel entries and one
 * EnderecoViewModel address. The address nests a MunicipioViewModel, which nests a UFViewModel, so
 * reading a state goes through endereco, then Municipio, then UF, and any of these links is null
 * until set. Only Processos is created here, as an empty list.
 */
using System;
using System.Collections.Generic;

namespace ViewModels.CRM.Tarefa
{
    public class TarefaDashboardViewModel
    {
        public TarefaDashboardViewModel()
        {
            Processos = new List<ProcessoViewModel>();
        }

        public long ID { get; set; }
        public string Titulo { get; set; }
        public int EmpresaID { get; set; }
        public String Nome { get; set; }
        public System.Int64 TarefaID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public Boolean Concluido { get; set; }
        public System.Int64 AlocadorID { get; set; }
        public System.DateTime DataAtendimento { get; set; }
        public string Responsavel { get; set; }
        public System.Int64 PessoaID { get; set; }
        public String Participante { get; set; }
        public String FluxoTrabalho { get; set; }
        public System.Int64 FluxoID { get; set; }
        public String FluxoTrabalhoCor { get; set; }
        public String Processo { get; set; }
        public System.Int64 ProcessoID { get; set; }
        public String ProcessoCor { get; set; }
        /// <summary>
        /// RotaID, Conclusao and PrevisaoConclusao are nullable, so a task with no route or no
        /// completion date holds null rather than a default value.
        /// </summary>
        public System.Nullable<System.Int64> RotaID { get; set; }
        public string Rota { get; set; }
        public System.Nullable<System.DateTime> Conclusao { get; set; }
        public System.Nullable<System.DateTime> PrevisaoConclusao { get; set; }
        public List<ProcessoViewModel> Processos { get; set; }
        public EnderecoViewModel endereco { get; set; }

    }

    public class ProcessoViewModel
    {
        public long id { get; set; }
        public string nome { get; set; }
        /// <summary>
        /// Carries the workflow id, the same kind of value as the task's FluxoID.
        /// </summary>
        public long FluxoID { get; set; }
    }

    public class EnderecoViewModel
    {
        public int ID { get; set; }
        public string GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int PessoaID { get; set; }
        /// <summary>
        /// CEP, Complemento, Pessoa and PessoaEnderecoGuid are typed object, so they accept any
        /// value, including a number or null, and readers must convert them before using them as
        /// text.
        /// </summary>
        public object CEP { get; set; }
        public string Logradouro { get; set; }
        public string Numero { get; set; }
        public object Complemento { get; set; }
        public string Bairro { get; set; }
        public int MunicipioID { get; set; }
        public int Tipo { get; set; }
        public MunicipioViewModel Municipio { get; set; }
        public object Pessoa { get; set; }
        public string TipoNome { get; set; }
        public string EnderecoFormatado { get; set; }
        public object PessoaEnderecoGuid { get; set; }
    }

    public class UFViewModel
    {
        public int ID { get; set; }
        public string GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public string Sigla { get; set; }
        public string Nome { get; set; }
    }

    public class MunicipioViewModel
    {
       
        public UFViewModel UF { get; set; }
        public int ID { get; set; }
        public string GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int UFID { get; set; }
        public string Nome { get; set; }
        public string NomeSemAcentuacao { get; set; }
    }
}
