/*
 * Shows Windows Forms message boxes with localized button captions and a reboot choice. Show
 * installs a thread-local CBT hook just before MessageBox.Show. When the box is activated, the
 * hook procedure rewrites the captions of the standard button control IDs with strings from
 * cLocalizationTable, and the hook is removed in finally. The message and the chosen button are
 * written to cLog, and a Yes result starts a system restart. The hook handle and delegate are
 * static fields shared by all calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Diagnostics;

namespace Hosting
{
    //-------------------------------------------------------------------
    // Name:        cMessageBoxEx                                       //
    //                                                                  //
    // Description: The class provides operations on the Messagebox.    //
    //              This function is used on the patcher and the launcher//
    //-------------------------------------------------------------------
    class cMessageBoxEx
    {
        /// <summary>
        /// Values are cast directly to MessageBoxButtons, so each must match that enum: 4 is YesNo,
        /// whose Yes and No buttons the hook relabels as reboot now and reboot later.
        /// </summary>
        public enum etID_BUTTON_TYPE
        {
            OK                      = 0,
            OKCancel                = 1,
            AbortRetryIgnore        = 2,
            YesNoCancel             = 3,
            REBOOT_Now_Later        = 4,
            RetryCancel             = 5,
        };
        /// <summary>
        /// Values match the Win32 button control IDs and DialogResult numbers; 6 and 7 are Yes and
        /// No, captioned as reboot now and reboot later.
        /// </summary>
        public enum etID_BUTTON
        {
            OK                      = 1,
            CANCEL                  = 2,
            ABORT                   = 3,
            RETRY                   = 4,
            IGNORE                  = 5,
            REBOOT_NOW              = 6,
            REBOOT_LATER            = 7
        };

        /// <summary>
        /// The Win32 hook type for CBT events, and the CBT code sent when a window is about to be
        /// activated.
        /// </summary>
        private const long          WH_CBT = 5;
        private const long          HCBT_ACTIVATE = 5;
        /// <summary>
        /// Handle of the installed hook, passed on to CallNextHookEx and released by Show.
        /// </summary>
        private static int          m_hHook = 0;

        private delegate int HookProc( int  nCode,
                                       IntPtr wParam,
                                       IntPtr lParam );
        /// <summary>
        /// Keeps the delegate referenced while the native hook may call it; without this reference
        /// the garbage collector could free it while the hook is still installed.
        /// </summary>
        private static HookProc m_dlgHookProc;
        
        /// <summary>
        /// Native thread id, which SetWindowsHookEx needs for a thread-local hook; it is not the
        /// managed thread id.
        /// </summary>
        [DllImport( "KERNEL32.dll" )]
        private static extern uint GetCurrentThreadId();
        /// <summary>
        /// Passes each event on so other hooks on the thread still run.
        /// </summary>
        [DllImport( "user32.dll", CharSet=CharSet.Unicode )]
        private static extern int CallNextHookEx( int    idHook,
                                                   int    nCode,
                                                   IntPtr wParam,
                                                   IntPtr lParam );
        //-------------------------------------------------------------------
        // Name:        UnhookWindowsHookEx                                 //
        // Description: The hook is released.                               //
        // Parameters:  idHook                                              //
        //-------------------------------------------------------------------
        [DllImport( "user32.dll", CharSet=CharSet.Unicode )]
        private static extern bool UnhookWindowsHookEx( int idHook );
        //-------------------------------------------------------------------
        // Name:        SetWindowsHookEx                                    //
        // Description: A hook is set.                                      //
        // Parameters:  idHook                                              //
        //-------------------------------------------------------------------
        [DllImport( "user32.dll", CharSet=CharSet.Unicode )]
        private static extern int SetWindowsHookEx( int       idHook,
                                                    HookProc  lpfn,
                                                    IntPtr    hInstance,
                                                    int       threadId );
        //-------------------------------------------------------------------
        // Name:        SetDlgItemText                                      //
        // Description: A button of MessageBox is converted from English to //
        //              Japanese.                                           //
        // Parameters:  hWnd                                                //
        //              nIDDlgItem                                          //
        //              lpString                                            //
        //-------------------------------------------------------------------
        [DllImport( "user32.dll", CharSet=CharSet.Unicode )]
        private static extern bool SetDlgItemText( IntPtr hWnd,
                                                   int    nIDDlgItem,
                                                   string lpString );
        //-------------------------------------------------------------------
        // Name:        GetDlgItemText                                      //
        // Description: The contents of the DLG are gotten.                 //
        // Parameters:  hWnd                                                //
        //              nIDDlgItem                                          //
        //              lpString                                            //
        //              nMaxCount                                           //
        //-------------------------------------------------------------------
        [DllImport("user32.dll", CharSet=CharSet.Unicode)]
        private static extern bool GetDlgItemText( IntPtr   hWnd,
                                                   int      nIDDlgItem,
                                                   ref string lpString,
                                                   int      nMaxCount );

        //-------------------------------------------------------------------
        // Name:        DialogHookProc                                      //
        // Description: The character string of MessageBox is set           //
        // Parameters:  nCode      [in] :                                   //
        //              wParam     [in] :                                   //
        //              lParam     [in] :                                   //
        // Return:      Result of CallNextHookEx                            //
        //-------------------------------------------------------------------
        private static int DialogHookProc( int    nCode,
                                            IntPtr wParam,
                                            IntPtr lParam )
        {
            // Negative codes must be passed on without processing, as the hook contract requires.
            if ( nCode < 0 )
            {
                return CallNextHookEx( m_hHook, nCode, wParam, lParam );
            }
            // On activation, wParam is the handle of the window being activated. Each standard
            // button ID gets its localized caption, and IDs that the box does not have are simply
            // not found.
            if ( HCBT_ACTIVATE == nCode )
            {
                // For Ok button 
                SetDlgItemText( wParam, 1, cLocalizationTable.OK );
                // For Cancel button 
                SetDlgItemText( wParam, 2, cLocalizationTable.Cancel );
                // For Abort button 
                SetDlgItemText( wParam, 3, cLocalizationTable.Abort );
                // For Retry button 
                SetDlgItemText( wParam, 4, cLocalizationTable.Retry );
                // For Ignore button
                SetDlgItemText( wParam, 5, cLocalizationTable.Ignore );
                // For RebootNow button
                SetDlgItemText( wParam, 6, cLocalizationTable.RebootNow );
                // For RebootLater button
                SetDlgItemText( wParam, 7, cLocalizationTable.RebootLater );
            }
            // Chains to the next hook for every code.
            return CallNextHookEx( m_hHook, nCode, wParam, lParam );
        }
        /// <summary>
        /// Used for OK-only boxes: only IDs 1, 6 and 7 are relabeled, and the other IDs keep their
        /// system captions.
        /// </summary>
        private static int DialogHookProcOnlyOneMessageBox( int    nCode,
                                                            IntPtr wParam,
                                                            IntPtr lParam )
        {
            if ( nCode < 0 )
            {
                return CallNextHookEx( m_hHook, nCode, wParam, lParam );
            }
            if ( HCBT_ACTIVATE == nCode )
            {
                // For Ok button 
                SetDlgItemText(wParam, 1, cLocalizationTable.OK);
                // For RebootNow button
                SetDlgItemText(wParam, 6, cLocalizationTable.RebootNow);
                // For RebootLater button
                SetDlgItemText(wParam, 7, cLocalizationTable.RebootLater);
            }
            return CallNextHookEx( m_hHook, nCode, wParam, lParam );
        }

        //-------------------------------------------------------------------
        // Name:        Show()                                              //
        // Description: MessageBox is displayed.                            //
        // Parameters:  strMsg       [in] : The character string displayed. //
        //              eButtonType  [in] : The button type                 //
        //              eIcon        [in] : MessageBoxIcon                  //
        //              eDefaultButton [in]: MessageBox Button kind         //
        // Return:      The button of the selected MessageBox               //
        //-------------------------------------------------------------------
        public static etID_BUTTON Show( string                      strMsg,
                                        etID_BUTTON_TYPE            eButtonType,
                                        MessageBoxIcon              eIcon, 
                                        MessageBoxDefaultButton     eDefaultButton)
        {
            DialogResult mReturn = DialogResult.None;
            try
            {
                // OK boxes get the reduced hook; every other type gets the hook that relabels all
                // seven IDs.
                if ( etID_BUTTON_TYPE.OK == eButtonType )
                {
                    m_dlgHookProc = new HookProc( DialogHookProcOnlyOneMessageBox );
                }else
                {
                    m_dlgHookProc = new HookProc( DialogHookProc );
                }

                // A zero module handle plus the current thread's id makes the hook local to this
                // thread, so it sees only windows this thread activates, including the box.
                m_hHook = SetWindowsHookEx( (int)WH_CBT,  m_dlgHookProc,
                                            (IntPtr)0, (int)GetCurrentThreadId() );
                
                // The cast to MessageBoxButtons depends on the matching numeric values noted on
                // etID_BUTTON_TYPE.
                mReturn = MessageBox.Show( strMsg, cGlobals.APPLICATION_NAME,
                                           (MessageBoxButtons)eButtonType,
                                           eIcon,
                                           eDefaultButton );
                // Logged as a warning only after the user has answered, with the text passed
                // through cLocalization.ExchangeWords.
                cLog.Warning( cLocalization.ExchangeWords( strMsg, false ) );
				// Yes can come from REBOOT_Now_Later (captioned reboot now) or from YesNoCancel;
				// either one runs shutdown -r -t 10, a restart after ten seconds.
				if( DialogResult.Yes == mReturn )
				{
					System.Diagnostics.Process.Start("Shutdown","-r -t 10");
				}
            }
            catch ( Exception e )
            {
                // Failures are only logged; mReturn keeps its value, which is None if
                // MessageBox.Show never returned.
                cLog.Warning( e.ToString() );
            }
            finally
            {
                // Unhooks even after an exception, so later windows on this thread are not
                // relabeled.
                UnhookWindowsHookEx( m_hHook );
            }
            // Logs the DialogResult name, such as Yes for reboot now.
            cLog.Write( "User Selected Button as [" + mReturn.ToString() + "] " );

            // DialogResult shares its numbers with etID_BUTTON, so Retry 4 maps to RETRY 4; None
            // gives 0, which has no named member.
            return (etID_BUTTON)mReturn;
        }

        public static etID_BUTTON Show( string           strMsg,
                                        etID_BUTTON_TYPE eButtonType,                
                                        MessageBoxIcon   eIcon )
        {
            // Defaults the focus to the first button.
            return Show( strMsg, eButtonType, eIcon, MessageBoxDefaultButton.Button1 );
        }
    }
}
