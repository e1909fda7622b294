/*
 * Wraps a StringBuilder to produce paged text. Each Append or AppendLine call counts as one line,
 * and when that count plus the header lines reaches the page limit, a blank line, "Continua..."
 * and the header are written first.
 */
using System.Linq;
using System.Text;

namespace Infra.Resource
{
    public class StringBuilderExtension
    {
        private StringBuilder _sb = new StringBuilder();
        private readonly string _caracters;

        public int _linhasPular;
        public int _linhasUtilizadas;

        private string _cabecalho;
        private int _qdeLinhasCabecalho;
        private string _ejetarPagina;

        public StringBuilderExtension(string caracteres, int linhasPular, int qdeLinhasCabecalho,string cabecalho, string ejetarPagina )
        {
            _caracters = caracteres;
            _linhasPular = linhasPular;
            _cabecalho = cabecalho;
            _ejetarPagina = ejetarPagina;
            _qdeLinhasCabecalho = qdeLinhasCabecalho;

        }

        public void Append(string texto)
        {
            // With linhasPular 60 and a 3-line header, the break fires once 58 lines are used
            // (58+3-1=60). The counter then resets to 0, and the text below becomes the first
            // counted line of the new page.
            if (_linhasUtilizadas + _qdeLinhasCabecalho - 1 > 0 && _linhasUtilizadas + _qdeLinhasCabecalho - 1  == _linhasPular)
            {
                _linhasUtilizadas = 0;
                _sb.AppendLine("");
                _sb.AppendLine("Continua...");
                _sb.AppendLine(_cabecalho);
                
            }


            _sb.Append(texto);
            _linhasUtilizadas++;
        }

        public void AppendLine(string texto)
        {
            
            if (_linhasUtilizadas + _qdeLinhasCabecalho - 1 > 0 && _linhasUtilizadas + _qdeLinhasCabecalho - 1 == _linhasPular)
            {
                _linhasUtilizadas = 0;
                _sb.AppendLine("");
                _sb.AppendLine("Continua...");
                _sb.AppendLine(_cabecalho);

            }

            _sb.AppendLine(texto);
            _linhasUtilizadas++;
        }

       

        public void AppendLineEjetar()
        {
            // Pads the page with blank lines: with linhasPular 60, 20 used and 3 header lines, it
            // writes 60-23+5=42. It does not reset the line counter.
            for (int i = _linhasPular - (_linhasUtilizadas + _qdeLinhasCabecalho) + 5; i > 0; i--)
            {
                _sb.AppendLine("");
            }


        }
    public new string ToString()
    {
      return _sb.ToString();
    }
  }
}
