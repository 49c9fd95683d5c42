/*
 * A component whose render tree is empty, so rendering it adds no content.
 */
using Microsoft.AspNetCore.Components;
using com.evrivo.blazor.pdf;
namespace com.evrivo.blazor.pdf
{
    public class _Imports: ComponentBase
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) { 
        }
    }
}
