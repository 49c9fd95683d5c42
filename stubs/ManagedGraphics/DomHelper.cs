// Stand-in for Blazor.ManagedGraphics: DOM access through .NET's own JS interop, and the canvas's
// 2D context.
using Microsoft.JSInterop;

namespace Blazor.ManagedGraphics.JsInterop
{
    public class DomHelper
    {
        private readonly IJSRuntime _js;

        public DomHelper(IJSRuntime js)
        {
            _js = js;
        }

        public ValueTask<IJSObjectReference> CreateElement(string tag)
        {
            return _js.InvokeAsync<IJSObjectReference>("document.createElement", tag);
        }

        public ValueTask<T> GetProperty<T>(IJSObjectReference jsObject, string name)
        {
            return jsObject.GetValueAsync<T>(name);
        }
    }
}

namespace Blazor.ManagedGraphics.Models.InternalModels
{
    public class CanvasContext2D
    {
        private readonly IJSObjectReference _context;

        public CanvasContext2D(IJSObjectReference context)
        {
            _context = context;
        }

        public ValueTask ClearRectAsync(double x, double y, double width, double height)
        {
            return _context.InvokeVoidAsync("clearRect", x, y, width, height);
        }

        public ValueTask DrawImageAsync(IJSObjectReference image, double sx, double sy, double sw, double sh, double dx, double dy, double dw, double dh)
        {
            return _context.InvokeVoidAsync("drawImage", image, sx, sy, sw, sh, dx, dy, dw, dh);
        }
    }
}
