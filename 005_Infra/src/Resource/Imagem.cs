/*
 * Serves the images the program shows and stores. Company images are read from a folder tree
 * rooted at Pasta: each company has a subfolder named by its GUID, and image kinds other than Item
 * sit in a further subfolder named by the kind's number. ImageToBase64 falls back to the DEFAULT
 * placeholder whenever no name is given or the file is absent. ResizeImage makes a stretched
 * high-quality copy, and ConvertToIcon uses it to write a single-image ICO whose entry is
 * PNG-encoded.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace Infra.Resource
{
    /// <summary>
    /// Images of the program: the placeholder shown where an item or establishment has no image,
    /// the company's stored images as Base64 and the resized copies and favicon made from a logo.
    /// </summary>
    public static class Imagem
    {
        /// <summary>PNG placeholder (Base64) shown for "produtodefault.png" or a missing image.</summary>
        public const string DEFAULT = "iVBORw0KGgoAAAANSUhEUgAAAQQAAADCCAMAAACYEEwlAAAARVBMVEX////W1tampqajo6Pb29vT09Ph4eH8/Pzw8PDZ2dne3t74+Pi2trbo6OjQ0ND5+fnm5ubBwcGsrKzKysqvr6++vr61tbW9JYJMAAANT0lEQVR4nO1daYOrKgytVQSlLl1m/v9Pfa6tJGFRAe28e77duTOKh+SQhO1y+Yd/OBj8g6ObEh9cSlG1ZZ6VWTEgK8s8b4WQzdFNiwHORZVnCavrBKP/KctaIf+wXXBZ5QljjPj8JeqasSyv/iITsiotHw+pSErxl3joXKDzgFUcTOgM4ujG+4HsGNiMzjPE1/PAq2yTCSg8lOLoz9gDmW/zAsRDVn3r2CkyahzcSEPSfiENvKPAixV80H6bOIjSjyMswYqvokEUvq1g5qH9ltBB5v60AKJOqm+ggVdhjGAGK84/YArHyGhIIbr0cUIx/MyRh/zcA0XT2j+k+42izCvRJ87NXE5oGtn9oEswCycazmwMorBwwLq0qOpTZZ1j846MNkssosLq8xqDxQy6PMBxjGs6Imwp9zlHS2nMEliWi1W91+feBoNgdRvqQ3ZAmBhIynUMjJDm7Ks8nUu0hl7LNlcFuGhN1J5LH7mhbLSzQNRUBhrOxEKjVbE69yBgQhtBsPMIg9T2VOlJw7UhGMv9vGA3BC0HvRp6ewevNCEIy04hjzoOPMf4PKdtoS5OkFHRQyMLkPTKkjSGE7BA54wsCxLQ6RLUgz1C0M2qAr1OE5Vmh9oCqQeBzGBERdasjlRH0g4CB/WSDBqOswVJ9AoLHsU1OcECKwO/VQdOjo0RUtyKePFRURNVBIrjnJQU1aHE2Ag6eInTFEF1wAHZlKaMFKlDJJFMFNGLTZpgOZotNJgFlkQeIqSh5BOJBcIjIoujae0NiyRRhEdEFUdqqD6DR9QRZUGTMRzPAosXOXL7NFGkMQJ1RixXpDJaXPaJFC/gMSqSQ0j85gbVO1icVUbIMVkW47UXjvVIXjiKnSJFTThujVKARvMAdR+vcjxgRGGB4zJLBIfAYjRRjyuAUViQSKUjZNXI/sp5VEKrdOJMjWBZCG4KWBU/r0QeEWfAQnJUhH4jNL7ld2JdYFWEPS0cdkvo4ha0PXVEIiZIYiw2Q9YZOG6EWgz975gxAqlRUFNAQwP6xEPGCA4r0EFNARgCVcY4RB1h+FwHNAUUqhPvwrGjloVGVG2WZWW7f18HNMCApgAVgQxL3GJHLpL77+N6TdP0er0+bs99i7eRnwYzBfgmXVSCy05Vo/aMYLfr8PUzOi4ed8NEtigT84IPyHywShtcRKVN2CzqKO4TA+kb479+dWFO/ehZMgWgrh20G+DDDLUsHEF/WJD3yQbS133Gz2P60YP0sOf0vyYWoPkFCtlhoGSyOIKF0dZ5cp0pWP5985z94gd7s5j/72aQuwZaXxhpBBGz0eB06sjvsxI8wMdOvU0ZQ6n7GwUgWg0zSsI1apYSjiZeSOZefcLHv94imYD/Kt4Savow2L4g0ggrizamNeqYTN4A28hv70+FBGVOlgBVIcSsHKiqMVLIq+Q5CN3QWKLuOPx4HApg7MB/PkNmersv8fv+j+kHT3K4BKFciFwSWBtRMGmSxzzijV2m8YihY9Ma/vXbHZSxcx4/wc+vN/x+OBMQoMIEvQH1RftadOXDVHcs+l95gQcUy9jJjvR6R/IP4hj//gBrzEh2cjUCHG2hRHWoav7g9Ka0MX+s4uCKHnBBdQX/mVtjcbgWdGQ6KjkRQfc/7tUxfTyzctwGViY/6+xgYgHaApAt7+MD8Aa4LEeijpxtwaQLpN+vYAEOsyCcY77jJYs3PPFX6NSxXo6UOwHska8cxVcCKC/0BmwIV5s6JsRfrAUyBZtw7QNYxo1Ki2S/6mzBHwsP0EwwO+a59g6eDodgwhsGFqzquBMptEggCn4nhdXeRJOtN833zCxo8ojdLKDgG5DgN1KwPPxX20qjOmZ7WUihSQKj8xopgGQdhrxaS9Cr4yite3UBWQJY8etVGYGvoSxaT8I1fWnU8cPCxjCBIsHW0D0AuoiszEDCO2qCJIxPqdo2L56g7LqdBDgv6VMZQdUGBSEmErTquHyMbJ+PLZEzTmFUp/OpjKAb0aONJGjVUQ25ePlaTQMmQZ368VpTAM1HMbmZBIs6Ll6z1howCWpU53PhVKO2Hc9xWUhwZkHcV1YVLCT4HB6kbeCxkdCxMLiQURcG1KtYwCSA/vIYOIPqHbYxKwmzLqC1ZqjyUa5hAZMAij8eN44Km9rYSdDGC5iFXSRcgpEAwoRNJEwsEJk1fNyKlIIgQX2+xzEShAn4wS4kuLOgyUkdSVBcNxgJRBXXiYS3OkISIAvNrysLBAltKBJssZIrCbfpcbaRsvJHgrdoCSgusRTGjYR3SdAaL7iGCwQJVhE/loRPRdAaNQlvJHgLGSEJ+DfcLOHzodzmEY7zEF9HQvqz/AuLOsK5nD9DghrCauqOE8ga/h8gQV1c0BA7hpa/4OYPX0fCL9BTszq6pRDfRkJ6R3+Fd+58WBDWBx5MwqYhMmXoscSJbW8W5Mv6xLgkACnfSAKxcASPlG8WuHYqYx0J/uprPsJmeiUmWsXxbrVb/BUvbPaSQGmWo2rV8eQk+LQEvUdsJSFYPaGlWrmWBE3NU6eObCsJql35I8FLeU27og5vO3ZmIWZ5zUOhFS9c/EATOzqwYC20elzmvb/kDvMnteEadbSzQJTc1XVFHkvuoJhfrp586QFXbxpZGD3COgkRc/IFTMNhR3PKIg3BG3EcwcjCahLUwrjX8wvAqmE04e1Egl4U9COlxRaIWelwE7K7puZnwDQSsABJqB10AZNQhgoT9i3S+LTYuOyco3NZmN0W8CINm83uwI7lOosW/xrfofWINSSEXK6zfeGW0mRLm3TqaFgQhRZuqQ31u6QVGCp0Ncd5h4c5dEH7vidd0LOASAi5hA/ojfNiTthmXF1SgE+JsURNcRdzWpb1OpJgdQhciTezAEmA2z78LuuFOwkAxa4kXK+WjavEiUEmj4AkAEnwvMAb7CSAQYg7CcYNz5e1LEASAm99AXYKHu9OwvVqaRmOFwwsABICb/qwbP9ZQwLaAAuA8wh91ARIgLu5fW//MW8EW0MCuSd8+v7hsbrZWoIFQILZXD3A6G6rSLimD/LUAd6+0l+aBV28oJIAz1Dwf5gLPHdO+Qzn9TUfGuB1ODL7uaZdaN0/F3kE0+iCSkLwzaHmnZfrLGFo/vW2uAdDZPfHdJzGq6FY0KijUsKOsE0YLqJXKivu680WH9B99evn/nz+/C53PKRDBQqfgErqgrIHCm5WC3GAgunogGo9B28m4E6HaaWfU/VVyUsjHB1gPESCO02fuhKjUUdsC8okL2xfmGMZTceJOE2VrGQBOgTWBWXdB6h+BTqKD563pRwMs3Z8MLMwVqaROoKRUjEEeLBMoDuBYFCqmIK4+mWh/wRLxU1NzGH+GerEN3jYlDJIiy17mAwsDB5hGiPUjdJQETxn0YsXwY5R9Ff8+DSGURfw/VezR6QPNQWBHRTutFpgcvC2mfb+AKeh7ME0UsIenmZrn6ruoTv6wp1FaD2KUFZl5gvFEA02+MYj6vsgVyFPpXQ4lNI3dBG0gpiHUuIzkmOcPaoZKZe/AoeRsOdXQ6EKf1C0vgb9AZrUDmkItiOLA4G40kP5SiRVeO2AX6BMP8aRxGZdQHM2wW9mMx1jHg666usAdDJueOtE/hflmhVd7Hg55EB7HDZGObufS83cFHGVcYzboNCNL92IFePAdloXjrnkgsrzZRyPoHThoOtOCG0MfqHCCHzzkkCjY6SLb+Aa6oGFKHdQESMlMo5o188TUp1HYQGrI2pIvNvh8LVokW4vtbEQ8Vo06tQkFuNKD/qyzGUrot6biXvkwCtDP4h7jyxxaWasm2wNt/PFvlGYuJoukkfwQnNza/TrU+mLdCPFKRqPiH+RLn17aOhEfgQRL/SIFSEoIEio48Rr6I6+JGqEsASckRptMnx/8DNds665Vzk0Cw3lh3AKJCIEbk3nEmHlUeJkMolU2dGAvGecZQFlGt9fO7wxyl2tOmguVw4lUhKXUI62gx5kzyR1mDG7qmnOD7WDHqQuJCxA5RFPUY+vKg7nQKMLvZ/6HSaIuyin9xzsCyM0usCS3J9PcEEOCodr4gd0vNDDFw2CFsQDYyQMXPufUfugQWcFp+LgQh2++kYJVzGvQ0MlCjMHh+RMWnBcgf4gqzabg4BrkRSci4OLbqiceqwzhw36JStjXbU8iSQuITODMXQqnq/jQVY5nlVYIHCKshlUsWnJA3P1i0a0GbM87HSuMEMv43PT66SshOS6GVzOG9kRkJhsaqAzP6ErzGgsxjB8QZIUZV4JIWTT8AlN9/FCVHlmqCUvcFozGCHMsyMKF0lRvBctzj9ywZnNYASn80pvYBEKeB4gc03G64OCJM7khgcIQwD5P6Hg0id9pbOHu1NQ7LuFPD64s0I649soGCCsSyr+PAU9pDnydUYXap5+VDSgqXTlEHcGkvwrBkUjZLVDHViRi2/1AxVcbLSHP8PAhMZcG0Co6201iLODDyWC2hZOsrrLufMqyirZY8B5nyrSVHQ/rDsPaMUf/v4lmj5vLvMyKwZkZVnm3deLfTXZ7wT/4Oim/MM/DPgPXeGpmiPwNl8AAAAASUVORK5CYII=";

        /// <summary>
        /// Folder of the images the companies upload, one subfolder per company GUID: the
        /// "CaminhoImagens" setting, else the program's "Imagens" folder.
        /// </summary>
        public static string Pasta
        {
            get
            {
                // The setting is read on every access, so a changed value applies to the next
                // call.
                var raiz = AppSettings.SettingString("CaminhoImagens");
                // A missing or empty setting gives the Imagens folder under the application's base
                // directory.
                return string.IsNullOrEmpty(raiz) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Imagens") : raiz;
            }
        }

        public static string ImageToBase64(Guid empresaGuid, string nome, byte tipo = 0)
        {
            // Uses the Guid's standard text form, lowercase with hyphens, as the folder name.
            return ImageToBase64(empresaGuid.ToString(), nome, tipo);
        }

        /// <summary>
        /// The stored image of the company as Base64: Pasta\{empresaGuid}\{nome}, or for another
        /// kind than the item's (TipoImagem) Pasta\{empresaGuid}\{tipo}\{nome}; only the file name
        /// of nome is used. A file that isn't there gives the placeholder.
        /// </summary>
        public static string ImageToBase64(string empresaGuid, string nome, byte tipo = 0)
        {
            // With no name there is no file to look up, so the placeholder comes back without
            // touching the disk.
            if (string.IsNullOrEmpty(nome))
                return DEFAULT;

            // A null company GUID combines with an empty segment, so the lookup happens in Pasta
            // itself.
            var pasta = Path.Combine(Pasta, empresaGuid ?? "");
            // Only a kind other than TipoImagem.Item adds a subfolder named by the kind's number
            // as text; for example, tipo 2, when that is not Item, reads from Pasta\{guid}\2.
            if (tipo != (byte)TipoImagem.Item)
                pasta = Path.Combine(pasta, tipo.ToString());

            // Path.GetFileName drops any folders in nome, so "fotos\logo.png" is looked for as
            // logo.png inside the chosen folder.
            var caminho = Path.Combine(pasta, Path.GetFileName(nome));
            // The whole file is read into memory and encoded; an absent file gives DEFAULT instead
            // of an exception.
            return File.Exists(caminho) ? Convert.ToBase64String(File.ReadAllBytes(caminho)) : DEFAULT;
        }

        /// <summary>A high-quality copy of the image drawn at width x height.</summary>
        public static Bitmap ResizeImage(Image imagem, int width, int height)
        {
            // The caller owns the returned bitmap and must dispose it. The source is stretched to
            // fill width x height, so a different aspect ratio distorts it.
            var destino = new Bitmap(width, height);
            // Keeps the source's DPI on the copy instead of the default resolution.
            destino.SetResolution(imagem.HorizontalResolution, imagem.VerticalResolution);

            using (var g = Graphics.FromImage(destino))
            using (var atributos = new ImageAttributes())
            {
                // SourceCopy replaces destination pixels, alpha included, rather than blending
                // them over the empty bitmap.
                g.CompositingMode = CompositingMode.SourceCopy;
                g.CompositingQuality = CompositingQuality.HighQuality;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                // TileFlipXY mirrors pixels past the source edges, so bicubic sampling at the
                // border does not blend in transparent pixels and leave a faint halo.
                atributos.SetWrapMode(WrapMode.TileFlipXY);
                // The full source rectangle, in pixels, is mapped onto the whole destination.
                g.DrawImage(imagem, new Rectangle(0, 0, width, height), 0, 0, imagem.Width, imagem.Height, GraphicsUnit.Pixel, atributos);
            }

            return destino;
        }

        /// <summary>
        /// Writes the image as a one-entry .ico (a 32x32 PNG inside the ICO header) to the stream.
        /// </summary>
        public static void ConvertToIcon(Image imagem, Stream saida, int tamanho = 32)
        {
            byte[] png;
            // The image is resized and encoded to PNG in memory first, because the directory entry
            // written below needs the PNG's byte length before the data.
            using (var redimensionada = ResizeImage(imagem, tamanho, tamanho))
            using (var ms = new MemoryStream())
            {
                redimensionada.Save(ms, ImageFormat.Png);
                png = ms.ToArray();
            }

            // BinaryWriter writes little-endian, as ICO requires; the first three shorts form the
            // 6-byte header.
            var w = new BinaryWriter(saida);
            w.Write((short)0);          // reserved
            w.Write((short)1);          // type: icon
            w.Write((short)1);          // one image
            // Width and height are single bytes in an ICO entry, where 0 stands for 256; the
            // default 32 is written as 32.
            w.Write((byte)(tamanho >= 256 ? 0 : tamanho));
            w.Write((byte)(tamanho >= 256 ? 0 : tamanho));
            w.Write((byte)0);           // no palette
            w.Write((byte)0);           // reserved
            w.Write((short)1);          // colour planes
            w.Write((short)32);         // bits per pixel
            // Size of the PNG data in bytes, then its offset: 6 header bytes plus one 16-byte
            // directory entry gives 22, so the PNG starts right after the entry.
            w.Write(png.Length);
            w.Write(6 + 16);            // data offset
            w.Write(png);
            // Flush pushes the buffered bytes into saida; the writer is not disposed, so saida
            // stays open for the caller.
            w.Flush();
        }
    }
}
