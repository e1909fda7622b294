namespace Integration.ConciliacaoBancaria
{
    /// <summary>
    /// Both flags default to false, so a new instance turns both checks off.
    /// </summary>
    public class ParserSettings
    {
        /// <summary>
        /// Validates whether the headers of the OFX file exist and are valid
        /// </summary>
        public bool IsValidateHeader { get; set; }

        /// <summary>
        /// Validates whether the common account information exists such as Banking Id, Account Id, Account type
        /// </summary>
        public bool IsValidateAccountData { get; set; }
    }

}
