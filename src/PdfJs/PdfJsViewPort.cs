/*
 * Holds a pdf.js viewport reference and caches its width and height. The constructor is private,
 * so instances come from Load, which reads both sizes before returning. Update reads them again
 * from JS. DisposeAsync releases only the viewport reference.
 */
using Blazor.ManagedGraphics.JsInterop;
using Microsoft.JSInterop;

namespace com.evrivo.blazor.pdf.PdfJs
{
    public class PdfJsViewPort : IAsyncDisposable
    {
        private readonly IJSObjectReference _jsViewPort;
        private readonly DomHelper _domHelper;

        public double Width { get; private set; }
        public double Heigth { get; private set; }

        private PdfJsViewPort(IJSObjectReference jsViewPort, DomHelper domHelper)
        {
            _jsViewPort = jsViewPort;
            _domHelper = domHelper;
        }
        public static async Task<PdfJsViewPort> Load(IJSObjectReference jsViewPort, DomHelper domHelper)
        {
            var ret = new PdfJsViewPort(jsViewPort, domHelper);
            await ret.Update();
            return ret;
        }

        public async Task Update()
        {
            // The two sizes are read in separate JS calls, one per property.
            Width = await _domHelper.GetProperty<double>(_jsViewPort, "width");
            Heigth = await _domHelper.GetProperty<double>(_jsViewPort, "height");
        }

        public ValueTask DisposeAsync()
        {
            return _jsViewPort.DisposeAsync();
        }
    }
}
