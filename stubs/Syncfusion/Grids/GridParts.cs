// Stand-in for the Syncfusion Blazor grid columns: each column adds itself to the grid that holds it.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Syncfusion.Blazor.Grids;

public interface IGridColumns
{
    void Add(GridColumn column);
    void Remove(GridColumn column);
}

public class GridColumns : ComponentBase
{
    [Parameter] public RenderFragment ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, ChildContent);
}

public class GridColumn : ComponentBase, IDisposable
{
    [CascadingParameter] private IGridColumns Grid { get; set; }
    [Parameter] public string Field { get; set; }
    [Parameter] public string HeaderText { get; set; }
    [Parameter] public string Width { get; set; }
    /// <summary>
    /// A .NET format string for the field's value, such as "d" for a short date.
    /// </summary>
    [Parameter] public string Format { get; set; }
    [Parameter] public RenderFragment<object> Template { get; set; }

    protected override void OnInitialized() => Grid.Add(this);

    public string TextOf(object row)
    {
        var value = row.GetType().GetProperty(Field)?.GetValue(row);
        return value is IFormattable formattable && Format != null ? formattable.ToString(Format, null) : value?.ToString();
    }

    public void Dispose() => Grid.Remove(this);
}
