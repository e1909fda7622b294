/*
 * Converts a RetornoObject into an ObjetoRetorno.
 */
using System.Linq;
using ViewModels.Delphi;

namespace ViewModels.Delphi
{
    public static class DelphiRetorno
    {

        public static ObjetoRetorno GetReturn(RetornoObject obj)
        {
            
            // A null or empty result yields code 204 with a fixed description instead of reading
            // result[0].
            if (obj.result == null || !obj.result.Any())
            {
                return new ObjetoRetorno()
                {
                    Codigo = 204,
                    Descricao = "Nenhum conteúdo"
                };
            }

            // Only the first entry is read, and any others are ignored.
            var fields = obj.result[0].fields;

            return new ObjetoRetorno()
            {
                Codigo = fields.FCodigo,
                Descricao = fields.FDescricao,
                Texto = fields.FTexto
            };

        }
    }
}
