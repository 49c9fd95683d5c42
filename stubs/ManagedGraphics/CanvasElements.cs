// Stand-in for Blazor.ManagedGraphics: the canvas element interfaces that ManagedCanvas draws and
// hands its mouse events to, with the members that the PDF elements implement.
namespace Blazor.ManagedGraphics.Models.CanvasElements
{
    public interface ICanvasElement
    {
        bool NeedToRedraw { get; }
        Task Draw(ManagedCanvas canvas);
    }

    /// <summary>
    /// Drawn beneath the other elements.
    /// </summary>
    public interface IBackgroundCanvasElement : ICanvasElement
    {
    }

    /// <summary>
    /// Each handler returns true when it caught the event; alreadyCatched tells whether an element
    /// above it did.
    /// </summary>
    public interface IMouseDownUpCanvasElement
    {
        Task<bool> OnMouseDown(double x, double y, ManagedCanvas canvas, bool alreadyCatched);
        Task<bool> OnMouseUp(double x, double y, ManagedCanvas canvas, bool alreadyCatched);
    }

    public interface IMouseMoveCanvasElement
    {
        Task<bool> OnMouseMouse(double x, double y, ManagedCanvas canvas, bool alreadyCatched);
    }

    public interface IMouseOutCanvasElement
    {
        Task<bool> OnMouseOut(ManagedCanvas canvas, bool alreadyCatched);
    }

    public interface IClickableCanvasElement
    {
        Task<bool> OnMouseClick(double x, double y, ManagedCanvas canvas, bool alreadyCatched);
        Task<bool> OnMouseDblClick(double x, double y, ManagedCanvas canvas, bool alreadyCatched);
    }
}

namespace Blazor.ManagedGraphics.Models.CanvasElements.Utils
{
    public class Point
    {
        public double X { get; set; }
        public double Y { get; set; }

        public Point()
        {
        }

        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }
    }
}

namespace Blazor.ManagedGraphics.Helpers
{
    public static class CalculationsHelper
    {
        /// <summary>
        /// The scale at which a height by width page fits inside the container, proportions kept.
        /// </summary>
        public static double CalculateRationFromContainerDimensions(double containerHeight, double containerWidth, double height, double width)
        {
            return Math.Min(containerHeight / height, containerWidth / width);
        }
    }
}
