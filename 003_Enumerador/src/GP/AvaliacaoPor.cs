using System.ComponentModel;
namespace Enumerador.GP
{
    /// <summary>
    /// Evaluation scopes from Colaboradores at 0 to Empresa at 3. Here Cargo is 1 and Departamento
    /// is 2, the reverse of AvaliacaoEmpresaAvaliador.
    /// </summary>
    public enum AvaliacaoPor
    {
        [Description("Colaboradores")]
        Colaboradores = 0,

        [Description("Cargo")]
        Cargo = 1,

        [Description("Departamento")]
        Departamento = 2,

        [Description("Empresa")]
        Empresa = 3
    }
}
