/*
 * Wraps a pdf.js document loaded from PdfUrl. LoadDocument fetches the JS document, reads its page
 * count and sets IsLoaded, and GetPage depends on that loaded reference. The interop module and
 * DomHelper are created once here and passed to every page. Because the pages share them,
 * disposing the document also disposes the module those pages call through.
 */
using Blazor.ManagedGraphics.JsInterop;
using Microsoft.JSInterop;

namespace com.evrivo.blazor.pdf.PdfJs
{
    public class PdfJsDocument : IAsyncDisposable
    {
        public string PdfUrl { get; set; }
        internal readonly PdfJsInterop _pdfJsInterop;
        internal readonly DomHelper _domHelper;
        private IJSObjectReference _jsDocument { get; set; }
        public bool IsLoaded { get; internal set; } = false;
        public int NbPages { get; internal set; }
        private IJSRuntime _js;
        public PdfJsDocument(IJSRuntime js, string pdfUrl)
        {
            this._js = js;
            PdfUrl=pdfUrl;
            _pdfJsInterop = new PdfJsInterop(js);
            _domHelper = new DomHelper(js);
        }

        public async Task LoadDocument()
        {
            _jsDocument = await _pdfJsInterop.GetDocument(PdfUrl);
            // The page count comes from the JS document's numPages property.
            NbPages = await _domHelper.GetProperty<int>(_jsDocument,"numPages");
            IsLoaded = true;
        }

        public async Task<PdfjsPage> GetPage(int pageNumber)
        {
            var jsPage = await _pdfJsInterop.GetPage(_jsDocument,pageNumber);
            // Each call creates a new page reference, which the caller must dispose.
            return new PdfjsPage(_js,jsPage, _pdfJsInterop,_domHelper);
        }

        /// <summary>
        /// Destroys a loaded pdf.js document, then releases its reference and the interop module.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            if (IsLoaded)
            {
                // The JS destroy call runs before the .NET reference is released, while the
                // reference is still usable.
                await _jsDocument.InvokeVoidAsync("destroy");
                await _jsDocument.DisposeAsync();
            }
            await _pdfJsInterop.DisposeAsync();
        }
    }
}
