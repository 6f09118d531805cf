using System;
using System.Drawing;
using System.Windows.Forms;

namespace Hosting
{
    /// <summary>
    /// A borderless popup over a button of the launcher, one button per choice. A click checks
    /// that button, hides the popup and hands the choice's name on.
    /// </summary>
    internal class PopupForm : Form
    {
        private Button m_Owner;
        private bool m_bTextOnly;
        private Action<string> m_OnChoice;

        public PopupForm(Form owner, Button button, bool bTextOnly, Action<string> onChoice)
        {
            m_Owner = button;
            m_bTextOnly = bTextOnly;
            m_OnChoice = onChoice;
            Owner = owner;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            BackColor = Color.Gray;
        }

        public void ButtonsAddOne(string sText, bool bTextOnly, Image image)
        {
            ButtonsAddOne(sText, sText, bTextOnly, image);
        }

        /// <summary>
        /// With bTextOnly the button shows its text alone; otherwise the image stands beside it.
        /// </summary>
        public void ButtonsAddOne(string sName, string sText, bool bTextOnly, Image image)
        {
            Button button = new Button();
            button.Name = sName;
            button.Text = sText;
            button.FlatStyle = FlatStyle.Flat;
            button.FlatAppearance.BorderSize = 0;
            button.TextAlign = m_bTextOnly ? ContentAlignment.MiddleCenter : ContentAlignment.MiddleLeft;
            if (!bTextOnly)
            {
                button.Image = image;
                button.ImageAlign = ContentAlignment.MiddleLeft;
                button.TextImageRelation = TextImageRelation.ImageBeforeText;
            }
            button.Click += delegate
            {
                ButtonsCheckOne(sName);
                Hide();
                m_OnChoice(sName);
            };
            Controls.Add(button);
            ButtonsRearrangeContainer();
        }

        public void ButtonsCheckOne(string sName)
        {
            foreach (Control control in Controls)
            {
                control.BackColor = (control.Name == sName) ? Color.DimGray : Color.Gray;
                control.ForeColor = (control.Name == sName) ? Color.White : Color.Black;
            }
        }

        /// <summary>
        /// Stacks the buttons, each as wide as the widest text or the owning button, and fits
        /// the popup around them.
        /// </summary>
        public void ButtonsRearrangeContainer()
        {
            int nWidth = m_Owner.Width;
            foreach (Control control in Controls)
            {
                nWidth = Math.Max(nWidth, control.PreferredSize.Width);
            }
            int nTop = 0;
            foreach (Control control in Controls)
            {
                control.SetBounds(0, nTop, nWidth, m_Owner.Height);
                nTop += control.Height;
            }
            ClientSize = new Size(nWidth, Math.Max(1, nTop));
        }

        public void ButtonsRemoveAll()
        {
            while (0 < Controls.Count)
            {
                Controls[0].Dispose();
            }
            ButtonsRearrangeContainer();
        }
    }
}
