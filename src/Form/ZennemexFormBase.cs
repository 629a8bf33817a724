/*
 * Provides an abstract Blazor form component that loads a paged grid of T from formData.GridApi
 * and posts an IT edit model, converted to T, to formData.SaveApi. A subclass supplies the
 * endpoints through DefinePage; initialization builds the model and EditContext, runs the init
 * hooks, then loads the grid. Add, edit and reset rebuild the model and run each property's
 * OnInputChange handler. They set isdirty only after a short delay, so field-change handling
 * reacts to later user edits only. Many steps use reflection to check whether the concrete class
 * declares a hook, and take a different path when it does.
 */
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using CalbeNex.Models;
using CalbeNex.Notification;
using CalbeNex.Services;
using ZennemexNetShared.Models;
using ZennemexNetShared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;

namespace CalbeNex.Form;

public abstract class ZennemexFormBase<T, IT> : ComponentBase, IDisposable where T : class where IT : class
{
    protected string pageTitle = "";
    /// <summary>
    /// The form-bound input model; CreateFormModel replaces it, and PrepareForEdit and
    /// PrepareForSave copy values between it and the T row in selectedItem.
    /// </summary>
    protected IT model = GenericHelper.InstanceOf<IT>();
    protected List<object>? dataSource = new();
    protected int totalRecords = 0;
    /// <summary>
    /// Paging, sort order and filter coming from the grid; BindGridAsync merges them into the param
    /// returned by PrepareGridParam.
    /// </summary>
    protected BindDataParam gridParam = new BindDataParam { PageSize = 10 };
    protected ZennemexFormData formData = new();
    protected EditContext editContext;
    protected ValidationMessageStore validationMessageStore;
    protected T selectedItem = GenericHelper.InstanceOf<T>();
    protected bool initialBindGrid = true;
    /// <summary>
    /// Gate for field-change handling: false while add, edit or reset fills the model, set true
    /// after a delay so those programmatic values do not trigger OnInputChange methods or
    /// validation.
    /// </summary>
    protected bool isdirty = false;
    /// <summary>
    /// Properties of IT, cached by CreateFormModel and walked by SetOnchangeInput and
    /// BaseOnFieldChanged.
    /// </summary>
    protected PropertyInfo[] destProperties;
    /// <summary>
    /// When true, OnReset rebuilds only the model and keeps selectedItem instead of running a full
    /// OnAddNew.
    /// </summary>
    protected bool resetInputModelOnly = false;
    /// <summary>
    /// Per-instance id of the edit modal, hidden after a default successful save.
    /// </summary>
    protected string inputModal = $"editModal_{GuidHelper.RandomNoHexString()}";
    protected Dictionary<string, List<ValueText>> dataSourceList = new();
    protected Dictionary<int, bool> checkedList = new();
    protected bool isGridLoading = false;

    [Inject] protected HttpService httpService { get; set; }
    [Inject] protected ModalDialogService modalDialogService { get; set; }
    [Inject] protected LoadingService loadingService { get; set; }
    [Inject] protected NotificationService notificationService { get; set; }
    [Inject] protected NavigationManager navigationManager { get; set; }
    [Inject] protected IJSRuntime jsRuntime { get; set; }
    [Inject] protected IPlatformService platformService { get; set; }

    protected abstract ZennemexFormData DefinePage();
    
    protected IEnumerable<string> ValidationMessages => editContext?.GetValidationMessages();

    /// <summary>
    /// True for any platform name other than exactly "WEB".
    /// </summary>
    protected bool isMobileView => platformService.PlatformName != "WEB";

    protected override void OnInitialized()
    {
        //If IPlatformService is web then the value is "WEB"
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();

        // DefinePage must run before anything reads formData, and CreateFormModel before the init
        // hooks so they can use model and editContext.
        formData = DefinePage();
        CreateFormModel();

        await OnInitAsync();
        OnInit();

        // A subclass can clear initialBindGrid in OnInit or OnInitAsync to skip the first load.
        if (initialBindGrid)
        {
            BindGridAsync();
        }
    }

    protected virtual void OnInit()
    {
    }

    protected virtual async Task OnInitAsync()
    {
        await Task.Run(() => { });
    }

    protected virtual BindDataParam PrepareGridParam()
    {
        return new BindDataParam();
    }

    protected virtual async Task AfterBindGridAsync()
    {
        await Task.Run(() => { });
    }

    protected virtual async Task AfterBindGridRenderAsync()
    {
        await Task.Run(() => { });
    }

    protected virtual async Task OverrideBindGridAsync()
    {
        await Task.Run(() => { });
    }

    protected virtual async Task<List<object>> OverridePrepareBindGridResultAsync(List<object>? list)
    {
        return await Task.Run(() => { return list; });
    }

    /// <summary>
    /// Loads one page of T into dataSource and totalRecords, unless the concrete class declares
    /// OverrideBindGridAsync, which then replaces the whole load.
    /// </summary>
    protected async Task BindGridAsync()
    {
        if (IsMethodOverridden("OverrideBindGridAsync"))
        {
            await OverrideBindGridAsync();
            return;
        }

        // An empty grid endpoint means there is nothing to load.
        if (formData.GridApi.Length <= 0)
            return;


        try
        {
            isGridLoading = true;
            var param = PrepareGridParam();

            // Both filters are wrapped in parentheses and joined, skipping blank ones: "a=1" and
            // "" give "(a=1)", while "a=1" and "b=2" give "(a=1) and (b=2)".
            var condition = new List<string>() { param.Condition, gridParam.Condition };

            param.Condition = string.Join(" and ",
                condition.Where(x => x.Trim().Length > 0).Select(x => $"({x})"));
            // The grid's sort order wins when set; page size and number always come from the grid.
            param.Order = gridParam.Order.Length > 0 ? gridParam.Order : param.Order;
            param.PageSize = gridParam.PageSize;
            param.PageNumber = gridParam.PageNumber;

            var list = new List<object>();
            var result = await httpService.PostAsync<BindDataResponse<T>>(formData.GridApi, param, true);
            // On an error response the list stays empty, so dataSource is cleared while
            // totalRecords keeps its previous value.
            if (result.IsError)
                notificationService.ShowError(result.ErrorMessage);
            else
            {
                if (result.Result is not null && result.Result.Result is not null)
                {
                    list = result.Result!.Result!.SetAdditionalData<object>().ToList();
                    totalRecords = result.Result!.Total;
                }
                else
                {
                    list = new List<object>()!;
                    totalRecords = 0;
                }

                StateHasChanged();
            }

            list!.SetAdditionalData();

            // Lets the concrete class reshape the rows before they reach dataSource.
            if (IsMethodOverridden("OverridePrepareBindGridResultAsync"))
            {
                dataSource = await OverridePrepareBindGridResultAsync(list);
            }
            else
            {
                dataSource = list;
            }

            isGridLoading = false;
            await AfterBindGridAsync();
            StateHasChanged();
            AfterBindGridRenderAsync();

            list = null;
        }
        catch (Exception ex)
        {
            // Clears the loading flag and shows the message before rethrowing to the caller.
            isGridLoading = false;
            notificationService.ShowError(ExceptionHandler.GetMessage(ex));
            throw;
        }
    }

    /// <summary>
    /// With reload set, loading restarts at page 1.
    /// </summary>
    protected async Task BindGridAsync(bool reload)
    {
        if (reload)
        {
            gridParam.PageNumber = 1;
        }

        await BindGridAsync();
    }

    /// <summary>
    /// Stores the grid's new paging, sort and filter state and reloads the grid with it.
    /// </summary>
    protected void OnGridParamChange(BindDataParam param)
    {
        gridParam = param;
        BindGridAsync();
    }

    protected void OnGridCheckChange(Dictionary<int, bool> pairs)
    {
        checkedList = pairs;
    }

    /// <summary>
    /// Each call makes a fresh IT and a new EditContext, so earlier validation messages and handler
    /// subscriptions stay with the old context.
    /// </summary>
    protected void CreateFormModel()
    {
        model = GenericHelper.InstanceOf<IT>();
        editContext = new EditContext(model);
        destProperties = typeof(IT).GetProperties();
        ConfigValidation();
    }

    private void ConfigValidation()
    {
        validationMessageStore = new ValidationMessageStore(editContext);

        // The handlers are attached to the context just created; CreateFormModel calls this after
        // every new EditContext.
        editContext.OnFieldChanged += EditContext_OnFieldChanged;
        editContext.OnValidationRequested += HandleValidationRequested;
    }

    private void HandleValidationRequested(object? sender, ValidationRequestedEventArgs args)
    {
        // Clears messages from the previous pass before the subclass adds its own through
        // validationMessageStore.
        validationMessageStore?.Clear();
        OnCustomValidationRequested();
    }

    protected virtual void OnCustomValidationRequested()
    {
    }

    private async void EditContext_OnFieldChanged(object sender, FieldChangedEventArgs e)
    {
        // Ignores changes while add, edit or reset is still setting up the model.
        if (!isdirty) return;
        await BaseOnFieldChanged(e.FieldIdentifier.FieldName, e);
        OnFieldChanged(e.FieldIdentifier.FieldName);
    }

    /// <summary>
    /// Finds the property for a field and runs its input-change handling. With an event, the
    /// property comes from the event model's type, so fields of nested models are found. Without
    /// one, as when SetOnchangeInput calls it, the property is looked up in IT. A class-typed
    /// property outside the System namespace then has each of its own properties processed instead.
    /// </summary>
    private async Task BaseOnFieldChanged(string FieldName, FieldChangedEventArgs? e = null)
    {
        PropertyInfo? prop = destProperties.FirstOrDefault(x => x.Name == FieldName);
        if (e is not null)
            prop = e.FieldIdentifier.Model.GetType().GetProperty(e.FieldIdentifier.FieldName);

        if (prop is null)
            return;

        //Handle Embeded Object  
        if (e is null && prop.PropertyType.IsClass && !prop.PropertyType.FullName.StartsWith("System."))
        {
            PropertyInfo[] embeddedProperties = prop.PropertyType.GetProperties();
            foreach (PropertyInfo p in embeddedProperties)
            {
                // e is null in this branch, so each handler receives a null model.
                await CallOnFieldChange(p, e is null ? null : e.FieldIdentifier.Model);
            }
        }
        else
        {
            await CallOnFieldChange(prop, e is null ? null : e.FieldIdentifier.Model);
        }
    }

    /// <summary>
    /// Runs the method named by the property's OnInputChangeAttribute on this component, passing
    /// model when the method takes a parameter, and re-renders. It then validates the whole
    /// EditContext if the property has ValidateOnInputChangeAttribute and the form is dirty.
    /// </summary>
    private async Task CallOnFieldChange(PropertyInfo prop, object model)
    {
        if (prop is null) return;
        OnInputChangeAttribute? onInputChangeAttribute =
            prop.GetCustomAttribute<OnInputChangeAttribute>(true);

        if (onInputChangeAttribute is not null)
        {
            MethodInfo method = this.GetType()
                .GetMethod(onInputChangeAttribute.Method,
                    BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)!;

            if (method == null) return;
            // Only methods compiled with async are awaited; a Task-returning method without async
            // goes to the plain branch and its Task is not awaited.
            if (IsAsyncMethod(method))
            {
                if (method.GetParameters().Length == 0)
                {
                    Task? task = (Task?)method.Invoke(this, null);
                    if (task is not null)
                        await task;
                }
                else
                {
                    Task? task = (Task?)method.Invoke(this, new[] { model });
                    if (task is not null)
                        await task;
                }

                StateHasChanged();
            }
            else
            {
                if (method.GetParameters().Length == 0)
                {
                    method.Invoke(this, null);
                }
                else
                {
                    method.Invoke(this, new[] { model });
                }

                StateHasChanged();
            }
        }

        if (isdirty && prop.GetCustomAttribute<ValidateOnInputChangeAttribute>() != null)
        {
            editContext.Validate();
            StateHasChanged();
        }
    }

    /// <summary>
    /// Detects the async keyword through its AsyncStateMachineAttribute, not through the return
    /// type.
    /// </summary>
    private static bool IsAsyncMethod(MethodInfo method)
    {
        Type attType = typeof(AsyncStateMachineAttribute);
        var attrib = (AsyncStateMachineAttribute?)method.GetCustomAttribute(attType);
        return (attrib != null);
    }

    protected virtual void OnFieldChanged(string FieldName)
    {
    }

    /// <summary>
    /// Copies the grid row into the model that editContext already wraps, so the form and its
    /// validation see the row's values.
    /// </summary>
    protected virtual IT PrepareForEdit()
    {
        CopyObjects.CopyTo(selectedItem, model);

        return model;
    }

    /// <summary>
    /// PrepareModelForSave runs first so its changes to model are included in the copy into a new
    /// T.
    /// </summary>
    protected virtual T PrepareForSave()
    {
        PrepareModelForSave();

        var param = GenericHelper.InstanceOf<T>();
        CopyObjects.CopyTo(model, param);

        return param;
    }

    protected virtual void PrepareModelForSave()
    {
    }

    /// <summary>
    /// Form submit path: an OverrideSaveAsync declared by the concrete class replaces everything;
    /// otherwise it does the same as SaveAsync().
    /// </summary>
    protected async Task OnSubmitAsync(EditContext _editContext)
    {
        if (IsMethodOverridden("OverrideSaveAsync"))
        {
            await OverrideSaveAsync();
        }
        else
        {
            if (formData.SaveApi.Length <= 0)
                return;

            var param = PrepareForSave();

            // The server check runs after PrepareForSave, so PrepareModelForSave changes are
            // already applied; false stops the post.
            if (IsMethodOverridden("OnServerValidationAsync"))
            {
                var isValid = await OnServerValidationAsync();
                if (!isValid)
                    return;
            }

            await SaveAsync(param);
        }
    }

    protected async Task SaveAsync()
    {
        if (formData.SaveApi.Length <= 0)
            return;

        var param = PrepareForSave();

        if (IsMethodOverridden("OnServerValidationAsync"))
        {
            var isValid = await OnServerValidationAsync();
            if (!isValid)
                return;
        }

        await SaveAsync(param);
    }

    /// <summary>
    /// Posts param to SaveApi. On success, a declared OverrideAfterSaveAsync takes over; otherwise
    /// the default closes the modal, reloads the grid, resets the form and calls both
    /// AfterSaveAsync hooks.
    /// </summary>
    protected async Task SaveAsync(T param)
    {
        var result = await httpService.PostAsync<T>(formData.SaveApi, param, true);
        if (result.IsError)
            notificationService.ShowError(result.ErrorMessage);
        else
        {
            if (IsMethodOverridden("OverrideAfterSaveAsync"))
            {
                await OverrideAfterSaveAsync(result.Result);
            }
            else
            {
                notificationService.ShowMessage("Data saved successfully!");
                modalDialogService.Hide(inputModal);
                BindGridAsync();
                OnReset();
                await AfterSaveAsync(result.Result!);
                await AfterSaveAsync(result);
            }
        }

        StateHasChanged();
    }

    protected virtual async Task<bool> OnServerValidationAsync()
    {
        return await Task.Run(() => { return true; });
    }

    protected virtual async Task OverrideSaveAsync()
    {
        await Task.Run(() => { });
    }

    protected virtual async Task OverrideAfterSaveAsync(T? result)
    {
        await Task.Run(() => { });
    }

    protected virtual async Task AfterSaveAsync(T result)
    {
        await Task.Run(() => { });
    }

    protected virtual async Task AfterSaveAsync(ServerResponse<T> result)
    {
        await Task.Run(() => { });
    }

    protected virtual void AfterAddNew()
    {
    }

    protected virtual async Task AfterAddAsync()
    {
        await Task.Run(() => { });
    }

    protected virtual void AfterEdit()
    {
    }

    protected virtual async Task AfterEditAsync()
    {
        await Task.Run(() => { });
    }

    protected virtual void AfterAddEdit()
    {
    }

    protected virtual async Task AfterAddEditAsync()
    {
        await Task.Run(() => { });
    }

    /// <summary>
    /// Clears isdirty, builds a blank model and row, and runs the input-change handlers for all
    /// properties while isdirty is off. It renders, and after 500 ms sets isdirty so later edits
    /// are handled.
    /// </summary>
    public async void OnAddNew()
    {
        isdirty = false;
        CreateFormModel();
        selectedItem = GenericHelper.InstanceOf<T>();
        AfterAddNew();
        await SetOnchangeInput();
        AfterAddEdit();
        StateHasChanged();
        await Task.Run(async () =>
        {
            await Task.Delay(500);
            isdirty = true;
        });
        await AfterAddAsync();
        await AfterAddEditAsync();
    }

    protected virtual async void AfterReset()
    {
        await Task.Run(() => { });
    }

    /// <summary>
    /// With resetInputModelOnly false this is a full OnAddNew. Otherwise only the model is rebuilt,
    /// selectedItem is kept, and the loading indicator shows during the 500 ms wait. AfterReset
    /// runs in both cases.
    /// </summary>
    public async void OnReset()
    {
        isdirty = false;
        if (!resetInputModelOnly)
        {
            OnAddNew();
        }
        else
        {
            CreateFormModel();
            AfterAddNew();
            await SetOnchangeInput();
            AfterAddEdit();
            StateHasChanged();
            await Task.Run(async () =>
            {
                loadingService.Show();
                await Task.Delay(500);
                loadingService.Hide();
                isdirty = true;
            });
            await AfterAddEditAsync();
        }

        AfterReset();
    }

    /// <summary>
    /// CreateFormModel must come before PrepareForEdit so the row is copied into the instance the
    /// new EditContext tracks. The 700 ms wait keeps the loading indicator up and field changes
    /// ignored while the form renders.
    /// </summary>
    public async void OnEdit(T item)
    {
        loadingService.Show();
        isdirty = false;
        CreateFormModel();
        selectedItem = item!;
        model = PrepareForEdit();
        AfterEdit();
        await SetOnchangeInput();
        AfterAddEdit();
        StateHasChanged();
        await Task.Run(async () =>
        {
            await Task.Delay(700);
            isdirty = true;
            loadingService.Hide();
        });
        await AfterEditAsync();
        await AfterAddEditAsync();
    }

    /// <summary>
    /// Runs with isdirty false, so OnInputChange methods see the initial values but validation on
    /// input change is skipped.
    /// </summary>
    protected async Task SetOnchangeInput()
    {
        if (destProperties == null) return;
        foreach (PropertyInfo f in destProperties)
        {
            await BaseOnFieldChanged(f.Name);
        }
    }

    /// <summary>
    /// Raises a field change when forced or dirty; even when forced, EditContext_OnFieldChanged
    /// returns at once unless isdirty is true.
    /// </summary>
    protected void TriggerField(string fieldname, bool isforce = false)
    {
        if (isforce || (!isforce && isdirty))
            editContext.NotifyFieldChanged(editContext.Field(fieldname));
    }

    protected virtual async void OnDispose()
    {
        await Task.Run(() => { });
    }

    /// <summary>
    /// Unsubscribes the validation handler from the current editContext, then runs the OnDispose
    /// hook.
    /// </summary>
    public void Dispose()
    {
        if (editContext is not null)
        {
            editContext.OnValidationRequested -= HandleValidationRequested;
        }

        OnDispose();
    }

    /// <summary>
    /// True only when the method found by name on the runtime type is declared by that type itself.
    /// An override in an intermediate base class, or no override at all, gives false. Type names
    /// are compared case-insensitively.
    /// </summary>
    public bool IsMethodOverridden(string methodName)
    {
        var method = this.GetType()
            .GetMethod(methodName, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
        if (method == null)
            return false;

        var declaringType = method.DeclaringType;
        return string.Equals(declaringType?.FullName ?? "", this.GetType().FullName,
            StringComparison.OrdinalIgnoreCase);
    }
}
