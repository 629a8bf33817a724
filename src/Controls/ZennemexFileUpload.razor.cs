/*
 * A Blazor form input whose bound value is a list of UploadResult entries describing files sent to
 * the server. Files picked in an InputFile are checked by extension, size and name, packed into
 * one multipart request to api/upload/uploadfiles, and the server's results are merged into the
 * working list. Photos from an optional camera service go to api/upload/uploadcamerapicture, with
 * GPS data when requested. A private list mirrors the bound value and is written back through
 * CurrentValue after each change, while failed entries move to a separate error list that is only
 * displayed. Rendering is gated by a flag that each handler sets once its work is done.
 */
using System.Linq.Expressions;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using CalbeNex.Models;
using CalbeNex.Services;
using ZennemexNetShared.Models;
using ZennemexNetShared.Services;

namespace CalbeNex.Controls;

/// <summary>
/// Derives from InputBase so it joins EditForm validation and gets FieldIdentifier from the bound
/// expression; the value is only ever replaced as a whole list, never parsed from text.
/// </summary>
public class ZennemexFileUpload : InputBase<List<UploadResult>>
{
    /// <summary>
    /// Handed unchanged to the ValidationMessage below the input, so it must point at the same
    /// property as the bound value for its messages to appear.
    /// </summary>
    [Parameter, EditorRequired]
    public Expression<Func<List<UploadResult>>>? ValidationFor { get; set; }
    /// <summary>
    /// Serves as both the InputFile id and the label's for target, which keeps them linked; if left
    /// empty, a random value is set during initialization.
    /// </summary>
    [Parameter]
    public string Id { get; set; } = null!;
    [Parameter]
    public bool ShowAdditioanlInput { get; set; }
    [Parameter]
    public bool HideOrderNo { get; set; }
    [Parameter]
    public bool HideErrorSpace { get; set; }
    [Parameter]
    public bool HideLabel { get; set; }
    [Parameter]
    public bool IsImage { get; set; }
    [Parameter]
    public bool IsVideo { get; set; }
    [Parameter]
    public bool IsDoc { get; set; }
    /// <summary>
    /// Zero or a negative value turns the size check off.
    /// </summary>
    [Parameter]
    public int MaxAllowedSizeInKB { get; set; }
    [Parameter]
    public string Label { get; set; } = string.Empty;
    [Parameter]
    public string RemarksCaption { get; set; } = "Remarks";
    [Parameter]
    public bool IsMultiple { get; set; } = true;
    /// <summary>
    /// Comma-separated extensions without dots, matched ignoring case; replaced by the category
    /// list while any of IsImage, IsVideo or IsDoc is set.
    /// </summary>
    [Parameter]
    public string ExtensionsAllowed { get; set; } = "";
    [Parameter]
    public bool UseCamera { get; set; } = false;
    [Parameter]
    public bool UseCameraOnly { get; set; } = false;
    /// <summary>
    /// Applies only to camera photos; entries from the file picker always get null GPS info.
    /// </summary>
    [Parameter]
    public bool TakeGpsCoordination { get; set; } = false;
    /// <summary>
    /// Shows the label and table without the picker or any delete buttons.
    /// </summary>
    [Parameter]
    public bool ShowListOnly { get; set; } = false;
    /// <summary>
    /// When set, nothing at all is rendered.
    /// </summary>
    [Parameter]
    public bool IsHidden { get; set; } = false;
    /// <summary>
    /// Working list of successful entries; it is replaced by CurrentValue each time FileList is
    /// read during rendering, so it follows the bound value.
    /// </summary>
    private List<UploadResult> uploadResults = new();
    /// <summary>
    /// Failed entries from the last upload or photo, shown as table rows but never part of the
    /// bound value.
    /// </summary>
    private List<UploadResult> errorList = new();
    /// <summary>
    /// Starts false and is set true at the end of each handler; the framework renders the first
    /// time regardless of this flag.
    /// </summary>
    private bool shouldRender;
    private List<string> imgextlist = FileService.ImgExtList;
    private List<string> videoextlist = FileService.VideoExtList;
    private List<string> docextlist = FileService.DocExtList;
    /// <summary>
    /// Union of the enabled category lists, filled once in OnInitializedAsync and also used for the
    /// picker's accept attribute.
    /// </summary>
    private List<string> extlist = new();
    /// <summary>
    /// Prefix joined with each StoredFileName to build the preview and download links.
    /// </summary>
    private string UploadPath = "";
    [Inject]
    private IServiceProvider ServiceProvider { get; set; } = null!;
    [Inject]
    private HttpService Http { get; set; } = null!;
    private ICameraService? cameraService;
    /// <summary>
    /// Read during rendering, where PlatformName equal to "WEB" hides the camera buttons and
    /// enables image previews.
    /// </summary>
    private IPlatformService platformService;
    private IDevicePermissionService? devicePermissionService;
    private IGpsLocationService? gpsLocationService;
    private IDialogService? dialogService;
    /// <summary>
    /// Returns (true, empty result) when GPS is not requested or any of the three services is
    /// missing, so the photo proceeds without coordinates. Otherwise it checks permissions, reads
    /// the location, and when GPS is off shows an alert and returns false, which stops ClickPhoto
    /// before the camera opens.
    /// </summary>
    private async Task<(bool, GpsLocationResult)> CheckGpsEnabled()
    {
        if (TakeGpsCoordination && devicePermissionService != null && gpsLocationService != null && dialogService != null)
        {
            await devicePermissionService!.CheckPermissionsAsync();
            var gpsresult = await gpsLocationService!.GetLocationAsync();
            if (gpsresult.IsNotEnabled)
            {
                await dialogService.DisplayAlert("Permission Required", "Please Turn ON GPS Locaion!", "OK");
                return (false, gpsresult);
            }
            return (true, gpsresult);
        }
        return (true, new GpsLocationResult());
    }
    /// <summary>
    /// Prefers a non-empty Label; otherwise reflects on the bound property's DisplayAttribute, so a
    /// property marked Display(Name = "Photos") gives "Photos". No attribute or no Name yields "",
    /// and rendering then omits the label.
    /// </summary>
    private string LabelCaption
    {
        get
        {
            if (Label is not null && Label.Length > 0) return Label;
            var displayAttribute = FieldIdentifier.Model
                     .GetType()
                     .GetProperty(FieldIdentifier.FieldName)
                     ?
                     .GetCustomAttribute(typeof(System.ComponentModel.DataAnnotations.DisplayAttribute)) as
                      System.ComponentModel.DataAnnotations.DisplayAttribute;
            if (displayAttribute is null) return "";
            return displayAttribute.Name ?? "";
        }
    }
    /// <summary>
    /// Blocks re-renders until a handler has finished and set the flag.
    /// </summary>
    protected override bool ShouldRender() => shouldRender;
    protected override void OnInitialized()
    {
        // GetService returns null for unregistered types, which makes each of these device
        // services optional.
        cameraService = ServiceProvider.GetService<ICameraService>();
        devicePermissionService = ServiceProvider.GetService<IDevicePermissionService>();
        gpsLocationService = ServiceProvider.GetService<IGpsLocationService>();
        dialogService = ServiceProvider.GetService<IDialogService>();
        platformService = ServiceProvider.GetService<IPlatformService>();
    }
    /// <summary>
    /// The accepted extensions are the union of the enabled categories. Enabling none leaves the
    /// list empty, and then the caller's ExtensionsAllowed applies; if that is empty too, every
    /// extension is accepted.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // A random id keeps the label and input linked when the caller gives none.
        if (string.IsNullOrEmpty(Id))
        {
            Id = GuidHelper.RandomNoHexString();
        }
        // With no base address this leaves just "Uploads/", a relative path.
        UploadPath = Http.http.BaseAddress?.ToString() + "Uploads/";
        if (IsImage)
        {
            extlist = extlist.Union(imgextlist).ToList();
        }
        if (IsVideo)
        {
            extlist = extlist.Union(videoextlist).ToList();
        }
        if (IsDoc)
        {
            extlist = extlist.Union(docextlist).ToList();
        }
        await base.OnInitializedAsync();
    }
    private List<UploadResult> FileList
    {
        get
        {
            // An empty or null bound value also resets the working list, so entries deleted by the
            // parent do not reappear on the next upload.
            if (CurrentValue is null || CurrentValue.Count <= 0)
            {
                uploadResults = new List<UploadResult>();
                return new List<UploadResult>();
            }
            // Sharing the bound list's reference means ClickDelete and RefreshList edit that same
            // list in place.
            uploadResults = CurrentValue;
            return CurrentValue;
        }
    }
    /// <summary>
    /// The bound value never comes from a string, so parsing always succeeds with an empty list and
    /// no message.
    /// </summary>
    protected override bool TryParseValueFromString(string? value, out List<UploadResult> result, out string validationErrorMessage)
    {
        result = new List<UploadResult>();
        validationErrorMessage = "";
        return true;
    }
    /// <summary>
    /// Called on blur of the order number and remarks fields; those edits already changed the
    /// entries, and this pushes the list through CurrentValue.
    /// </summary>
    private void InputValueChanged()
    {
        SetValue();
    }
    private void ClickDeleteAll()
    {
        // Clears both successes and errors, then writes the empty list to the bound value.
        errorList = new List<UploadResult>();
        uploadResults = new List<UploadResult>();
        SetValue();
        shouldRender = true;
    }
    private void ClickDelete(UploadResult file)
    {
        // Matches on StoredFileName and removes only the first match; when nothing matches, the
        // value is still written back and the list re-rendered.
        int index = uploadResults.FindIndex(f => f.StoredFileName == file.StoredFileName);
        if (index >= 0)
        {
            uploadResults.RemoveAt(index);
        }
        SetValue();
        shouldRender = true;
    }
    /// <summary>
    /// Going through CurrentValue lets InputBase raise ValueChanged and notify the edit context
    /// when the list differs from the current Value.
    /// </summary>
    private void SetValue()
    {
        CurrentValue = uploadResults;
    }
    private async Task OnInputFileChange(InputFileChangeEventArgs e)
    {
        // Holds off renders while files are read and sent, so a half-built list never appears.
        shouldRender = false;
        bool dofilesupload = false;
        using MultipartFormDataContent content = new MultipartFormDataContent();

        // Reads at most ten files; the framework throws when more than that many were selected.
        foreach (var file in e.GetMultipleFiles(10))
        {
            // Takes the text after the last dot, so "report.tar.gz" is checked as "gz".
            var ext = file.Name.Split(".").Last();
            // When a category is enabled, the allowed list is rebuilt from the extension list for
            // each file, replacing whatever the parameter held.
            if (extlist.Count > 0) ExtensionsAllowed = string.Join(",", extlist);
            // An empty extension list means any extension is accepted. The comparison ignores
            // case, so "PHOTO.PNG" matches "png", and a name without a dot is checked as a whole.
            if (ExtensionsAllowed.Length > 0 && ExtensionsAllowed.Split(",").SingleOrDefault(x => x.Equals(ext, StringComparison.OrdinalIgnoreCase)) == null)
            {
                uploadResults.Add(new UploadResult
                {
                    FileName = file.Name,
                    Uploaded = false,
                    ErrorCode = 7,
                    ErrorMessage = file.Name + " - invalid extenstion"
                });
            }
            else if (MaxAllowedSizeInKB > 0 && file.Size / 1024 > MaxAllowedSizeInKB)
            {
                // Size is compared in whole kilobytes with integer division: with a limit of 2000,
                // a 2,560,000-byte file gives 2500 and is rejected, while a 2,048,500-byte file
                // gives 2000 and passes.
                uploadResults.Add(new UploadResult
                {
                    FileName = file.Name,
                    Uploaded = false,
                    ErrorCode = 8,
                    ErrorMessage = file.Name + " - file size limit exceeded"
                });
            }
            else if (uploadResults.FirstOrDefault(f => f.FileName == file.Name) == null)
            {
                // A file whose name already appears in the list is skipped with no error row; only
                // new names are read and added to the request.
                try
                {
                    // Read File
                    var fileContent = new StreamContent(file.OpenReadStream(maxAllowedSize: 150000000));
                    // Falls back to application/octet-stream when the browser reports no content
                    // type.
                    fileContent.Headers.ContentType = new MediaTypeHeaderValue(string.IsNullOrEmpty(file.ContentType) ? "application/octet-stream" : file.ContentType);

                    // Every file goes under the same quoted form field name, so the server
                    // receives them as one collection.
                    content.Add(
                        content: fileContent,
                        name: "\"files\"",
                        fileName: file.Name);
                    dofilesupload = true;
                }
                catch (Exception ex)
                {
                    uploadResults.Add(new UploadResult
                    {
                        FileName = file.Name,
                        Uploaded = false,
                        ErrorCode = 6,
                        ErrorMessage = $"{file.Name} not uploaded (Err: 6): {ex.Message}"
                    });
                }
            }
        }
        // When every file was rejected or skipped, no request is sent and the code below only
        // re-sorts the existing entries.
        if (dofilesupload)
        {
            errorList = new List<UploadResult>();
            // The server's list is read from two levels of Result; a missing inner result leaves
            // the working list unchanged.
            var response = await Http.PostAsync<FileUploadResult>("api/upload/uploadfiles", content, true);
            var result = response.Result?.Result;
            result?.ForEach(x =>
            {
                // Marks an entry as an image when its lowercased extension is in the image list,
                // which picks thumbnail or icon in the table.
                x.IsImage = imgextlist.Contains(x.FileName.Split('.').Last().ToLower());
                x.GpsInfo = null;
            });

            if (result != null)
            {
                // Concat and ToList build a new list, so the later SetValue sees a changed value.
                uploadResults = uploadResults.Concat(result).ToList();
            }
        }
        // Sorts every entry by ErrorCode: positive codes, both local and from the server, go to
        // the error list and the rest stay as successes.
        errorList = uploadResults.Where(x => x.ErrorCode > 0).ToList();
        uploadResults = uploadResults.Where(x => x.ErrorCode <= 0).ToList();
        // In single mode only the last successful entry is kept: three successes leave just the
        // third.
        if (uploadResults.Count > 0 && !IsMultiple)
        {
            uploadResults = new List<UploadResult>() { uploadResults.LastOrDefault() };
        }
        SetValue();
        shouldRender = true;
    }
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!IsHidden)
        {
            // Wrapper holding the picker or label, the validation message and a spacer; the file
            // table follows it as a sibling.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-control-wrapper");
            if (!ShowListOnly)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "d-flex justify-content-between form-control p-0 m-0");
                if (!string.IsNullOrWhiteSpace(LabelCaption) && !HideLabel)
                {
                    builder.OpenElement(4, "label");
                    builder.AddAttribute(5, "class", "form-control-label me-2 py-2 my-1 ps-2");
                    builder.AddAttribute(6, "for", Id);
                    builder.AddContent(7, LabelCaption);
                    builder.CloseElement();
                }
                // Off the web platform, camera-only mode shows just a camera button; camera mode
                // shows the picker plus that button; otherwise only the picker renders.
                if (UseCameraOnly && platformService.PlatformName != "WEB")
                {
                    builder.OpenElement(8, "div");
                    builder.AddAttribute(9, "class", "btn btn-light");
                    builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClickPhoto));
                    builder.AddMarkupContent(11, "<i class=\"fa-solid fa-camera me-2\"></i>Camera");
                    builder.CloseElement();
                }
                else if (UseCamera && platformService.PlatformName != "WEB")
                {
                    builder.OpenComponent<InputFile>(12);
                    builder.AddComponentParameter(113, "id", Id);
                    builder.AddMultipleAttributes(13, AdditionalAttributes);
                    builder.AddComponentParameter(14, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnInputFileChange));
                    // Turns the extension list into the browser filter: png and jpg give
                    // ".png,.jpg". An empty list gives an empty accept, leaving the picker
                    // unfiltered.
                    builder.AddComponentParameter(15, "accept", string.Join(",", extlist.Select(x => "." + x)));
                    builder.AddComponentParameter(16, "multiple", IsMultiple);
                    builder.AddComponentParameter(17, "class", "form-control m-0 rounded");
                    builder.CloseComponent();
                    builder.OpenElement(18, "div");
                    builder.AddAttribute(19, "class", "btn btn-light");
                    builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClickPhoto));
                    builder.AddMarkupContent(21, "<i class=\"fa-solid fa-camera me-2\"></i>Camera");
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenComponent<InputFile>(22);
                    builder.AddComponentParameter(114, "id", Id);
                    builder.AddMultipleAttributes(23, AdditionalAttributes);
                    builder.AddComponentParameter(24, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnInputFileChange));
                    builder.AddComponentParameter(25, "accept", string.Join(",", extlist.Select(x => "." + x)));
                    builder.AddComponentParameter(26, "multiple", IsMultiple);
                    builder.AddComponentParameter(27, "class", "my-auto form-control rounded ");
                    builder.CloseComponent();
                }
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "d-flex justify-content-between form-control p-0 m-0");
                if (!string.IsNullOrWhiteSpace(LabelCaption) && !HideLabel)
                {
                    builder.OpenElement(30, "label");
                    builder.AddAttribute(31, "class", "form-control-label me-2 py-2 my-1 ps-2");
                    builder.AddAttribute(32, "for", Id);
                    builder.AddContent(33, LabelCaption);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            // The validation message sits in a relatively positioned box; unless HideErrorSpace is
            // set it is absolutely positioned, and the spacer below reserves room for it.
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "pos-rel");
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "invalid-feedback " + (!HideErrorSpace ? "pos-abs" : ""));
            builder.OpenComponent<ValidationMessage<List<UploadResult>>>(38);
            builder.AddComponentParameter(39, "For", ValidationFor);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", !HideErrorSpace && !ShowListOnly ? "py-3" : "py-1");
            builder.CloseElement();
            builder.CloseElement();
            // Reading FileList here also syncs the working list with the bound value before the
            // table is built.
            if (FileList.Count > 0 || errorList.Count > 0)
            {
                builder.OpenElement(42, "table");
                builder.AddAttribute(43, "class", "table table-bordered shadow-sm rounded border");
                builder.OpenElement(44, "thead");
                builder.OpenElement(45, "tr");
                builder.AddMarkupContent(46, "<th>Name</th>");
                builder.AddMarkupContent(47, "<th>File</th>");
                // Header cells for order number, remarks and delete-all follow the same flags as
                // the body cells, keeping successful rows aligned with the header.
                if (ShowAdditioanlInput)
                {
                    if (!HideOrderNo)
                    {
                        builder.AddMarkupContent(48, "<th>Order No</th>");
                    }
                    builder.OpenElement(49, "th");
                    builder.AddContent(50, RemarksCaption);
                    builder.CloseElement();
                }
                if (!ShowListOnly)
                {
                    builder.OpenElement(51, "th");
                    builder.OpenElement(52, "div");
                    builder.AddAttribute(53, "class", "btn btn-danger btn-sm");
                    builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClickDeleteAll));
                    builder.AddMarkupContent(55, "<i class=\"fa-solid fa-times\"></i>");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(56, "tbody");
                // Each row binds its inputs straight to the entry object, so edits change the
                // entry itself before blur writes the list back.
                foreach (UploadResult result in FileList)
                {
                    builder.OpenElement(57, "tr");
                    builder.AddAttribute(58, "class", "fs-90");
                    builder.OpenElement(59, "td");
                    builder.AddAttribute(60, "class", "text-center align-middle");
                    builder.OpenElement(61, "div");
                    builder.AddAttribute(62, "class", "text-center");
                    builder.AddContent(63, result.FileName);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(64, "td");
                    // A thumbnail is shown only on the web platform; elsewhere images use the
                    // generic icon link.
                    if (result.IsImage == true && platformService.PlatformName == "WEB")
                    {
                        builder.OpenElement(65, "div");
                        builder.AddAttribute(66, "class", "text-center");
                        builder.OpenElement(67, "a");
                        builder.AddAttribute(68, "href", UploadPath + result.StoredFileName);
                        builder.AddAttribute(69, "target", "_blank");
                        builder.OpenElement(70, "img");
                        builder.AddAttribute(71, "src", UploadPath + result.StoredFileName);
                        builder.AddAttribute(72, "class", "rounded");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(73, "div");
                        builder.AddAttribute(74, "class", "text-center");
                        builder.OpenElement(75, "a");
                        builder.AddAttribute(76, "href", UploadPath + result.StoredFileName);
                        builder.AddAttribute(77, "target", "_blank");
                        builder.OpenElement(78, "i");
                        // The icon class is built by appending the helper's suffix for the file
                        // name to "fa-file".
                        builder.AddAttribute(79, "class", "fa-solid fa-3x text-pink fa-file" + FileService.GetFileIconName(result.FileName));
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    if (ShowAdditioanlInput)
                    {
                        if (!HideOrderNo)
                        {
                            builder.OpenElement(80, "td");
                            builder.OpenComponent<InputText>(81);
                            // Blur, not each keystroke, is what pushes the edited list through
                            // CurrentValue.
                            builder.AddComponentParameter(82, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, InputValueChanged));
                            builder.AddComponentParameter(83, "class", "form-control");
                            builder.AddComponentParameter(84, "Value", result.OrderNo);
                            // ValueChanged writes straight into the entry, and ValueExpression
                            // points at that same field for validation.
                            builder.AddComponentParameter(85, "ValueChanged", EventCallback.Factory.Create<string>(this, value => result.OrderNo = value));
                            builder.AddComponentParameter(86, "ValueExpression", (Expression<Func<string>>)(() => result.OrderNo));
                            builder.CloseComponent();
                            builder.CloseElement();
                        }
                        builder.OpenElement(87, "td");
                        builder.OpenComponent<InputTextArea>(88);
                        builder.AddComponentParameter(89, "rows", "1");
                        builder.AddComponentParameter(90, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, InputValueChanged));
                        builder.AddComponentParameter(91, "class", "form-control");
                        builder.AddComponentParameter(92, "Value", result.Description);
                        builder.AddComponentParameter(93, "ValueChanged", EventCallback.Factory.Create<string>(this, value => result.Description = value));
                        builder.AddComponentParameter(94, "ValueExpression", (Expression<Func<string>>)(() => result.Description));
                        builder.CloseComponent();
                        builder.CloseElement();
                    }
                    if (!ShowListOnly)
                    {
                        builder.OpenElement(95, "td");
                        builder.AddAttribute(96, "class", "text-center align-middle");
                        builder.OpenElement(97, "div");
                        builder.AddAttribute(98, "class", "btn btn-white text-danger btn-sm");
                        // The lambda captures this row's entry, so each delete button removes its
                        // own file.
                        builder.AddAttribute(99, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ClickDelete(result)));
                        builder.AddMarkupContent(100, "<i class=\"fa-solid fa-times\"></i>");
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }

                // Error rows show the name and message; when extra inputs are on, empty cells fill
                // the order number and remarks columns.
                foreach (UploadResult error in errorList)
                {
                    builder.OpenElement(101, "tr");
                    builder.OpenElement(102, "td");
                    builder.AddAttribute(103, "class", "text-center align-middle");
                    builder.OpenElement(104, "div");
                    builder.AddAttribute(105, "class", "text-center");
                    builder.AddContent(106, error.FileName);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(107, "td");
                    builder.OpenElement(108, "div");
                    builder.AddAttribute(109, "class", "text-center text-danger break-word");
                    builder.AddContent(110, error.ErrorMessage);
                    builder.CloseElement();
                    builder.CloseElement();
                    if (ShowAdditioanlInput)
                    {
                        if (!HideOrderNo)
                        {
                            builder.AddMarkupContent(111, "<td></td>");
                        }
                        builder.AddMarkupContent(112, "<td></td>");
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
        }
    }
    /// <summary>
    /// Takes a photo, uploads it, and merges the result like the file path, with GPS info attached.
    /// Any failure is shown in a dialog, and the list is left as it was.
    /// </summary>
    private async Task ClickPhoto()
    {
        try
        {
            // With no camera service registered, the click does nothing.
            if (cameraService == null) return;
            var gpsresult = await CheckGpsEnabled();
            if (!gpsresult.Item1)
            {
                return;
            }
            using Stream stream = await cameraService.TakePhotoAsync();
            // A null stream ends the click with no upload.
            if (stream == null) return;
            using var ms = new MemoryStream();
            await stream.CopyToAsync(ms);
            var bytearray = ms.ToArray();
            // The photo travels as a byte array in a parameter object, not as multipart content,
            // always with the same file name.
            var param = new CameraImageUploadParam
            {
                FileName = $"test.jpg",
                ImageArray = bytearray
            };
            errorList = new List<UploadResult>();
            // Unlike the file path, the outer Result is read without a null check, so a missing
            // one throws and ends in the error dialog.
            var response = await Http.PostAsync<FileUploadResult>("api/upload/uploadcamerapicture", param, true);
            var result = response.Result.Result;
            result?.ForEach(x =>
            {
                x.IsImage = imgextlist.Contains(x.FileName.Split('.').Last().ToLower());
                // Every returned entry gets the location read before the photo, which is empty
                // when GPS was not requested.
                x.GpsInfo = gpsresult.Item2;
            });

            if (result != null)
            {
                uploadResults = uploadResults.Concat(result).ToList();
            }

            // Same split as after file uploads; the single-file rule is not applied here, so extra
            // photos stay even when IsMultiple is false.
            errorList = uploadResults.Where(x => x.ErrorCode > 0).ToList();
            uploadResults = uploadResults.Where(x => x.ErrorCode <= 0).ToList();
            SetValue();
            shouldRender = true;
        }
        catch (Exception ex)
        {
            await dialogService.DisplayAlert("Error", ex.Message, "OK");
        }
    }
    /// <summary>
    /// Lets outside code append an entry; it goes straight into the list and bound value with no
    /// validation or error sorting.
    /// </summary>
    public void RefreshList(UploadResult item)
    {
        uploadResults.Add(item);
        SetValue();
        shouldRender = true;
    }
}
