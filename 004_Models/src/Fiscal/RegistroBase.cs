namespace Models.Fiscal
{
    /// <summary>
    /// Shared zero padding for batch lines. Separators are removed, then len minus length zeros
    /// are prepended. For "1250" with len 15, that gives 11 zeros and 15 characters in all.
    /// </summary>
    public class RegistroBase
    {
        public string FillWithZero(object texto, int len)
        {
            string zeros = "";

            texto = texto.ToString().Replace(".", "").Replace(",", "");

            for (int i = 0; i < len - texto.ToString().Length; i++)
            {
                zeros += "0";
            }

            return string.Format("{0}{1}", zeros, texto);
        }
    }
}
