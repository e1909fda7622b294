using System;

namespace Infra.Resource
{
    /// <summary>
    /// The Font Awesome icon class shown beside an attached file, chosen by its extension
    /// ("pdf", ".PDF" and "arquivo.pdf" all give the PDF icon); unknown extensions get the plain file icon.
    /// </summary>
    public static class Arquivo
    {
        public static string GetIcon(string extensao)
        {
            var ext = (extensao ?? "").Trim().ToLowerInvariant();
            var ponto = ext.LastIndexOf('.');
            if (ponto >= 0)
                ext = ext.Substring(ponto + 1);

            switch (ext)
            {
                case "pdf": return "fa fa-file-pdf-o";
                case "doc": case "docx": case "odt": case "rtf": return "fa fa-file-word-o";
                case "xls": case "xlsx": case "ods": case "csv": return "fa fa-file-excel-o";
                case "ppt": case "pptx": case "odp": return "fa fa-file-powerpoint-o";
                case "jpg": case "jpeg": case "png": case "gif": case "bmp": case "svg": return "fa fa-file-image-o";
                case "zip": case "rar": case "7z": case "gz": return "fa fa-file-archive-o";
                case "txt": return "fa fa-file-text-o";
                case "xml": case "json": case "html": return "fa fa-file-code-o";
                case "mp3": case "wav": case "ogg": return "fa fa-file-audio-o";
                case "mp4": case "avi": case "mov": return "fa fa-file-video-o";
                default: return "fa fa-file-o";
            }
        }
    }
}
