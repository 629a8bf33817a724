/*
 * Keeps static extension lists for images, video and documents. It maps a file name to an
 * icon-name suffix, using the text after its last dot.
 */
using System.Linq;
using System.Collections.Generic;

namespace CalbeNex.Services;

public static class FileService
{
    public static List<string> ImgExtList = new List<string>() { "jpg", "jpeg", "png", "svg", "webp", "bmp", "gif", "tiff", "tif" };
    public static List<string> VideoExtList = new List<string>() { "mp4", "mov", "avi", "mkv", "wmv", "flv", "mpg", "mpeg", "m4v", "webm", "3gp", "ogv", "rm", "rmvb", "mts", "m2ts" };
    public static List<string> DocExtList = new List<string>() { "doc", "docx", "xls", "xlsx", "ppt", "pptx", "pdf", "txt", "rtf", "odt", "ods", "odp", "csv", "html", "xml", "json" };

    /// <summary>
    /// Returns "-pdf", "-word", "-excel", "-image" or "". Example: "Report.XLSX" gives the
    /// extension "xlsx" and so "-excel". "photo.Jpeg" reaches "-image" through ImgExtList. "readme"
    /// has no dot, so the whole name is treated as the extension. A null name gives an empty
    /// extension and returns "".
    /// </summary>
    public static string GetFileIconName(string filename)
    {
        var ext = filename?.Split(".").Last().ToLower().Trim() ?? "";
        var style = "";
        switch (ext)
        {
            case "pdf":
                style = "pdf";
                break;
            case "doc":
            case "docx":
                style = "word";
                break;
            case "csv":
            case "xls":
            case "xlsx":
            case "xlsm":
                style = "excel";
                break;
            default:
                if (ImgExtList.Contains(ext))
                    style = "image";
                else
                    style = "";
                break;
        }
        // The dash is added only when a style was found, so an unknown type returns an empty
        // string rather than a lone dash.
        if (style.Length > 0)
            return "-" + style;
        else
            return style;
    }
}
