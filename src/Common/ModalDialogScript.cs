/*
 * Contract for modal dialogs: dismissal, a debug name, and a default CanBeDismissed returning
 * true.
 */
using UnityEngine;

namespace LORVEVEX.Common {
    public interface ModalDialogScript {
        void DismissModal();
        string ModalDebugName { get; }
        
        public bool CanBeDismissed() {
            return true;
        }
    }
}
