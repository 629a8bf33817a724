using CalbeNex.Models;
using CalbeNex.Services;
using CalbeNex.StaticValueServices;
using ZennemexNetShared.Models;

namespace Example;

public class PlatformService(string platformName) : IPlatformService
{
    public string PlatformName { get; } = platformName;
}

public record ParamType(int Id, int ParentId, string Name);

/// <summary>
/// The app's own data: the param types of the drop-downs (from the stub API) and the valid menus.
/// </summary>
public class ApplicationService(HttpService httpService) : IApplicationService
{
    public List<ParamType> ParamTypes { get; private set; } = new();

    public async Task BindParamTypesAsync()
    {
        var response = await httpService.GetAsync<List<ParamType>>("api/paramtype/list");
        ParamTypes = response.Result ?? new();
    }

    public Task BindAuthParamsAsync(bool isreload)
    {
        ZennemexBlazorStaticValueService.ValidMenuList = AuthService.IsAuth ? ["items", "inline", "misc"] : new();
        return Task.CompletedTask;
    }

    public void OnLogOut()
    {
        ParamTypes = new();
        ZennemexBlazorStaticValueService.ValidMenuList = new();
    }

    private IEnumerable<ParamType> ChildrenOf(int id) => ParamTypes.Where(x => x.ParentId == id);
    private static ValueText Text(ParamType p) => new() { Value = p.Id, Text = p.Name };

    // The drop-downs' data: level-3 items, level 2 with its items, level 1 with both.
    public List<ValueText> Items => ChildrenOf(0).SelectMany(g => ChildrenOf(g.Id)).SelectMany(s => ChildrenOf(s.Id)).Select(Text).ToList();
    public List<ValueTextParent> Subgroups => ChildrenOf(0).SelectMany(g => ChildrenOf(g.Id))
        .Select(s => new ValueTextParent { Value = s.Id, Text = s.Name, Children = ChildrenOf(s.Id).Select(Text).ToList() }).ToList();
    public List<ValueTextGrandParent> Groups => ChildrenOf(0)
        .Select(g => new ValueTextGrandParent { Value = g.Id, Text = g.Name, Children = Subgroups.Where(s => ChildrenOf(g.Id).Any(x => x.Id == (int)s.Value)).ToList() }).ToList();

    /// <summary>
    /// The param types as a tree under a hidden root, level-1 nodes visible.
    /// </summary>
    public TreeNode Tree() => new() { Name = "All", IsVisible = true, Children = Nodes(0, 1) };

    private List<TreeNode> Nodes(int parentId, int depth) =>
        ChildrenOf(parentId).Select(p => new TreeNode { Name = p.Name, Depth = depth, IsVisible = depth == 1, Children = Nodes(p.Id, depth + 1) }).ToList();
}
