// Stand-in for the Syncfusion Blazor dialog templates: each renders its content in its part of the dialog.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Syncfusion.Blazor.Popups;

/// <summary>
/// This stub renders the parts in place, in the order they are written, unlike Syncfusion, where
/// SfDialog lays out each template itself.
/// </summary>
public class DialogTemplates : ComponentBase
{
    [Parameter] public RenderFragment ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, ChildContent);
}

public abstract class DialogPart(string cssClass) : ComponentBase
{
    [Parameter] public RenderFragment ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", cssClass);
        builder.AddContent(2, ChildContent);
        builder.CloseElement();
    }
}

public class Header() : DialogPart("e-dlg-header");

public class Content() : DialogPart("e-dlg-content");

public class FooterTemplate() : DialogPart("e-footer-content");
