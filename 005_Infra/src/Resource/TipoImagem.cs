namespace Infra.Resource
{
    /// <summary>Which register an uploaded image belongs to: the folder Imagem.ImageToBase64 reads it from.</summary>
    public enum TipoImagem : byte
    {
        Item = 0,
        Estabelecimento = 1,
    }
}
