/*
 * Declares the UI operations a view model needs: messages, closing, and UI-thread dispatch.
 */
using System;

namespace BootstrapperUI
{
    public interface IUIInteractionService
    {
        void ShowMessageBox(string message);
        void CloseUIAndExit();

        void RunOnUIThread(Action body);
    }
}
