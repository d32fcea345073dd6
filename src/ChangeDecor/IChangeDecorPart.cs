/*
 * Shows or hides a decor part, optionally forced, with an optional callback.
 */
using System;

namespace ChangeDecor {
    public interface IChangeDecorPart {
        void Show(bool forced, Action callback = null);
        void Hide(bool forced, Action callback = null);
    }
}
