// PDF.js calls for PdfJsInterop, on the PDF.js build bundled under pdfjs/build/.
import "./pdfjs/build/pdf.js";

const pdfjsLib = globalThis.pdfjsLib;
pdfjsLib.GlobalWorkerOptions.workerSrc = new URL("./pdfjs/build/pdf.worker.js", import.meta.url).href;

export function getDocument(src) {
    return pdfjsLib.getDocument(src).promise;
}

export function getPage(pdf, pageNumber) {
    return pdf.getPage(pageNumber);
}

export function getViewport(page, scale) {
    return page.getViewport({ scale: scale });
}

// Resizes the canvas to the viewport at this scale, then draws the page into it.
export async function renderPage(page, canvas, scale) {
    const viewport = page.getViewport({ scale: scale });
    canvas.width = viewport.width;
    canvas.height = viewport.height;
    await page.render({ canvasContext: canvas.getContext("2d"), viewport: viewport }).promise;
}

export function dispose(page) {
    return page.cleanup();
}

export function showPrompt(message) {
    return window.prompt(message);
}
