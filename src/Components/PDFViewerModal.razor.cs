/*
 * A Blazor modal that shows a PDF in the bundled pdf.js viewer page and lets code await a yes/no
 * answer. The parent sets the parameters, and BoundIsShown mirrors IsShown both ways. When
 * BoundIsShown moves from shown to hidden, it marks the result as available and cancels the token
 * source that AwaitResult is waiting on. AwaitResult can open the modal, then waits for that
 * signal or a timeout. SetParametersAsync re-renders and refreshes the layout modal only when
 * IsShown or PdfUrl actually change.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using com.evrivo.lib.modals.Abstractions.Interfaces;
using com.evrivo.lib.modals.GenericModals;
using System.Threading;
using System.Web;
namespace com.evrivo.blazor.pdf.Components
{
    public partial class PDFViewerModal : ComponentBase, IResultModal<bool>, IDisposable
    {
        private string _pdfViewerBaseUri = "_content/com.evrivo.blazor.pdf/pdfjs/web/viewer.html?file=";

        /// <summary>
        /// PdfUrl is URL-encoded into the viewer's file query value; for example "a b.pdf" becomes
        /// "a+b.pdf". A null PdfUrl gives an empty value.
        /// </summary>
        public string PdfViewerUri => _pdfViewerBaseUri + HttpUtility.UrlEncode(PdfUrl ?? "");

        [Parameter]
        public string? Title { get; set; }
        [Parameter]
        public string? PdfUrl { get; set; }
        [Parameter]
        public string? ValidationBtnText { get; set; }
        [Parameter]
        public Action? OnClickOk { get; set; }
        [Parameter]
        public bool IsShown { get; set; }
        [Parameter]
        public string HeaderClass { get; set; } = "header-modal";
        [Parameter]
        public string BodyClass { get; set; } = "body-popup pdf-body-modal";
        [Parameter]
        public string FooterClass { get; set; } = "footer-modal";
        [Parameter]
        public string Class { get; set; } = ModalClasses.FullScreenModal;

        public bool BoundIsShown
        {
            get
            {
                return IsShown;
            }
            set
            {
                // Only a change from shown to hidden completes the pending result; setting false
                // while already hidden changes nothing here.
                if (!value && value != IsShown)
                {
                    ResultAvailable = true;
                    _resultCancelation.Cancel();
                }
                // The change callback is started but not awaited, so the parent may see the new
                // value after this setter returns.
                IsShownChanged.InvokeAsync(value);
                IsShown = value;
            }
        }
        [Parameter]
        public EventCallback<bool> IsShownChanged { get; set; }
        [Parameter]
        public bool CloseOnClickOutside { get; set; }
        private LayoutModal? _layoutPopUp { get; set; }
        /// <summary>
        /// Result is set to true before either path runs. Without a custom OnClickOk the modal
        /// closes, which sets ResultAvailable and releases AwaitResult. With one, the modal stays
        /// open unless the callback closes it.
        /// </summary>
        private void _onclickOk()
        {
            Result = true;
            if (OnClickOk != null)
            {
                OnClickOk?.Invoke();
            }
            else
            {
                BoundIsShown = false;
            }
        }
        public void ShowException(Exception e)
        {
            // Any OnClickOk given by the parent is replaced, so the OK button then only closes the
            // modal.
            OnClickOk = () => { BoundIsShown = false; };
            // The exception message goes into PdfUrl, so it becomes the viewer's file parameter.
            PdfUrl = e.Message;

            BoundIsShown = true;
        }
        public override async Task SetParametersAsync(ParameterView parameters)
        {

            // Both comparisons must run before base.SetParametersAsync assigns the incoming
            // values; after that they would always match.
            bool isShownUpdated = parameters.TryGetValue<bool>(nameof(IsShown), out var val) && !EqualityComparer<bool>.Default.Equals(val, IsShown);
            bool pdfUpdated = parameters.TryGetValue<string>(nameof(PdfUrl), out var inpValue) && !EqualityComparer<string>.Default.Equals(inpValue, PdfUrl);
            await base.SetParametersAsync(parameters);
            if (isShownUpdated || pdfUpdated)
            {
                await Update();
            }
        }
        private async Task Update()
        {
            // The one-millisecond delay yields so the queued render can run before the layout
            // modal refreshes itself.
            StateHasChanged();
            await Task.Delay(1);
            await _layoutPopUp.Update();
        }



        public bool ResultAvailable { get; internal set; } = false;
        public bool Result { get; internal set; } = false;

        /// <summary>
        /// A cancelled source cannot be reused, so AwaitResult replaces it before waiting again.
        /// </summary>
        private CancellationTokenSource _resultCancelation = new CancellationTokenSource();
        public async Task<bool> AwaitResult(string pdfUrl, bool forceShow = true, long Timeout = TimeSpan.TicksPerHour)
        {
            PdfUrl = pdfUrl;
            return await AwaitResult(forceShow, Timeout);
        }

        /// <summary>
        /// Timeout is in ticks, and the default is one hour. If the modal is hidden and forceShow
        /// is true, the result is cleared before showing. If the modal closes during the wait, the
        /// cancellation exception is swallowed and the stored Result is returned. If the full time
        /// passes with no result, a TimeoutException is thrown. If the modal is hidden, forceShow
        /// is false and a result is already available, that result returns at once.
        /// </summary>
        public async Task<bool> AwaitResult(bool forceShow = true, long Timeout = TimeSpan.TicksPerHour)
        {
            if (!BoundIsShown && forceShow)
            {
                await ResetResult();
                BoundIsShown = true;
                await Update();
            }
            if (_resultCancelation.IsCancellationRequested)
            {
                _resultCancelation.Dispose();
                _resultCancelation = new CancellationTokenSource();
            }
            if (!ResultAvailable)
            {
                try
                {
                    await Task.Delay(new TimeSpan(Timeout), _resultCancelation.Token);
                }
                catch (TaskCanceledException)
                {
                }
            }
            if (!ResultAvailable)
            {
                throw new TimeoutException();
            }
            return Result;
        }

        /// <summary>
        /// Clearing ResultAvailable makes the next AwaitResult wait again rather than return an old
        /// answer.
        /// </summary>
        public async Task ResetResult()
        {
            Result = false;
            ResultAvailable = false;
            await Update();
        }

        public void Dispose()
        {
            _resultCancelation.Dispose();
        }
    }
}
