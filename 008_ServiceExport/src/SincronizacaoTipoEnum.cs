namespace ServiceExport
{
    /// <summary>
    /// How the central API is to apply a record the till sends. Sales go out as Insert, the API
    /// keying them by GUID.
    /// </summary>
    public enum SincronizacaoTipoEnum
    {
        Insert = 0,
    }
}
