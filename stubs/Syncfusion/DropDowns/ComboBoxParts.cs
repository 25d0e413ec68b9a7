// Stand-in for the Syncfusion Blazor combo box parts: each hands its settings to the combo box that holds it.
using Microsoft.AspNetCore.Components;

namespace Syncfusion.Blazor.DropDowns;

/// <summary>
/// Syncfusion's FilterType also has StartsWith and EndsWith; this stub keeps only Contains.
/// </summary>
public enum FilterType
{
    Contains
}

public class ChangeEventArgs<TValue, TItem>
{
    public TValue Value { get; set; }
    public TItem ItemData { get; set; }
}

public interface IComboBoxParts
{
    string TextField { get; set; }
    string ValueField { get; set; }
    void Refresh();
}

public interface IComboBoxParts<TItem> : IComboBoxParts
{
    RenderFragment HeaderTemplate { get; set; }
    RenderFragment<TItem> ItemTemplate { get; set; }
}

public class ComboBoxEvents<TValue, TItem> : ComponentBase
{
    [CascadingParameter] private SfComboBox<TValue, TItem> ComboBox { get; set; }
    [Parameter] public EventCallback<ChangeEventArgs<TValue, TItem>> ValueChange { get; set; }

    protected override void OnParametersSet() => ComboBox.Events = this;
}

public class ComboBoxTemplates<TItem> : ComponentBase
{
    [CascadingParameter] private IComboBoxParts<TItem> ComboBox { get; set; }
    [Parameter] public RenderFragment HeaderTemplate { get; set; }
    [Parameter] public RenderFragment<TItem> ItemTemplate { get; set; }

    protected override void OnInitialized()
    {
        ComboBox.HeaderTemplate = HeaderTemplate;
        ComboBox.ItemTemplate = ItemTemplate;
        ComboBox.Refresh();
    }
}

public class ComboBoxFieldSettings : ComponentBase
{
    [CascadingParameter] private IComboBoxParts ComboBox { get; set; }
    [Parameter] public string Text { get; set; }
    [Parameter] public string Value { get; set; }

    protected override void OnInitialized()
    {
        ComboBox.TextField = Text;
        ComboBox.ValueField = Value;
        ComboBox.Refresh();
    }
}
