/*
 * Drives the file upload control through bUnit's InputFile. Each file is checked for extension and
 * size before any request is sent. The accepted files of a batch are posted together as multipart
 * form data to a stub handler, and the bound list takes the stored names that come back. The table
 * lists uploaded files, plus the rejected files of the last batch with their reason; row buttons
 * delete one file or all of them. A failing status leaves the list unchanged, and a last theory
 * covers the icon lookup by extension.
 */
using System.Net;
using System.Text.Json;
using CalbeNex.Controls;
using CalbeNex.Models;
using CalbeNex.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using ZennemexNetShared.Models;

namespace CalbeNex.Tests.Controls;

public class FileUploadTests : BunitContext
{
    class Model
    {
        public List<UploadResult>? Files { get; set; }
    }

    /// <summary>
    /// Supplies "WEB" as the platform name to services that take IPlatformService.
    /// </summary>
    class Web : IPlatformService
    {
        public string PlatformName => "WEB";
    }

    /// <summary>The upload api: stores each posted file as "s_" + its name, or answers Status when set.</summary>
    class UploadApi : HttpMessageHandler
    {
        /// <summary>
        /// One entry per request: its path and the file names taken from the multipart parts, in
        /// posted order.
        /// </summary>
        public List<(string Path, List<string> Files)> Posts = [];
        public HttpStatusCode Status = HttpStatusCode.OK;

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The cast throws for any request that is not multipart form data.
            var files = ((MultipartFormDataContent)request.Content!).Select(x => x.Headers.ContentDisposition!.FileName!).ToList();
            Posts.Add((request.RequestUri!.AbsolutePath, files));
            var body = new ServerResponse<FileUploadResult>
            {
                Result = new() { Result = files.Select(f => new UploadResult { FileName = f, StoredFileName = "s_" + f, Uploaded = true }).ToList() }
            };
            // The same success body is sent whatever the status, so the failure test shows the
            // control ignores that body on a non-success status.
            return Task.FromResult(new HttpResponseMessage(Status) { Content = new StringContent(JsonSerializer.Serialize(body)) });
        }
    }

    /// <summary>
    /// xUnit builds a new test class instance for each test, so every test starts with no posts and
    /// no files.
    /// </summary>
    readonly UploadApi api = new();
    readonly Model m = new();

    public FileUploadTests()
    {
        // Loose mode lets JS calls made during rendering return default results instead of
        // failing.
        JSInterop.Mode = JSRuntimeMode.Loose;
        // The image src and the link href are built from this base address plus "Uploads/" and the
        // stored name.
        Services.AddSingleton(new HttpClient(api) { BaseAddress = new Uri("http://app.test/") });
        Services.AddSingleton<LoadingService>();
        Services.AddSingleton<LocalStorageService>();
        Services.AddSingleton<HttpService>();
        Services.AddSingleton<IPlatformService, Web>();
    }

    IRenderedComponent<FormPage> Page() => Render<FormPage>(p => p.Add(x => x.Model, m).Add(x => x.Body, pg =>
        pg.Input<ZennemexFileUpload, List<UploadResult>?>(() => m.Files, ("IsImage", true), ("IsDoc", true), ("MaxAllowedSizeInKB", 1))));

    /// <summary>
    /// The content is size copies of 'x', so size sets the file length.
    /// </summary>
    static InputFileContent File(string name, int size = 10, string type = "application/pdf") =>
        InputFileContent.CreateFromText(new string('x', size), name, null, type);

    /// <summary>
    /// Each row becomes its non-empty cell texts joined by "|", so a rejected file reads
    /// "name|reason" and an uploaded one reads just its name.
    /// </summary>
    static string[] Rows(IRenderedComponent<FormPage> cut) =>
        cut.FindAll("tbody tr").Select(r => string.Join("|", r.QuerySelectorAll("td").Select(c => c.TextContent.Trim()).Where(t => t != ""))).ToArray();

    [Fact]
    public void FileUpload_RejectsWithoutCallingTheServer_PostsAcceptedFiles_DeleteAndDeleteAll()
    {
        var cut = Page();

        // Both files fail, one on its .exe extension and one on size, so no request is sent and
        // both rows show their reason.
        cut.FindComponent<InputFile>().UploadFiles(File("tool.exe"), File("big.pdf", 3 * 1024));
        Assert.Empty(api.Posts);
        Assert.Equal(["tool.exe|tool.exe - invalid extenstion", "big.pdf|big.pdf - file size limit exceeded"], Rows(cut));

        // Only photo.png and report.pdf go into the single request; setup.exe is rejected in the
        // same batch, and the rejected rows from the first batch are no longer shown.
        cut.FindComponent<InputFile>().UploadFiles(File("photo.png", type: "image/png"), File("report.pdf"), File("setup.exe"));
        Assert.Equal("/api/upload/uploadfiles", api.Posts.Single().Path);
        Assert.Equal(["photo.png", "report.pdf"], api.Posts[0].Files);
        Assert.Equal(["s_photo.png", "s_report.pdf"], m.Files!.Select(x => x.StoredFileName));
        Assert.Equal(["photo.png", "report.pdf", "setup.exe|setup.exe - invalid extenstion"], Rows(cut));
        Assert.Equal("http://app.test/Uploads/s_photo.png", cut.Find("tbody img").GetAttribute("src"));
        Assert.Equal("http://app.test/Uploads/s_report.pdf", cut.Find("tbody i.fa-file-pdf").ParentElement!.GetAttribute("href"));

        // The first row's delete button removes photo.png from both the bound list and the table;
        // the rejected row stays.
        cut.FindAll("tbody .text-danger.btn")[0].Click();
        Assert.Equal(["report.pdf"], m.Files!.Select(x => x.FileName));
        Assert.Equal(["report.pdf", "setup.exe|setup.exe - invalid extenstion"], Rows(cut));

        // Delete all in the header empties the list and removes the whole table, rejected row
        // included.
        cut.Find("thead .btn-danger").Click();
        Assert.Empty(m.Files!);
        Assert.Empty(cut.FindAll("table"));
    }

    [Fact]
    public void FileUpload_AcceptsUpperCaseExtensions()
    {
        var cut = Page();
        // The extension check ignores case, so PHOTO.PNG is posted and listed.
        cut.FindComponent<InputFile>().UploadFiles(File("PHOTO.PNG", type: "image/png"));

        Assert.Equal(["PHOTO.PNG"], api.Posts.Single().Files);
        Assert.Equal(["PHOTO.PNG"], Rows(cut));
    }

    [Fact]
    public void FileUpload_ServerFailureLeavesTheListAsItWas()
    {
        var cut = Page();
        cut.FindComponent<InputFile>().UploadFiles(File("report.pdf"));

        // The second batch gets a 500; it is still posted, but its file is not added to the list.
        api.Status = HttpStatusCode.InternalServerError;
        cut.FindComponent<InputFile>().UploadFiles(File("other.pdf"));

        Assert.Equal(2, api.Posts.Count);
        Assert.Equal(["report.pdf"], Rows(cut));
    }

    /// <summary>
    /// The icon suffix comes from the text after the last dot, ignoring case. A name without a dot
    /// is taken as the extension itself, and null or an unknown extension gives "".
    /// </summary>
    [Theory]
    [InlineData("a.PDF", "-pdf")]
    [InlineData("b.docx", "-word")]
    [InlineData("c.xlsm", "-excel")]
    [InlineData("d.JPG", "-image")]
    [InlineData("my.photo.webp", "-image")]
    [InlineData("e.zip", "")]
    [InlineData("pdf", "-pdf")]
    [InlineData(null, "")]
    public void FileService_GetFileIconName(string? name, string expected) => Assert.Equal(expected, FileService.GetFileIconName(name!));
}
