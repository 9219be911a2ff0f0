/*
 * Relays language-mode calls from COM callers to a MainPage, queuing display changes onto the
 * page's dispatcher thread; with a null owner, every call does nothing.
 */
using System;
using System.Windows;

namespace Selnevel.AdminTool.AdminTools
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class CallbackFromJS
    {
        MainPage ownerPage;

        public CallbackFromJS(MainPage owner)
        {
            this.ownerPage = owner;
        }
        public void SetLangMode(String langMode)
        {
            if (ownerPage != null)
            {
                // Returns before the language switch runs on the page's thread.
                ownerPage.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ownerPage.SetDisplayLang(langMode);
                }));
            }
        }
        public void KeepLangMode(String langMode)
        {
            if (ownerPage != null)
            {
                ownerPage.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ownerPage.SetWindowTitle(langMode);
                }));
                // Runs synchronously on the caller's thread, possibly before the queued title
                // update.
                ownerPage.KeepLangMode(langMode);
            }
        }

        public void SetFlagStartingByIE7()
        {
        }
    }
}
