/*
 * A PDF canvas element that adds the IBackgroundCanvasElement interface and nothing else; both
 * constructors pass straight through to PdfCanvasElement.
 */
using Blazor.ManagedGraphics.Models.CanvasElements;
using Blazor.ManagedGraphics;
using Microsoft.JSInterop;

namespace com.evrivo.blazor.pdf.PdfJs
{
    public class BackgroundPdfCanvasElement : PdfCanvasElement, IBackgroundCanvasElement
    {
        public BackgroundPdfCanvasElement(PdfJsDocument pdfJsDocument) : base(pdfJsDocument)
        {
        }

        public BackgroundPdfCanvasElement(string pdfUri, IJSRuntime js) : base(pdfUri, js)
        {
        }
    }
}
