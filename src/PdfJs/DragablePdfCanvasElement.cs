/*
 * A PDF canvas element the user can drag. A mouse down inside its bounds focuses it and records
 * the pointer. Each move while focused shifts LeftCorner by the pointer delta, flags a redraw and
 * calls OnUpdate. A mouse up or the pointer leaving the canvas ends the drag. Each handler returns
 * whether it caught the event. The click, double-click, down and move handlers decline when an
 * element above has already caught it.
 */
using Blazor.ManagedGraphics.Models.CanvasElements;
using Blazor.ManagedGraphics;
using Microsoft.JSInterop;
using Blazor.ManagedGraphics.Models.CanvasElements.Utils;

namespace com.evrivo.blazor.pdf.PdfJs
{
    public class DragablePdfCanvasElement : PdfCanvasElement, IMouseMoveCanvasElement, IMouseDownUpCanvasElement, IMouseOutCanvasElement, IClickableCanvasElement {
        public DragablePdfCanvasElement(PdfJsDocument pdfJsDocument) : base(pdfJsDocument)
        {
        }

        public DragablePdfCanvasElement(string pdfUri, IJSRuntime js) : base(pdfUri, js)
        {
        }

        /// <summary>
        /// A click counts as a hit only when no element above caught it and the point lies in the
        /// current page bounds.
        /// </summary>
        public Task<bool> OnMouseClick(double x, double y, ManagedCanvas canvas, bool alreadyCatched)
        {
            if (alreadyCatched)
            {
                return Task.FromResult(false);
            }
            return Task.FromResult(this.IsInside(x, y, canvas));
        }
        public Task<bool> OnMouseDblClick(double x, double y, ManagedCanvas canvas, bool alreadyCatched)
        {
            if (alreadyCatched)
            {
                return Task.FromResult(false);
            }
            return Task.FromResult(this.IsInside(x, y, canvas));
        }
        /// <summary>
        /// True from a caught mouse down until the next mouse up or mouse out; moves are ignored
        /// otherwise.
        /// </summary>
        public bool _focused = false;
        Point _previousPosition = new Point();
        public delegate Task OnUpdateEvent(DragablePdfCanvasElement pdf);
        public OnUpdateEvent? OnUpdate { get; set; }
        /// <summary>
        /// When set, a press passes the element back to AddOrUpdateCanvasElement before dragging
        /// starts.
        /// </summary>
        public bool TopLevelOnDrag = false;
        public async Task<bool> OnMouseDown(double x, double y, ManagedCanvas canvas, bool alreadyCatched)
        {
            if (alreadyCatched)
            {
                return false;
            }
            if (IsInside(x,y,canvas))
            {
                _focused = true;
                if (TopLevelOnDrag)
                {
                    await canvas.AddOrUpdateCanvasElement(this, false, false);
                    AsBeenUpdated();
                }
                _previousPosition.X = x;
                _previousPosition.Y = y;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Handles pointer moves. Example: previous pointer (100, 50), new pointer (110, 45): X -=
        /// 100 - 110 adds 10 and Y -= 50 - 45 subtracts 5, so the page follows the pointer.
        /// </summary>
        public async Task<bool> OnMouseMouse(double x, double y, ManagedCanvas canvas, bool alreadyCatched)
        {
            if (alreadyCatched)
            {
                return false;
            }
            if (_focused && LeftCorner is not null)
            {
                LeftCorner.X -= _previousPosition.X - x;
                LeftCorner.Y -= _previousPosition.Y - y;
                AsBeenUpdated();
                if (OnUpdate is not null)
                {
                    await OnUpdate(this);
                }
                // The previous position is stored only after OnUpdate has run, so each delta is
                // measured from the last handled move.
                _previousPosition.X = x;
                _previousPosition.Y = y;
                return true;
            }
            return false;
        }

        public async Task<bool> OnMouseOut(ManagedCanvas canvas, bool alreadyCatched)
        {
            // Leaving the canvas always drops focus and reports the event as caught, whatever
            // alreadyCatched is.
            _focused = false;
            return true;
        }

        /// <summary>
        /// alreadyCatched is not checked, so every release ends a drag; it reports caught only if a
        /// drag was in progress.
        /// </summary>
        public async Task<bool> OnMouseUp(double x, double y, ManagedCanvas canvas, bool alreadyCatched)
        {
            var ret = false;
            if (_focused)
            {
                ret = true;
            }
            _focused = false;
            return ret;
        }
    }
}
