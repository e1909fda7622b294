namespace ViewModels.Api
{
    /// <summary>
    /// Reply of the API's "token" endpoint; the sincronizador keeps access_token for the calls
    /// that follow.
    /// </summary>
    public class AcessToken
    {
        public string access_token { get; set; }
    }
}
