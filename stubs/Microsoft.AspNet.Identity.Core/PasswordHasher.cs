// Stand-in for ASP.NET Identity 2 (Microsoft.AspNet.Identity.Core): password hashing in the
// Identity v2 layout (0x00, 16-byte salt, 32-byte PBKDF2-SHA1 subkey of 1000 rounds, Base64),
// so hashes already stored in AspNetUsers.PasswordHash keep verifying.
using System;
using System.Security.Cryptography;

namespace Microsoft.AspNet.Identity
{
    public enum PasswordVerificationResult
    {
        Failed = 0,
        Success = 1
    }

    public interface IPasswordHasher
    {
        string HashPassword(string password);
        PasswordVerificationResult VerifyHashedPassword(string hashedPassword, string providedPassword);
    }

    public class PasswordHasher : IPasswordHasher
    {
        private const int Iteracoes = 1000;
        private const int TamanhoSalt = 16;
        private const int TamanhoSubchave = 32;

        public virtual string HashPassword(string password)
        {
            if (password == null) throw new ArgumentNullException("password");
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, TamanhoSalt, Iteracoes))
            {
                var saida = new byte[1 + TamanhoSalt + TamanhoSubchave];
                Buffer.BlockCopy(pbkdf2.Salt, 0, saida, 1, TamanhoSalt);
                Buffer.BlockCopy(pbkdf2.GetBytes(TamanhoSubchave), 0, saida, 1 + TamanhoSalt, TamanhoSubchave);
                return Convert.ToBase64String(saida);
            }
        }

        public virtual PasswordVerificationResult VerifyHashedPassword(string hashedPassword, string providedPassword)
        {
            if (hashedPassword == null || providedPassword == null) return PasswordVerificationResult.Failed;
            byte[] dados;
            try { dados = Convert.FromBase64String(hashedPassword); }
            catch (FormatException) { return PasswordVerificationResult.Failed; }
            if (dados.Length != 1 + TamanhoSalt + TamanhoSubchave || dados[0] != 0x00) return PasswordVerificationResult.Failed;

            var salt = new byte[TamanhoSalt];
            Buffer.BlockCopy(dados, 1, salt, 0, TamanhoSalt);
            byte[] calculada;
            using (var pbkdf2 = new Rfc2898DeriveBytes(providedPassword, salt, Iteracoes))
                calculada = pbkdf2.GetBytes(TamanhoSubchave);

            var diferenca = 0;
            for (var i = 0; i < TamanhoSubchave; i++) diferenca |= calculada[i] ^ dados[1 + TamanhoSalt + i];
            return diferenca == 0 ? PasswordVerificationResult.Success : PasswordVerificationResult.Failed;
        }
    }
}
