// Stand-in for com.evrivo.lib.modals: the result-modal contract and the modal CSS classes.
namespace com.evrivo.lib.modals.Abstractions.Interfaces
{
    /// <summary>
    /// A modal that the caller awaits for the user's answer.
    /// </summary>
    public interface IResultModal<T>
    {
    }
}

namespace com.evrivo.lib.modals.GenericModals
{
    /// <summary>
    /// CSS classes of modals.css, shipped with this stand-in.
    /// </summary>
    public static class ModalClasses
    {
        public const string FullScreenModal = "full-screen-modal";
    }
}
