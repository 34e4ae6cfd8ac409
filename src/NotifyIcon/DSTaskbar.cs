/*
 * Shows a tray icon while a refresh runs and reports its progress through balloon tips, reading
 * all status from the shared settings object EvveRo.Default. Form1_Load announces the start and
 * enables a one-second timer. Each tick polls DSTaskBalloon and DSTskbrLGMode, and when either
 * signals an end, the icon is hidden and disposed and the form is closed. Clicking the icon shows
 * a snapshot of the DSTsk status fields. The tick is the only place here that writes back to that
 * object, clearing DSTaskBalloon once it has been shown.
 */
using System;
using System.Web;
using System.Threading;
using System.Drawing.Drawing2D;
using System.Resources;
using System.Security.Principal;
using System.Timers;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace NotifyIcon
{
    public partial class DSTaskbar : Form
    {
        public DSTaskbar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hide is queued with BeginInvoke because the form is not yet visible during Load, so a
        /// direct Hide here would be undone when the form is shown.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            try
            {
                // The form only hosts the tray icon and its timer. Hiding it once it has been shown
                // and turning off ShowInTaskbar leaves only the icon visible to the user.
                this.BeginInvoke(new MethodInvoker(this.Hide));

                PelvoTorETL.Visible = true;
                // The title is the product name, a space and the trimmed entity ID, and the start
                // text names the same ID.
                PelvoTorETL.BalloonTipTitle = EvveRo.Default.gAppCnstETLProdNam + " " + EvveRo.Default.vEntity_EntityID.ToString().Trim();
                PelvoTorETL.BalloonTipText = "PelvoTor Refresh " + EvveRo.Default.vEntity_EntityID.ToString().Trim() + " has started!";
                PelvoTorETL.ShowBalloonTip(80000);

                ShowInTaskbar = false;
                // The timer is enabled only after the start balloon, so polling begins here; with
                // its 1000 ms interval it checks the status about once a second.
                tProcessExecutionNotification.Enabled = true;
            }
            catch (System.Threading.ThreadAbortException tb)
            {
                // A ThreadAbortException is logged just like any other exception, with the same
                // 999 code.
                EvveRo.Default.DSUtilLog("[DS ERROR: 999] - " + tb.Message, tb.Message, EvveRo.Default.gAppCnstETLProdNam, 1, false, EvveRo.Default.gAppFlagDebugLevel_on, EvveRo.Default.gAppCnstCLActive, true);
            }
            catch (Exception exception)
            {
                EvveRo.Default.DSUtilLog("[DS ERROR: 999] - " + exception.Message, exception.Message, EvveRo.Default.gAppCnstETLProdNam, 1, false, EvveRo.Default.gAppFlagDebugLevel_on, EvveRo.Default.gAppCnstCLActive, true);
            }
        }

        private void tProcessExecutionNotification_Tick(object sender, EventArgs e)
        {
            try
            {
                // A non-empty DSTaskBalloon is the completion signal, and its value is placed
                // inside a sentence: for example, "ok" becomes "The process was carried out ok."
                if (!string.IsNullOrEmpty(EvveRo.Default.DSTaskBalloon))
                {
                    try
                    {
                        // The timer is stopped first, so no later tick handles the completion
                        // again.
                        tProcessExecutionNotification.Enabled = false;
                        PelvoTorETL.BalloonTipText = "The process was carried out " + EvveRo.Default.DSTaskBalloon + ".";
                        // The field is cleared right after it is read, so the final message is
                        // shown once.
                        EvveRo.Default.DSTaskBalloon = string.Empty;
                        PelvoTorETL.ShowBalloonTip(50);
                        try
                        {
                            // The four-second sleep keeps the final balloon on screen before the
                            // icon is removed; the UI thread is blocked for that time.
                            System.Threading.Thread.Sleep(4000);
                            PelvoTorETL.Visible = false;
                            PelvoTorETL.Dispose();
                        }
                        catch (System.Threading.ThreadAbortException tb)
                        {
                            EvveRo.Default.DSUtilLog("[DS ERROR: 9991] - " + tb.Message, tb.Message, EvveRo.Default.gAppCnstETLProdNam, 1, false, EvveRo.Default.gAppFlagDebugLevel_on, false, false);
                        }
                        catch (Exception) { }
                    }
                    catch (System.Threading.ThreadAbortException tb)
                    {
                        EvveRo.Default.DSUtilLog("[DS ERROR: 9993] - " + tb.Message, tb.Message, EvveRo.Default.gAppCnstETLProdNam, 1, false, EvveRo.Default.gAppFlagDebugLevel_on, false, false);
                    }
                    catch (Exception exception)
                    {
                        EvveRo.Default.DSUtilLog("[DS ERROR: 9994] - " + exception.Message, exception.Message, EvveRo.Default.gAppCnstETLProdNam, 1, false, EvveRo.Default.gAppFlagDebugLevel_on, EvveRo.Default.gAppCnstCLActive, true);
                    }
                    // Close runs even if showing or disposing failed, because the inner catches
                    // log or swallow those errors.
                    Close();
                }
                // A mode of -1 ends the form with no final balloon; this check still runs in the
                // same tick after the completion branch.
                if (EvveRo.Default.DSTskbrLGMode == -1)
                {
                    try
                    {
                        PelvoTorETL.Visible = false;
                        PelvoTorETL.Dispose();
                    }
                    catch (System.Threading.ThreadAbortException tb)
                    {
                        EvveRo.Default.DSUtilLog("[DS ERROR: 9995] - " + tb.Message, tb.Message, EvveRo.Default.gAppCnstETLProdNam, 1, false, EvveRo.Default.gAppFlagDebugLevel_on, EvveRo.Default.gAppCnstCLActive, true);
                    }
                    catch (Exception exception)
                    {
                        EvveRo.Default.DSUtilLog("[DS ERROR: 9996] - " + exception.Message, exception.Message, EvveRo.Default.gAppCnstETLProdNam, 1, false, EvveRo.Default.gAppFlagDebugLevel_on, EvveRo.Default.gAppCnstCLActive, true);
                    }
                    Close();
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// A press of any mouse button on the icon shows the current progress snapshot.
        /// </summary>
        private void PelvoTorETL_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                // Builds five lines, with the step and percentage lines indented by a run of
                // spaces; a null field adds nothing to the concatenation.
                PelvoTorETL.BalloonTipText =    "                         " + EvveRo.Default.DSTskDispStep    +
                                                "\r\n" + EvveRo.Default.DSTskEvTbLine    +
                                                "\r\n" + EvveRo.Default.DSTskEvCpLine    +
                                                "\r\n                         " + EvveRo.Default.DSTskDispPerc + 
                                                "\r\n" + EvveRo.Default.DSTaskBalloon;
                // The 50000 ms timeout lets the snapshot stay up longer than the final balloon.
                PelvoTorETL.ShowBalloonTip(50000);
            }
            catch (System.Threading.ThreadAbortException tb)
            {
                EvveRo.Default.DSUtilLog("[DS ERROR: 9999] - " + tb.Message, tb.Message, EvveRo.Default.gAppCnstETLProdNam, 1, false, EvveRo.Default.gAppFlagDebugLevel_on, EvveRo.Default.gAppCnstCLActive, true);

            }
            catch (Exception exception)
            {
                EvveRo.Default.DSUtilLog("[DS ERROR: 9990] - " + exception.Message, exception.Message, EvveRo.Default.gAppCnstETLProdNam, 1, false, EvveRo.Default.gAppFlagDebugLevel_on, EvveRo.Default.gAppCnstCLActive, true);
            }
        }
    }
}
