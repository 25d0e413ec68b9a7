// Stand-in for the Syncfusion Blazor FloatLabelType; the placeholder shows as plain HTML does.
namespace Syncfusion.Blazor.Inputs;

public enum FloatLabelType
{
    Auto
}
