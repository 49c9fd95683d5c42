/*
 * Routes a page's work through the shared PdfJsInterop. GetViewPort asks JS for a viewport at a
 * scale and wraps it with its sizes already read. Render draws the page into a given canvas
 * reference at a scale. Each returned viewport is a separate JS reference that the caller
 * disposes.
 */
using Blazor.ManagedGraphics.JsInterop;
using Microsoft.JSInterop;

namespace com.evrivo.blazor.pdf.PdfJs
{
    /// <summary>
    /// Owns one JS page reference and releases it through the interop module, then the reference
    /// itself, on disposal.
    /// </summary>
    public class PdfjsPage:IAsyncDisposable
    {
        private IJSRuntime js;
        private IJSObjectReference page;
        private PdfJsInterop pdfJsInterop;
        private DomHelper domHelper;

        public PdfjsPage(IJSRuntime js, IJSObjectReference page, PdfJsInterop pdfJsInterop, DomHelper domHelper)
        {
            this.js = js;
            this.page = page;
            this.pdfJsInterop = pdfJsInterop;
            this.domHelper = domHelper;
        }
        public async ValueTask DisposeAsync()
        {
            await pdfJsInterop.Dispose(page);
            await page.DisposeAsync();
        }

        
        /// <summary>
        /// At scale 1 the viewport size is the page's natural size; the sizes grow in proportion to
        /// the scale.
        /// </summary>
        public async Task<PdfJsViewPort> GetViewPort(double scale=1)
        {
            var jsViewPort = await pdfJsInterop.GetViewPort(page,scale);
            return await PdfJsViewPort.Load(jsViewPort,domHelper);
        }
        public async Task Render(IJSObjectReference canvas, double scale=1)
        {
            await pdfJsInterop.RenderPage(page,canvas,scale);
        }

    }
}
