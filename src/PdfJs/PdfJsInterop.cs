/*
 * Calls into the bundled pdfInterop.js module. The module is imported on the first call, and every
 * method then uses that same import task. Each method awaits the module, calls the named JS export
 * with its arguments and returns the JS result or object reference. DisposeAsync releases the
 * module itself, while Dispose asks the module to dispose a single JS object.
 */
using Blazor.ManagedGraphics.Models.InternalModels;
using System;
using Microsoft.JSInterop;

namespace com.evrivo.blazor.pdf.PdfJs
{
    public class PdfJsInterop:IAsyncDisposable
    {
        private readonly Lazy<Task<IJSObjectReference>> moduleTask;
        public PdfJsInterop(IJSRuntime jsRuntime)
        {
            // Lazy caches the import task, so the import runs at most once. If the import fails,
            // every later call rethrows the same failure.
            moduleTask=new Lazy<Task<IJSObjectReference>>(() =>jsRuntime.InvokeAsync<IJSObjectReference>("import","./_content/com.evrivo.blazor.pdf/pdfInterop.js").AsTask()); 
        }

        public async ValueTask<IJSObjectReference> GetDocument(string src)
        {
            return await(await moduleTask.Value).InvokeAsync<IJSObjectReference>("getDocument",src);
        }
        public async ValueTask<IJSObjectReference> GetPage(IJSObjectReference pdf, int page)
        {
            return await (await moduleTask.Value).InvokeAsync<IJSObjectReference>("getPage", pdf,page);
        }
        public async ValueTask RenderPage(IJSObjectReference page, IJSObjectReference canvas, double scale=1)
        {
            await (await moduleTask.Value).InvokeVoidAsync("renderPage",page,canvas,scale);
        }
        public async ValueTask<IJSObjectReference> GetViewPort(IJSObjectReference page, double scale=1)
        {
            return await (await moduleTask.Value).InvokeAsync<IJSObjectReference>("getViewport",page,scale);
        }

      /// <summary>
      /// Returns whatever the JS dispose export reports for the given object; the module itself
      /// stays loaded.
      /// </summary>
      public async ValueTask<bool> Dispose(IJSObjectReference disposable)
        {
            return await (await moduleTask.Value).InvokeAsync<bool>("dispose",disposable);
        }
        public async ValueTask<string> Prompt(string message)
        {
            return await (await moduleTask.Value).InvokeAsync<string>("showPrompt", message);
        }
        public async ValueTask DisposeAsync()
        {
            // If no call was ever made, nothing was imported, so there is nothing to release.
            if (moduleTask.IsValueCreated)
            {
                var module=await moduleTask.Value;
                await module.DisposeAsync();
            }
        }
    }
}
