/*
 * Draws one page of a pdf.js document onto a ManagedCanvas. LoadPage loads the document on first
 * use, clamps the page number and swaps the current page. Draw skips rendering until a page is
 * loaded. Otherwise it re-renders the page into an offscreen canvas only after a page, scale or
 * auto-scale change, then copies that image to LeftCorner. NeedToRedraw tells the canvas a copy is
 * due, while _needToRenderCanvas marks that pdf.js must render again.
 */
using Blazor.ManagedGraphics.Helpers;
using Blazor.ManagedGraphics.Models.CanvasElements;
using Blazor.ManagedGraphics.Models.CanvasElements.Utils;
using Blazor.ManagedGraphics;
using Microsoft.JSInterop;

namespace com.evrivo.blazor.pdf.PdfJs
{
    public class PdfCanvasElement : ICanvasElement, IAsyncDisposable
    {
        readonly PdfJsDocument _pdfJsDocument;
        /// <summary>
        /// Only a document built from a URI belongs to the element; a given one may be shared.
        /// </summary>
        readonly bool _ownsDocument = false;
        /// <summary>
        /// Set by a page change, a Scale change and AutoScale, and cleared once the offscreen
        /// canvas is rendered.
        /// </summary>
        bool _needToRenderCanvas = true;
        PdfjsPage _currentPage;
        /// <summary>
        /// Created lazily on the first Draw and reused for every later page and scale.
        /// </summary>
        IJSObjectReference? _renderCanvas;
        bool _autoScale = false;
        private double _scale = 1;

        public string Id { get; } = Guid.NewGuid().ToString();

        public Point LeftCorner { get; } = new Point(0, 0);

        public double Scale { get => _scale;
            // Changing the scale forces a full pdf.js render at the next Draw, not just a copy.
            set { _scale = value; _needToRenderCanvas = true; AsBeenUpdated(); }
        }

        /// <summary>
        /// Stays -1 until the first LoadPage call.
        /// </summary>
        public int CurrentPageNumber { get; private set; } = -1;

        public bool NeedToRedraw { get; internal set; } = false;
        /// <summary>
        /// Width and Height are the page size at the current Scale. They stay 0 until the first
        /// render, so IsInside matches only the corner before then.
        /// </summary>
        public double Width { get; internal set; } = 0;
        public double Height { get; internal set; } = 0;
        public int NbPages { get { return _pdfJsDocument?.NbPages ?? 0; } }

        public PdfCanvasElement(string pdfUri, IJSRuntime js)
        {
            _pdfJsDocument = new PdfJsDocument(js, pdfUri);
            _ownsDocument = true;
        }

        public PdfCanvasElement(PdfJsDocument pdfJsDocument)
        {
            _pdfJsDocument = pdfJsDocument;
        }

        /// <summary>
        /// Out-of-range numbers are clamped: in a 5-page document, 0 loads page 1 and 9 loads page
        /// 5. The previous page is disposed before the new one is fetched, and the position is
        /// reset to the origin.
        /// </summary>
        public async Task LoadPage(int numPage)
        {
            if (_pdfJsDocument == null)
            {
                return;
            }
            if (!_pdfJsDocument.IsLoaded)
            {
                await _pdfJsDocument.LoadDocument();
            }
            if (numPage < 1)
            {
                numPage = 1;
            }
            else if (numPage > _pdfJsDocument.NbPages)
            {
                numPage = _pdfJsDocument.NbPages;
            }
            if (_currentPage != null)
            {
                await _currentPage.DisposeAsync();
            }
            _currentPage = await _pdfJsDocument.GetPage(numPage);
            LeftCorner.X = 0;
            LeftCorner.Y = 0;
            CurrentPageNumber = numPage;
            _needToRenderCanvas = true;
            AsBeenUpdated();
        }

        public void AsBeenUpdated()
        {
            NeedToRedraw = true;
        }

        /// <summary>
        /// Scaling is deferred: the next Draw computes the scale from the canvas size and then
        /// clears this flag.
        /// </summary>
        public void AutoScale()
        {
            _autoScale = true;
            _needToRenderCanvas = true;
            AsBeenUpdated();
        }

        public async Task Draw(ManagedCanvas canvas)
        {
            if (LeftCorner is null || _currentPage is null || canvas.Canvas is null || canvas?.DomHelper is null || canvas.CanvasContext is null)
            {
                return;
            }
            if (_autoScale)
            {
                // A scale-1 viewport gives the page's natural size, which the fit ratio is
                // computed from.
                await using var viewPort = await _currentPage.GetViewPort(1);
                // Setting Scale marks the page for rendering, so the render block below runs in
                // this same call at the new scale.
                Scale = CalculationsHelper.CalculateRationFromContainerDimensions(canvas.CurrentInternalHeight, canvas.CurrentInternalWidth, viewPort.Heigth, viewPort.Width);
                LeftCorner.X = 0;                   
                LeftCorner.Y = 0;
                _autoScale = false;
            }
            if (_renderCanvas is null)
            {
                _renderCanvas = await _pdfJsDocument._domHelper.CreateElement("canvas");
            }
            if (_needToRenderCanvas) 
            {
                await using var viewPort = await _currentPage.GetViewPort(Scale);
                Width = viewPort.Width;
                Height = viewPort.Heigth;
                await _currentPage.Render(_renderCanvas, Scale);
                _needToRenderCanvas = false;
            }
            // Copies the whole offscreen image, from its origin, to LeftCorner at the same size.
            await canvas.CanvasContext.DrawImageAsync(_renderCanvas, 0, 0, Width, Height, LeftCorner.X, LeftCorner.Y,Width, Height);
            NeedToRedraw = false;
        }

        public bool IsInside(double x, double y, ManagedCanvas canvas)
        {
            if (LeftCorner==null)
            {
                return false;
            }
            // The edges count as inside. For example, with the corner at (10, 20) and a 100×50
            // page, (110, 70) is inside and (111, 70) is not.
            return x >= LeftCorner.X && x <= LeftCorner.X + Width && y >= LeftCorner.Y && y <= LeftCorner.Y + Height;
        }

        /// <summary>
        /// Releases the current page and the offscreen canvas, and the document if it is the
        /// element's own.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            if (_currentPage != null)
            {
                await _currentPage.DisposeAsync();
            }
            if (_renderCanvas != null)
            {
                await _renderCanvas.DisposeAsync();
            }
            if (_ownsDocument)
            {
                await _pdfJsDocument.DisposeAsync();
            }
        }
    }
}
