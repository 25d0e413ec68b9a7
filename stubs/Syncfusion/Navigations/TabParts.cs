// Stand-in for the Syncfusion Blazor tab parts that hold other parts or only settings.
using Microsoft.AspNetCore.Components;

namespace Syncfusion.Blazor.Navigations;

public enum AnimationEffect
{
    None
}

public class TabItems : ComponentBase
{
    [Parameter] public RenderFragment ChildContent { get; set; }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder) => builder.AddContent(0, ChildContent);
}

/// <summary>
/// Plain HTML has no animation to set, so the settings render nothing.
/// </summary>
public class TabAnimationSettings : ComponentBase
{
    [Parameter] public RenderFragment ChildContent { get; set; }
}

public class TabAnimationPrevious : ComponentBase
{
    [Parameter] public AnimationEffect Effect { get; set; }
}

public class TabAnimationNext : ComponentBase
{
    [Parameter] public AnimationEffect Effect { get; set; }
}
