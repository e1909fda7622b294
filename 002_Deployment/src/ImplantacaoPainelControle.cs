/*
 * Builds UPDATE statements that switch VersaoMobile on or off for a company's control-panel rows.
 * The two methods differ only in the value written, 1 or 0.
 */
namespace Deployment
{
    public static class ImplantacaoPainelControle
    {
        public static string AtivarMobile(int empresaId)
        {
            // M is updated through its join to P on the shared ID, and rows are filtered by
            // EmpresaID. A company with no joined rows changes nothing.
            return string.Format(@" UPDATE M SET VersaoMobile = 1
                                    FROM
                                        Configuracao.PainelControle P
                                        INNER JOIN Configuracao.PainelControleMovimentacao M ON P.ID = M.ID
                                    WHERE
                                        EmpresaID = {0}
                                        ", empresaId);
        }

        public static string DesativarMobile(int empresaId)
        {
            return string.Format(@" UPDATE M SET VersaoMobile = 0
                                    FROM
                                        Configuracao.PainelControle P
                                        INNER JOIN Configuracao.PainelControleMovimentacao M ON P.ID = M.ID
                                    WHERE
                                        EmpresaID = {0}
                                        ", empresaId);
        }
    }
}
