/*
 * Tests the viewer modal and the canvas elements with bUnit and xUnit, without a browser. The
 * modal tests start AwaitResult on the renderer's dispatcher without awaiting it, then click
 * markup to answer it. They check which result each way out gives, the timeout, and how PdfUrl
 * becomes the viewer address. The drag tests call the mouse handlers directly with null canvases
 * on a document that never loads a page. The last class swaps in a fake JS runtime to record which
 * object references disposal releases.
 */
using Bunit;
using com.evrivo.blazor.pdf.Components;
using com.evrivo.blazor.pdf.PdfJs;

namespace com.evrivo.blazor.pdf.Tests
{
    public class PDFViewerModalTests : BunitContext
    {
        /// <summary>
        /// AwaitResult takes its timeout in ticks, so 5 seconds is 50,000,000 here.
        /// </summary>
        private static readonly long Timeout = TimeSpan.FromSeconds(5).Ticks;

        [Theory]
        [InlineData(".modal-close")]
        [InlineData(".modal-backdrop")]
        public async Task AwaitResult_IsFalseWhenTheModalIsClosed(string closer)
        {
            // CloseOnClickOutside is set so that the .modal-backdrop case also closes the modal.
            var cut = Render<PDFViewerModal>(p => p.Add(m => m.CloseOnClickOutside, true));
            // The task is kept unawaited so the test can click while the result is still pending.
            // WaitForElement then waits for the modal's markup to render.
            var result = cut.InvokeAsync(() => cut.Instance.AwaitResult("doc.pdf", true, Timeout));
            cut.WaitForElement(closer).Click();
            Assert.False(await result);
        }

        [Fact]
        public async Task AwaitResult_ThrowsWhenNobodyAnswers()
        {
            var cut = Render<PDFViewerModal>();
            // The 50 ms timeout is 500,000 ticks. With no click, the pending result ends in a
            // TimeoutException.
            await Assert.ThrowsAsync<TimeoutException>(() => cut.InvokeAsync(() => cut.Instance.AwaitResult("doc.pdf", true, TimeSpan.FromMilliseconds(50).Ticks)));
        }

        [Fact]
        public async Task OnClickOk_ReplacesTheClosing()
        {
            var clicked = false;
            // After OK the callback runs but the modal stays open, since Find would throw if the
            // close button were gone. Closing it afterwards still yields true, so the OK answer
            // stands.
            var cut = Render<PDFViewerModal>(p => p.Add(m => m.OnClickOk, () => clicked = true));
            var result = cut.InvokeAsync(() => cut.Instance.AwaitResult("doc.pdf", true, Timeout));
            cut.WaitForElement(".btn").Click();
            Assert.True(clicked);
            cut.Find(".modal-close").Click();
            Assert.True(await result);
        }

        [Fact]
        public void PdfViewerUri_EncodesTheDocumentUrl()
        {
            var cut = Render<PDFViewerModal>(p => p.Add(m => m.PdfUrl, "/docs/a b.pdf?x=1&y=2"));
            // The whole URL becomes one query value: the slash, ?, = and & turn into lowercase
            // percent escapes and the space into a plus.
            Assert.Equal("_content/com.evrivo.blazor.pdf/pdfjs/web/viewer.html?file=%2fdocs%2fa+b.pdf%3fx%3d1%26y%3d2", cut.Instance.PdfViewerUri);
        }
    }

    /// <summary>
    /// A page that is not drawn yet has no size, so only its corner is inside it.
    /// </summary>
    public class DragablePdfCanvasElementTests
    {
        /// <summary>
        /// A field initializer gives each test a new element, because xUnit creates a new class
        /// instance per test. The null runtime is never called, since no page is loaded.
        /// </summary>
        private readonly DragablePdfCanvasElement _pdf = new(new PdfJsDocument(null!, "doc.pdf"));

        [Fact]
        public async Task Drag_MovesByThePointerDeltaUntilMouseUp()
        {
            var updates = 0;
            // Counts redraw requests, one for each claimed move.
            _pdf.OnUpdate = _ => { updates++; return Task.CompletedTask; };
            Assert.True(await _pdf.OnMouseDown(0, 0, null!, false));
            // The moves to (5, 3) and then (7, 10) add deltas of (5, 3) and (2, 7), bringing the
            // corner to (7, 10) with two updates.
            Assert.True(await _pdf.OnMouseMouse(5, 3, null!, false));
            Assert.True(await _pdf.OnMouseMouse(7, 10, null!, false));
            Assert.Equal((7, 10), (_pdf.LeftCorner.X, _pdf.LeftCorner.Y));
            Assert.Equal(2, updates);
            Assert.True(await _pdf.OnMouseUp(7, 10, null!, false));
            // Once the button is up, neither moves nor a second release are claimed, and the
            // corner stays put.
            Assert.False(await _pdf.OnMouseMouse(20, 20, null!, false));
            Assert.False(await _pdf.OnMouseUp(20, 20, null!, false));
            Assert.Equal((7, 10), (_pdf.LeftCorner.X, _pdf.LeftCorner.Y));
        }

        [Fact]
        public async Task Drag_EndsWhenThePointerLeavesTheCanvas()
        {
            // Leaving the canvas ends the drag, so the later move is neither claimed nor applied.
            await _pdf.OnMouseDown(0, 0, null!, false);
            await _pdf.OnMouseOut(null!, false);
            Assert.False(await _pdf.OnMouseMouse(5, 3, null!, false));
            Assert.Equal((0, 0), (_pdf.LeftCorner.X, _pdf.LeftCorner.Y));
        }

        [Fact]
        public async Task Events_AreClaimedOnlyInsideAndWhenNotCaughtAlready()
        {
            // Only (0, 0) is inside a page with no size. Whenever alreadyCatched is true, each
            // handler declines even at that point.
            Assert.True(await _pdf.OnMouseClick(0, 0, null!, false));
            Assert.True(await _pdf.OnMouseDblClick(0, 0, null!, false));
            Assert.False(await _pdf.OnMouseClick(0, 0, null!, true));
            Assert.False(await _pdf.OnMouseDblClick(0, 0, null!, true));
            Assert.False(await _pdf.OnMouseClick(1, 1, null!, false));
            Assert.False(await _pdf.OnMouseDown(0, 0, null!, true));
            Assert.False(await _pdf.OnMouseDown(1, 1, null!, false));
            // This press starts a drag, yet a move that is already caught elsewhere is still not
            // claimed.
            Assert.True(await _pdf.OnMouseDown(0, 0, null!, false));
            Assert.False(await _pdf.OnMouseMouse(5, 3, null!, true));
        }
    }
}

namespace com.evrivo.blazor.pdf.Tests
{
    public class PdfCanvasElementTests
    {
        /// <summary>
        /// Hands out a new reference for each object that a call returns, and records the calls
        /// and which references are disposed.
        /// </summary>
        private class FakeJs : Microsoft.JSInterop.IJSRuntime, Microsoft.JSInterop.IJSObjectReference
        {
            /// <summary>
            /// The list is shared with every reference this fake hands out, so calls on any object
            /// land in one list in order.
            /// </summary>
            public readonly List<string> Calls;
            /// <summary>
            /// All references created from this runtime are listed in creation order, which the
            /// disposal test relies on.
            /// </summary>
            public readonly List<FakeJs> References;
            public bool Disposed;

            public FakeJs(List<string>? calls = null, List<FakeJs>? references = null)
            {
                Calls = calls ?? new();
                References = references ?? new();
            }

            public ValueTask<T> InvokeAsync<T>(string identifier, object?[]? args) => InvokeAsync<T>(identifier, default, args);

            public ValueTask<T> GetValueAsync<T>(string identifier) => InvokeAsync<T>(identifier, default, null);

            public ValueTask<T> InvokeAsync<T>(string identifier, CancellationToken cancellationToken, object?[]? args)
            {
                Calls.Add(identifier);
                // Boolean calls answer true and other values get their default. A request for an
                // object reference makes a new fake that shares both lists.
                object? result = typeof(T) == typeof(bool) ? true : default(T);
                if (typeof(T) == typeof(Microsoft.JSInterop.IJSObjectReference))
                {
                    var reference = new FakeJs(Calls, References);
                    References.Add(reference);
                    result = reference;
                }
                return ValueTask.FromResult((T)result!);
            }

            public ValueTask DisposeAsync()
            {
                Disposed = true;
                return ValueTask.CompletedTask;
            }
        }

        [Fact]
        public async Task DisposeAsync_ReleasesThePageAndOnlyTheElementsOwnDocument()
        {
            var js = new FakeJs();
            var shared = new PdfCanvasElement(new PdfJsDocument(js, "doc.pdf"));
            await shared.LoadPage(1);
            await shared.DisposeAsync();
            // Loading creates three references, and only the last one created is disposed. The
            // earlier ones belong to the document the caller passed in, which stays open for its
            // other users.
            Assert.Equal(new[] { false, false, true }, js.References.Select(r => r.Disposed));

            js = new FakeJs();
            // Built from a URL and a runtime, the element owns its document. Disposal then
            // releases every reference and calls destroy on the document.
            var own = new PdfCanvasElement("doc.pdf", js);
            await own.LoadPage(1);
            await own.DisposeAsync();
            Assert.All(js.References, r => Assert.True(r.Disposed));
            Assert.Contains("destroy", js.Calls);
        }
    }
}
