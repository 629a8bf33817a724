/*
 * Pairs an optional path string with an optional list of upload results; either may be left null.
 */
using ZennemexNetShared.Models;

namespace CalbeNex.Models;

public class FileUploadResult
{
    public string? Path { get; set; }
    public List<UploadResult>? Result { get; set; }
}
